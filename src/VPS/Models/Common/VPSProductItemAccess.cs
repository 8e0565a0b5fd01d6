/*
 * Reply holding an integer success value, a message and an access string.
 */
namespace AldaBex.VPS.Models.Common
{
    public class VPSProductItemAccess
    {
        public int Success { get; set; }
        public string Message { get; set; }
        public string Access { get; set; }
    }
}
