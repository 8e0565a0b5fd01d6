/*
 * Holds one blob reference of a feature: id, key, blob name and link.
 */
namespace AldaBex.QuadriDCM.Models
{
    public class QuadriDCMBlobProperty
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string BlobName { get; set; }
        public string Link { get; set; }
    }
}
