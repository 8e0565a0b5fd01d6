/*
 * Market option for a selection list: an ID, a name and a selected flag.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSMarket
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
