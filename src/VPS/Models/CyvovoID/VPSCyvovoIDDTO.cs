using System.ComponentModel.DataAnnotations;
using AldaBex.Helpers;


namespace AldaBex.VPS.Models.CyvovoID
{
    using Cyvovo.Web.Resources;

    /// <summary>
    /// Login change form. OldLoginName has no validation attributes.
    /// </summary>
    public class VPSCyvovoIDDTO
    {

        [Display(Name = "VPSCyvovoIDDTOOldLoginName", ResourceType = typeof(CyvovoID))]
        public string OldLoginName { get; set; }

        /// <summary>
        /// Both Required and UniqueCyvovoID apply, so an empty value fails before any uniqueness
        /// check matters.
        /// </summary>
        [Display(Name = "VPSCyvovoIDDTOLoginName", ResourceType = typeof(CyvovoID))]
        [Required]
        [UniqueCyvovoID]
        public string LoginName { get; set; }

        [Display(Name = "VPSCyvovoIDDTOPassword", ResourceType = typeof(CyvovoID))]
        [DataType(DataType.Password)]
        [Required]
        public string Password { get; set; }

    }
}
