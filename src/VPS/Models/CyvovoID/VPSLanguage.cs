/*
 * Language option for a selection list: an id, a display name and a selected flag.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSLanguage
    {
        public string LanguageID { get; set; }
        public string Language { get; set; }
        public bool Selected { get; set; }
    }
}
