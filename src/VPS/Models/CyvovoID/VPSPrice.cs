/*
 * Price entry giving a currency id and name, with the price held as a string.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSPrice
    {
        public string CurrencyID { get; set; }
        public string CurrencyName { get; set; }
        public string Price { get; set; }
    }
}
