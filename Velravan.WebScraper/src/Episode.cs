/*
 * Holds one episode of a series as a record that XmlSerializer can write and read, with text
 * fields starting empty, and formats it as a heading line followed by an indented summary.
 */
using System;
using System.Xml.Serialization;

namespace Velravan.WebScraper
{
    [Serializable]
    [XmlRoot]
    public class Episode
    {
        private string title = "";
        private string id = "";

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        #region ToString
        private DateTime airDate;
        private int season;
        private int episode;
        private string summary = "";

        /// <summary>
        /// XmlSerializer uses this parameterless constructor to create instances when reading.
        /// </summary>
        public Episode()
        {
        }

        public Episode(string title)
        {
            this.title = title;
        }

        public DateTime AirDate
        {
            get { return airDate; }
            set { airDate = value; }
        }

        public string Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        /// <summary>
        /// For season 2, episode 5 titled "Pilot" this gives "2x5: Pilot(", the air date in the
        /// current culture's short format, ")", a newline, a tab and the summary. An unset air date
        /// shows DateTime.MinValue.
        /// </summary>
        public override string ToString()
        {
            return season + "x" + episode + ": " +
                title + "(" + airDate.ToShortDateString() + ")" +
                Environment.NewLine + "\t" + summary;
        }

        public int Season
        {
            get { return season; }
            set { season = value; }
        }

        public int EpisodeNumber
        {
            get { return episode; }
            set { episode = value; }
        }
        #endregion
    }
}
