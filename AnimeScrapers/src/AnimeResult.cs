using System;
using System.Collections.Generic;
using System.Web;
using Velravan.WebScraper;

namespace AnimeScrapers
{
    /// <summary>
    /// Class representing a result from the the Animedb search parsing.
    /// Different from ScraperResult because it contains more valuable properties regarding animes such as alternative titles, type and makers.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRootAttribute]
    public class AnimeResult : ScraperResult
    {
        /// <summary>
        /// Episode or part count; 0 means unknown and leaves it out of Description.
        /// </summary>
        private int parts;
        private string type;
        private List<String> alternativeTitles = new List<string>();
        private List<String> makers = new List<string>();
        private string url;

        /// <summary>
        /// Constructor that creates a AnimeResult with the given id
        /// </summary>
        /// <param name="id">the id of the animeresult</param>
        public AnimeResult(string id)
            : base(id)
        {
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        public AnimeResult() { }
        
        /// <summary>
        /// Returns the alternative titles and can be used to modify them
        /// </summary>
        public List<String> AlternativeTitles
        {
            // The live list is returned, so callers add to or remove from it directly; it is never
            // null.
            get { return alternativeTitles; }
        }

        /// <summary>
        /// Returns makers of the anime and can be used to modify the collection.
        /// </summary>
        public List<String> Makers
        {
            get { return makers; }
        }

        /// <summary>
        /// Returns the episode at the given episode
        /// </summary>
        /// <param name="episode">the episode to find</param>
        /// <returns>the episood</returns>
        public Episode GetEpisode(int episode)
        {
            // Returns the first episode whose number matches, or null when none does.
            foreach (Episode e in Episodes)
            {
                try
                {
                    // Episodes that fail to convert are skipped by the empty catch rather than
                    // ending the search.
                    int x = Convert.ToInt32(e.EpisodeNumber);
                    if (x == episode)
                    {
                        return e;
                    }
                }
                catch { }


            }
            return null;
        }

        /// <summary>
        /// Number of episodes/parts
        /// </summary>
        public int Parts
        {
            get { return parts; }
            set { this.parts = value; }
        }

        /// <summary>
        /// The type of the anime i.e TV Series, OVA etc
        /// </summary>
        public string Type
        {
            get { return type; }
            set { this.type = value; }
        }

        /// <summary>
        /// A shortened description including aka's.
        /// </summary>
        public override string ShortDescription
        {
            get
            {
                // Builds "Title (Year) aka: A, B"; the year is left out when it is 0 or less.
                string desc = title;
                if (year > 0)
                    desc += " (" + year + ")";

                if (alternativeTitles.Count > 0)
                {
                    desc += " aka: ";
                    string t = "";
                    // Shows at most the first two alternative titles, keeping the line short.
                    for(int i = 0; i < alternativeTitles.Count && i < 2; i ++)
                    {
                        if (t != "")
                            t += ", ";
                        t += alternativeTitles[i];
                    }
                    desc += t;
                }

                return desc;
            }
        }

        /// <summary>
        /// The homepage url
        /// </summary>
        public string Website
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Multi-line text, one "Label - value" line per filled field, each ending in "\n"; empty
        /// or zero fields are left out.
        /// </summary>
        public override String Description
        {
            get
            {
                string text = ShortDescription + "\n";
                if (!String.IsNullOrEmpty(Type))
                    text += "Type - " + Type + "\n";
                if (Makers.Count > 0)
                {
                    // Plural label when there is more than one maker, e.g. "Makers - X, Y".
                    text += "Maker" + (Makers.Count > 1 ? "s" : "") + " - ";
                    string t = "";
                    foreach(string maker in Makers)
                    {
                        if (t != "")
                            t += ", ";
                        t += maker;
                    }
                    text += t;
                    text += "\n";
                }
                if (Genres.Count > 0)
                    text += "Genre" + (Genres.Count > 1 ? "s" : "") + " - " + String.Join(", ", Genres.ToArray()) + " \n";
                if (Rating != 0)
                    text += "Rating - " + Rating + "\n";
                if (Parts != 0)
                    text += (type != "TV Series" ? "Parts" : "Episodes") + " - " + Parts + "\n";
                if (!String.IsNullOrEmpty(Website))
                    text += "Website - " + Website + "\n";
                if (!String.IsNullOrEmpty(Summary))
                    text += "Summary - " + Summary + "\n";
                return text;
            }
        }
    }
}
