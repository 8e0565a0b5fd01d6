/*
 * User form data for Cyvovo ID, validated by data annotations whose labels and errors come from
 * CyvovoID resources. Names and email are required and an email must be confirmed. Login name,
 * password and the language and market choices are optional at this level.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AldaBex.Helpers;

namespace AldaBex.VPS.Models.CyvovoID
{
    using Cyvovo.Web.Resources;

    public class VPSUserDTO
    {
        /// <summary>
        /// The error key uses the VPSUserDto prefix, and VPSUserProfileDTO reuses it.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoFirstNameError")]
        [Display(Name = "VPSUserDtoFirstName", ResourceType = typeof(CyvovoID))]
        public string FirstName { get; set; }

        [Display(Name = "VPSUserDtoMiddleName", ResourceType = typeof(CyvovoID))]
        public string MiddleName { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoLastNameError")]
        [Display(Name = "VPSUserDtoLastName", ResourceType = typeof(CyvovoID))]
        public string LastName { get; set; }

        /// <summary>
        /// EmailAddress lets null through, so Required is the check that reports an empty email.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoEmailRequiredError")]
        [EmailAddress(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoEmailError")]
        [Display(Name = "VPSUserDtoEmail", ResourceType = typeof(CyvovoID))]
        public string Email { get; set; }

        [Compare(nameof(Email), ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoEmailConfirmError")]
        [Display(Name = "VPSUserDtoEmailConfirm", ResourceType = typeof(CyvovoID))]
        public string EmailConfirm { get; set; }

        /// <summary>
        /// UniqueCyvovoID is a custom check from AldaBex.Helpers, and what it checks is not
        /// visible here.
        /// </summary>
        [Display(Name = "VPSUserDtoLoginName", ResourceType = typeof(CyvovoID))]
        [UniqueCyvovoID]
        public string LoginName { get; set; }

        /// <summary>
        /// StringLength lets null through, so the password is optional. When a password is given, 5
        /// characters fail and 6 to 100 pass.
        /// </summary>
        [Display(Name = "VPSUserDtoPassword", ResourceType = typeof(CyvovoID))]
        [DataType(DataType.Password)]
        [StringLength(100, ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoPasswordError", MinimumLength = 6)]
        public string Password { get; set; }
        
        /// <summary>
        /// Compared with Password exactly, so an empty Password with an empty confirmation passes.
        /// </summary>
        [Compare(nameof(Password), ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoPasswordConfirmError")]
        [Display(Name = "VPSUserDtoPasswordConfirm", ResourceType = typeof(CyvovoID))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        public string UserID { get; set; }

        [Display(Name = "VPSUserDtoLanguages", ResourceType = typeof(CyvovoID))]
        public List<VPSLanguage> Languages { get; set; }
        /// <summary>
        /// The id and the display name are separate strings, and nothing in this class keeps them
        /// consistent.
        /// </summary>
        public string SelectedLanguageID { get; set; }

        public string SelectedLanguage { get; set; }

        [Display(Name = "VPSUserDtoProfileImageUrl", ResourceType = typeof(CyvovoID))]
        public string ProfileImageUrl { get; set; }

        [Display(Name = "VPSUserDtoProfileThumbnailImageUrl", ResourceType = typeof(CyvovoID))]
        public string ProfileThumbnailImageUrl { get; set; }
        [Display(Name = "VPSUserDtoPhone", ResourceType = typeof(CyvovoID))]
        public string Phone { get; set; }
        [Display(Name = "VPSUserDtoMobile", ResourceType = typeof(CyvovoID))]
        public string Mobile { get; set; }
        [Display(Name = "VPSUserDtoMarkets", ResourceType = typeof(CyvovoID))]
        public List<VPSMarket> Markets { get; set; }
        public string SelectedMarketID { get; set; }
        public string SelectedMarket { get; set; }

        public string BrimetoUUID { get; set; }
        /// <summary>
        /// Held as a string, not a bool.
        /// </summary>
        public string VerifyByEmail { get; set; }
    }
}
