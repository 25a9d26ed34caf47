// Stand-in for the TheTVDB client library that the TV scrapers call, written from their calls. It
// reads XML documents over HTTP from thetvdb.com (the web stand-in in stubs/WebSites answers them):
// api/languages.xml, api/mirrors.xml, api/GetSeries.php?seriesname=NAME and
// api/KEY/series/ID/all/LANGUAGE.xml; banners are under /banners/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace TheTVDB
{
    public class Mirror
    {
        public string Path { get; set; }
    }

    public class SearchResult
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Overview { get; set; }
    }

    public class TvEpisode
    {
        public string Name { get; set; }
        public string Overview { get; set; }
        public DateTime FirstAired { get; set; }
        public int EpisodeNumber { get; set; }
        public int Season { get; set; }
    }

    public class Series
    {
        public string Name { get; set; }
        public string Overview { get; set; }
        public string BannerPath { get; set; }
        public int Runtime { get; set; }
        public float Rating { get; set; }
        public DateTime FirstAired { get; set; }
        public List<string> Actors { get; set; }
        public List<string> Genres { get; set; }
        public List<TvEpisode> Episodes { get; set; }
    }

    public class TVDB
    {
        const string Site = "http://thetvdb.com";
        readonly string apiKey;
        string language = "en";

        public ICollection<Mirror> XmlMirrors { get; private set; }

        public TVDB(string apiKey)
        {
            this.apiKey = apiKey;
            XmlMirrors = new List<Mirror>();
        }

        XElement Get(string path)
        {
            string root = XmlMirrors.Count > 0 ? XmlMirrors.First().Path : Site;
            using (WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return XElement.Parse(client.DownloadString(root + path));
        }

        /// <summary>
        /// Takes the first language the site offers.
        /// </summary>
        public void LoadDefaultLanguages()
        {
            XElement first = Get("/api/languages.xml").Elements("Language").FirstOrDefault();
            if (first != null) language = (string)first.Element("abbreviation");
        }

        public void AddDefaultMirrors()
        {
            foreach (XElement m in Get("/api/mirrors.xml").Elements("Mirror"))
                XmlMirrors.Add(new Mirror { Path = (string)m.Element("mirrorpath") });
        }

        public IList<SearchResult> Search(string name)
        {
            return Get("/api/GetSeries.php?seriesname=" + Uri.EscapeDataString(name)).Elements("Series")
                .Select(s => new SearchResult { ID = (int)s.Element("seriesid"), Name = (string)s.Element("SeriesName"), Overview = (string)s.Element("Overview") })
                .ToList();
        }

        /// <summary>
        /// The series with all its episodes, or null when there is none with the id.
        /// </summary>
        public Series GetSeries(int id)
        {
            XElement data;
            try
            {
                data = Get("/api/" + apiKey + "/series/" + id + "/all/" + language + ".xml");
            }
            catch (WebException e) when (e.Response is HttpWebResponse && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            XElement s = data.Element("Series");
            return new Series
            {
                Name = (string)s.Element("SeriesName"),
                Overview = (string)s.Element("Overview"),
                BannerPath = (string)s.Element("banner"),
                Runtime = (int?)s.Element("Runtime") ?? 0,
                Rating = float.Parse((string)s.Element("Rating") ?? "0", CultureInfo.InvariantCulture),
                FirstAired = Date(s.Element("FirstAired")),
                Actors = List(s.Element("Actors")),
                Genres = List(s.Element("Genre")),
                Episodes = data.Elements("Episode").Select(e => new TvEpisode
                {
                    Name = (string)e.Element("EpisodeName"),
                    Overview = (string)e.Element("Overview"),
                    FirstAired = Date(e.Element("FirstAired")),
                    EpisodeNumber = (int)e.Element("EpisodeNumber"),
                    Season = (int)e.Element("SeasonNumber")
                }).ToList()
            };
        }

        static DateTime Date(XElement e)
        {
            DateTime d;
            return e != null && DateTime.TryParse(e.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }

        /// <summary>
        /// A list written as |one|two|.
        /// </summary>
        static List<string> List(XElement e)
        {
            return e == null ? new List<string>() : e.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public string GetBannerUrl(string bannerPath)
        {
            return Site + "/banners/" + bannerPath;
        }
    }
}
