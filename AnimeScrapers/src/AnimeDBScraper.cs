using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Schema;
using Velravan.WebScraper;
using HtmlAgilityPack;
using System.Xml.Serialization;


namespace AnimeScrapers
{
    /// <summary>
    /// Scrapes anidb pages as HTML, so every selector and regex here depends on the site's markup
    /// and will quietly return nothing or throw if it changes.
    /// </summary>
    public class AnimeDBScraper : Scraper
    {
        //the row regex we use is for the main anime screen
        Regex rowRegex = new Regex(".*?animedb.pl\\?show=anime&amp;aid=(\\d+)\">(?:<i>)?(.+?)(?:</i>)?</a>.*?");
        /// <summary>
        /// Takes the first run of four digits in the date cell, so "01.04.1998" gives 1998.
        /// </summary>
        Regex yearR = new Regex("(\\d{4})");
        Regex runtime = new Regex("(\\d+)m");


        /// <summary>
        /// Searches anidb with the given query and returns matches
        /// </summary>
        /// <param name="search">the query</param>
        /// <returns>a list of matches via ScraperResults</returns>
        public override ScraperResult[] Search(string search)
        {
            var results = new List<ScraperResult>();

            UpdateProgress(new ScraperEventArgs("Connecting to anidb.info", ScraperEventArgs.ScaperStatus.Connecting));

            // Redirects are followed on purpose: a search with a single hit lands straight on the
            // title page, which the check below detects.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://anidb.net/perl-bin/animedb.pl?show=animelist&adb.search=" + HttpUtility.UrlEncode(search) + "&do.search=search");
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.AllowAutoRedirect = true;

            WebResponse response = request.GetResponse();

            // A redirected URL carrying aid= means the site skipped the list and sent the title
            // page itself, so it is parsed as full title info instead of rows.
            if (response.ResponseUri.AbsoluteUri.Contains("aid="))
            {
                Regex regid = new Regex("aid=(\\d+)");
                Match m = regid.Match(response.ResponseUri.AbsoluteUri);
                UpdateProgress(new ScraperEventArgs("Search completed", ScraperEventArgs.ScaperStatus.Done));
                if (m.Success)
                {
                    string data;
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        UpdateProgress(new ScraperEventArgs("Waiting for anidb.info", ScraperEventArgs.ScaperStatus.Downloading));
                        data = sr.ReadToEnd();
                    }
                    ScraperResult result = new ScraperResult(m.Groups[1].ToString());
                    FillTitleInfo(data, result);
                    UpdateProgress(new ScraperEventArgs("Information Scraped", ScraperEventArgs.ScaperStatus.Done));
                    ScrapeComplete(result);
                    return new[] { result };
                }
                // Reached only when the URL contains "aid=" with no digits after it; nothing is
                // returned and no completion event is raised.
                return new ScraperResult[0];

            }

            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                    // The list is parsed line by line, because each row's fields sit on fixed
                    // lines after the line holding the title link.
                    UpdateProgress(new ScraperEventArgs("Waiting for anidb.info", ScraperEventArgs.ScaperStatus.Downloading));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var m = rowRegex.Match(line); //we get the matches for the names
                        if (m.Success)
                        {
                            var result = new ScraperResult(m.Groups[1].ToString());
                            result.Title = HttpUtility.HtmlDecode(m.Groups[2].ToString());
                            //3 times to get the information
                            line = reader.ReadLine();
                            // Two lines are skipped after the title line; the result of the scrape
                            // on the second is discarded.
                            line = reader.ReadLine();
                            Scraper.Scrape(0, line, "> ", " <");
                            line = reader.ReadLine();
                            // The third line after the title holds the year cell; if none of the
                            // four digit groups match, Year keeps its default.
                            string yearText = Scraper.Scrape(0, line, "> ", " <");

                            m = yearR.Match(yearText);
                            if (m.Success)
                            {
                                // Cannot overflow, since the group is exactly four digits.
                                result.Year = int.Parse(m.Groups[1].ToString());
                            }

                            results.Add(result);
                        }
                    }
            }
            UpdateProgress(new ScraperEventArgs("Search completed", ScraperEventArgs.ScaperStatus.Done));
            SearchComplete(results);
            return results.ToArray();
        }

        /// <summary>
        /// Fills result from a full title page; any missing node among title, year, description
        /// or image makes SelectSingleNode return null and this throws NullReferenceException.
        /// A page without an episode table gives a title without episodes.
        /// </summary>
        private void FillTitleInfo(string input, ScraperResult result)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(input);
            // Strips one trailing parenthesised note, so "Name (Japanese)" becomes "Name".
            result.Title = Regex.Replace(doc.DocumentNode.SelectSingleNode("//div[@class='data']//tr[th='Main Title']/td").InnerText.Trim(), @"\(.*?\)$", "").Trim();

            // grab the year the anime aired
            string yearString = doc.DocumentNode.SelectSingleNode("//div[@class='data']//tr[th='Year']/td").InnerText.Trim();
            // Only a date in dd.mm.yyyy form at the start of the cell is accepted; a year shown on
            // its own leaves Year unset.
            Match yearMatch = Regex.Match(yearString, @"^\d{2}\.\d{2}\.(\d{4})");
            if (yearMatch.Success) {
              result.Year = int.Parse(yearMatch.Groups[1].Value);
            }

            result.Summary = doc.DocumentNode.SelectSingleNode("//div[@class='desc']").InnerText.Trim();
            // We're making the assumption that the first cell of the table for an episode contains the episode's number.
            foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//table[@id='eplist']//td[@class='id eid']") ?? new HtmlNodeCollection(null))
            {
                int episodeNumber;
                // Rows whose id cell is not a plain integer, such as special episodes with a
                // letter prefix, are skipped.
                if (int.TryParse(node.FirstChild.InnerText, out episodeNumber))
                {
                    var titleNode = node.NextSibling;

                    // Navigate to the next element node, skipping comments and text
                    while (titleNode != null && titleNode.NodeType != HtmlNodeType.Element)
                        titleNode = titleNode.NextSibling;

                    // Was there actually a title?
                    if (titleNode != null)
                    {
                        // Same trailing-parenthesis strip as the main title, so episode names lose
                        // a final "(...)" note.
                        var title = Regex.Replace(titleNode.InnerText.Trim(), @"\(.*?\)$", "").Trim();
                        var ep = new Episode(title);

                        // anidb numbers episodes without seasons, so every episode goes in season
                        // 0.
                        ep.Season = 0;
                        ep.EpisodeNumber = episodeNumber;

                        result.Episodes.Add(ep);
                    }
                }
            }

            result.ImageUrl = doc.DocumentNode.SelectSingleNode("//div[@class='image']/img").GetAttributeValue("src", "");
        }

        /// <summary>
        /// Given an id of a scraper result will scrape for all information and return the Anime Result
        /// </summary>
        /// <param name="id">the id of the anime result</param>
        /// <returns>the scraped result</returns>
        public override ScraperResult GetTitleInfo(string id)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to anidb.info", ScraperEventArgs.ScaperStatus.Connecting));

            // expandall=1 asks for the full page, so the whole episode list is present for
            // FillTitleInfo.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://anidb.info/perl-bin/animedb.pl?show=anime&aid=" + HttpUtility.UrlEncode(id) + "&expandall=1");
            request.AutomaticDecompression = DecompressionMethods.GZip;

            WebResponse response = request.GetResponse();

            var result = new ScraperResult(id);
            string data;
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                data = sr.ReadToEnd();
            }

            FillTitleInfo(data, result);
            UpdateProgress(new ScraperEventArgs("Information Scraped", ScraperEventArgs.ScaperStatus.Done));
            ScrapeComplete(result);
            return result;
        }
    }
}
