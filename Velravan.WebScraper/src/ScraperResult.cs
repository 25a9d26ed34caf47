/*
 * Holds one scraped title with its details and its lists of genres, episodes and people, and saves
 * it to or loads it from an XML file with XmlSerializer. Both directions pass the static
 * Scraper.ResultTypes list as known types, so derived result types from plugin assemblies can be
 * read once LoadPluginAssembly has registered them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Velravan.WebScraper
{
    [Serializable]
    [XmlRoot("ScraperResult")]
    public class ScraperResult
    {
        protected string id = "";
        protected string title = "";
        protected string imageUrl = "";
        protected string description = "";
        protected int year = 0;

        private string summary = "";
        private string tagline = "";        

        private TimeSpan runtime = TimeSpan.Zero;
        private float rating = 0;
        private int votes = 0;

        private List<string> genres = new List<string>();
        private List<Episode> episodes = new List<Episode>();
        private List<Person> people = new List<Person>();

        public ScraperResult()
        {
           
        }

        public ScraperResult(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Computed, so kept out of the XML. Title "Heat" with year 1995 gives "Heat (1995)", and a
        /// year of 0 leaves just the title.
        /// </summary>
        [XmlIgnore]
        public virtual string ShortDescription
        {
            get { 
                return title + ( year > 0 ? " (" + year + ")" : "" );
            }
        }

        [XmlIgnore]
        public virtual string Description
        {
            get {
                // Built on the virtual ShortDescription, so an override there also changes this
                // text.
                return ShortDescription + Environment.NewLine + Summary;
            }
        }

        public string Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        public static ScraperResult FromFile(string xmlFile)
        {
            // Index 0 is the base type placed by Scraper's static constructor; the rest of the
            // list lets elements typed as registered derived types be read. FileMode.Open throws
            // if the file does not exist.
            XmlSerializer xs = new XmlSerializer(Scraper.ResultTypes[0], Scraper.ResultTypes.ToArray());
            using (FileStream fs = new FileStream(xmlFile, FileMode.Open))
            {
                return (ScraperResult)xs.Deserialize(fs);
            }
        }

        public override string ToString()
        {
            return ShortDescription;
        }

        public string TagLine
        {
            get { return tagline; }
            set { tagline = value; }
        }

        /// <summary>
        /// XmlSerializer does not write a TimeSpan's value, so the runtime is stored through
        /// RuntimeInMinutes instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Runtime
        {
            get { return runtime; }
            set { runtime = value; }
        }

        /// <summary>
        /// Whole minutes only: 90.5 minutes reads as 90, and setting 135 gives a runtime of 2 h 15
        /// min.
        /// </summary>
        public int RuntimeInMinutes
        {
            get { return (int)runtime.TotalMinutes; }
            set { runtime = new TimeSpan(0, value, 0); }
        }

        public float Rating
        {
            get { return rating; }
            set { rating = value; }
        }

        public int Votes
        {
            get { return votes; }
            set { votes = value; }
        }

        /// <summary>
        /// There is no setter here; when reading, XmlSerializer fills get-only lists by adding to
        /// the existing instance.
        /// </summary>
        public List<string> Genres
        {
            get { return genres; }
        }

        public List<Episode> Episodes
        {
            get { return episodes; }
        }

        public List<Person> People
        {
            get { return people; }
        }

        public int Year
        {
            get { return year; }
            set { year = value; }
        }

        /// <summary>
        /// Read-only, so XmlSerializer neither writes nor reads it; the value comes only from the
        /// constructor or the protected field.
        /// </summary>
        public string ID
        {
            get { return id; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }

        public static void SaveResult(ScraperResult sr, string xmlFile)
        {
            // The runtime type is the root, so a derived result's own properties are written;
            // StreamWriter replaces any existing file.
            XmlSerializer xs = new XmlSerializer(sr.GetType(), Scraper.ResultTypes.ToArray());
            using (StreamWriter sw = new StreamWriter(xmlFile))
            {
                xs.Serialize(sw, sr);
            }
        }

        /// <summary>
        /// Linear scan returning the first episode where both numbers match, such as season 2,
        /// episode 5. It returns null when nothing matches, including when Episodes is empty.
        /// </summary>
        public Episode GetEpisode(int season, int episode)
        {
            foreach (Episode e in this.Episodes)
            {
                if (e.Season == season && e.EpisodeNumber == episode)
                    return e;
            }

            return null;
        }

        [XmlInclude(typeof(ScraperResult))]
        private class ResultContainer
        {
            private ScraperResult result;

            public ScraperResult Result
            {
                get { return result; }
                set { result = value; }
            }

            public ResultContainer(ScraperResult result)
            {
                this.result = result;
            }

            public ResultContainer()
            {
            }

        }
    }
}
