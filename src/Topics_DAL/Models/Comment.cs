namespace Topics_DAL.Models
{
    /// <summary>
    /// A comment under a topic.
    /// </summary>
    public class Comment
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }
}
