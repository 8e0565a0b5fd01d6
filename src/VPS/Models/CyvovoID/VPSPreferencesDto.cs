/*
 * Preferences form holding language and market option lists, the chosen id for each, and alert
 * text. Its labels come from CyvovoID resources.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AldaBex.VPS.Models.CyvovoID
{
    using Cyvovo.Web.Resources;

    public class VPSPreferencesDto
    {
        [Display(Name = "VPSPreferencesDtoLanguages", ResourceType = typeof(CyvovoID))]
        public List<VPSLanguage> Languages { get; set; }
        /// <summary>
        /// This value is separate from the Selected flags on the list items, and nothing in this
        /// class keeps the two in step.
        /// </summary>
        public string SelectedLanguageID { get; set; }
        [Display(Name = "VPSPreferencesDtoMarkets", ResourceType = typeof(CyvovoID))]
        public List<VPSMarket> Markets { get; set; }
        public string SelectedMarketID { get; set; }
        public string AlertText { get; set; }
    }
}
