/*
 * Simple pair of an ID and a name.
 */
namespace AldaBex.VPS.Models.EasyAccess
{
    public class ItemDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
