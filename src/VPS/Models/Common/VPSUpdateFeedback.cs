/*
 * Update reply holding an integer success value, a message and an ID.
 */
namespace AldaBex.VPS.Models.Common
{
    public class VPSUpdateFeedback
    {
        public int Success { get; set; }

        public string Message { get; set; }

        public string ID { get; set; }
    }
}
