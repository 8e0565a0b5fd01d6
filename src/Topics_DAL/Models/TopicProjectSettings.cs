namespace Topics_DAL.Models
{
    /// <summary>
    /// The topic settings of one project.
    /// </summary>
    public class TopicProjectSettings
    {
        public string Id { get; set; }
    }
}
