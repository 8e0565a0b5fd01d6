namespace EasyAccess_DAL.Models
{
    /// <summary>
    /// A map of a project in the map service.
    /// </summary>
    public class Map
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string Name { get; set; }
    }
}
