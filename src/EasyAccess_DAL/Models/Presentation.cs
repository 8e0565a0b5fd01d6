namespace EasyAccess_DAL.Models
{
    /// <summary>
    /// A presentation stored under a project.
    /// </summary>
    public class Presentation
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
