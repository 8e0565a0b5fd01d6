/*
 * Invitation result holding a user id, a status message and an invitation id.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSInvitationFeedback
    {
        public string UserId { get; set; }
        public string StatusMessage { get; set; }
        public string InvitationId { get; set; }
    }

}
