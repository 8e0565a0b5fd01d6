/*
 * A single id, key and value triple, all held as strings.
 */
namespace AldaBex.QuadriDCM.Models
{
    public class QuadriDCMProperty
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
