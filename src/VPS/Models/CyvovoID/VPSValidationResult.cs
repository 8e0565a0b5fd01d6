/*
 * Validation reply: a status, a message and the related user.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSValidationResult
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public VPSUserDTO User { get; set; }
    }
}
