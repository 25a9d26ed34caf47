namespace SharpMedia
{
    /// <summary>
    /// A folder that the file browser and the main menu offer at the top of their lists.
    /// </summary>
    public class QuickLink
    {
        public string Directory { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Image { get; set; }

        public QuickLink()
        {
        }

        public QuickLink(string directory, string title, string subtitle, string image)
        {
            Directory = directory;
            Title = title;
            Subtitle = subtitle;
            Image = image;
        }
    }
}
