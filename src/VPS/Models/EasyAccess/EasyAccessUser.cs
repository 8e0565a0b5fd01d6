namespace AldaBex.VPS.Models.EasyAccess
{
    /// <summary>
    /// A user's access to a project.
    /// </summary>
    public class EasyAccessUser
    {
        public string Id { get; set; }

        public string BrimetoUUID { get; set; }

        public string Name { get; set; }    // User name

        public string Email { get; set; }   // Email address

        public bool External { get; set; }  // External Data Provider. A VDC Administrator can grant access to project to a VDC User without account in Cyvovo ID and allow the external user to sign in with non-Cyvovo ID external service. Any user without Cyvovo ID account must have this option enabled.

        public bool HasAccess { get; set; }

        public bool IsAdmin { get; set; }   // User is Project Administrator

        public bool IsUser { get; set; }    // User is Project User

        /// <summary>
        /// Text form of IsAdmin or IsUser; nothing here keeps the two in step.
        /// </summary>
        public string Access { get; set; }  // Administrator or User

        public bool ExternalLicense { get; set; }  // If user has external license.
        public bool NoLicense { get; set; } // If user has no license.
    }

}
