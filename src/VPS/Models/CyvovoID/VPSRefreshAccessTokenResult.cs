/*
 * Token refresh result: a success flag, a message and the returned tokens, with the expiry also
 * held as a string.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSRefreshAccessTokenResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string TIDAccessToken { get; set; }
        public string TIDIdToken { get; set; }
        public string TIDRefreshToken { get; set; }
        public string TIDTokenType { get; set; }
        public string TIDExpiresIn { get; set; }
    }
}
