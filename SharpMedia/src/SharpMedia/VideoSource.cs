/*
 * Pairs a display name with the path of the file to play.
 */
namespace SharpMedia
{
    public class VideoSource
    {
        public string Name { get; set; }
        public string File { get; set; }

        public VideoSource(string name, string file)
        {
            Name = name;
            File = file;
        }
    }
}
