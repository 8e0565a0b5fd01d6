namespace Topics_DAL.Models
{
    /// <summary>
    /// A viewpoint attached to a comment.
    /// </summary>
    public class ViewPoint
    {
        public string Id { get; set; }
    }
}
