/*
 * Profile edit form with required names and email, optional phone numbers and image URLs, and
 * labels from CyvovoID resources.
 */
using System.ComponentModel.DataAnnotations;

namespace AldaBex.VPS.Models.CyvovoID
{
    using Cyvovo.Web.Resources;

    public class VPSUserProfileDTO
    {
        /// <summary>
        /// The Display key has the VPSUserProfileDTO prefix, but the error key is the one
        /// VPSUserDTO uses.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoFirstNameError")]
        [Display(Name = "VPSUserProfileDTOFirstName", ResourceType = typeof(CyvovoID))]
        public string FirstName { get; set; }

        [Display(Name = "VPSUserProfileDTOMiddleName", ResourceType = typeof(CyvovoID))]
        public string MiddleName { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoLastNameError")]
        [Display(Name = "VPSUserProfileDTOLastName", ResourceType = typeof(CyvovoID))]
        public string LastName { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoEmailRequiredError")]
        [RegularExpression("^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@((([\\-\\w]+\\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$", ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSUserDtoEmailError")]
        [Display(Name = "VPSUserProfileDTOEmail", ResourceType = typeof(CyvovoID))]
        public string Email { get; set; }
        [Display(Name = "VPSUserDtoProfileImageUrl", ResourceType = typeof(CyvovoID))]
        public string ProfileImageUrl { get; set; }

        [Display(Name = "VPSUserDtoProfileThumbnailImageUrl", ResourceType = typeof(CyvovoID))]
        public string ProfileThumbnailImageUrl { get; set; }
        [Display(Name = "VPSUserDtoPhone", ResourceType = typeof(CyvovoID))]
        public string Phone { get; set; }
        [Display(Name = "VPSUserDtoMobile", ResourceType = typeof(CyvovoID))]
        public string Mobile { get; set; }
    }
}
