/*
 * Project summary holding an id, a name and a type, all as strings.
 */
namespace AldaBex.VPS.Models.Common
{
    public class VPSProject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
