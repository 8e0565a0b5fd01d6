namespace Topics_DAL.Models
{
    /// <summary>
    /// A topic of a project; ProjectId and Id make its route.
    /// </summary>
    public class Topic
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string Title { get; set; }
    }
}
