/*
 * Server connection details: address, port, credentials, SSL flag, time zone, cloud flag and
 * organization id.
 */
namespace AldaBex.VPS.Models.EasyAccess
{
    public class QMSServer
    {
        public string Guid { get; set; }

        /// <summary>
        /// Held as a string, so a caller must convert it to use it as a number.
        /// </summary>
        public string Port { get; set; }

        public string Address { get; set; }

        public string SuperUserName { get; set; }

        public string SuperUserPassword { get; set; }

        public string ApplicationName { get; set; }

        public bool SSL { get; set; }

        public string TimeZone { get; set; }
        public bool InCloud { get; set; }
        public string OrganizationId { get; set; }
    }
}
