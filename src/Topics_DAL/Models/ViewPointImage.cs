namespace Topics_DAL.Models
{
    /// <summary>
    /// An uploaded viewpoint image and the URL that serves it.
    /// </summary>
    public class ViewPointImage
    {
        public string Id { get; set; }
        public string Url { get; set; }
    }
}
