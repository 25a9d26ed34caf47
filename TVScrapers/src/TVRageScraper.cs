/*
 * Scrapes show search results and show details from TVRage.com by downloading HTML and picking
 * text out by markers and positions. Search parses the search page with HtmlAgilityPack and turns
 * each matching table row into a ScraperResult holding an ID and a title. GetTitleInfo reads the
 * show page line by line for the title, image, summary, genres and premiere year. Meanwhile a
 * thread-pool worker running GetEpisodes fills the same result's episode list from the episode
 * guide. The episodesDone event joins the two: the worker sets it once per call, and GetTitleInfo
 * waits on it before reporting completion or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using HtmlAgilityPack;
using Velravan.WebScraper;
namespace TVScrapers
{
    public class TVRageScraper : Scraper
    {
        /// <summary>
        /// Starts unset and resets after releasing one wait, so each GetEpisodes signal pairs with
        /// one WaitOne in GetTitleInfo.
        /// </summary>
        private AutoResetEvent episodesDone = new AutoResetEvent(false);
        /// <summary>
        /// Matches link text such as "12 : 2x05 - Pilot". The leading number is ignored, group 1
        /// gives season 2, group 2 gives episode 5 after parsing, and group 3 takes "Pilot" up to
        /// the next '&lt;'.
        /// </summary>
        private Regex episodeRX = new Regex(@"\d+\s*:\s*(\d+)x(\d+)\s*-\s*([^<]+)");

        public override ScraperResult[] Search(string search)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TVRage.com", ScraperEventArgs.ScaperStatus.Connecting));
            List<ScraperResult> results = new List<ScraperResult>();
            string html;
            // A null search is sent as an empty query. A failed download skips to the error status
            // and returns an empty array without calling SearchComplete.
            if (TryGetPage("http://www.tvrage.com/search.php?search=" + Uri.EscapeDataString(search ?? "") + "&show_ids=1", out html))
            {
                UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));
                html = html.Replace("charset=charset", "charset");
                using (StringReader reader = new StringReader(html))
                {
                    HtmlDocument doc = new HtmlDocument();

                    doc.Load(reader);
                    // Each right-aligned cell in a table under a div whose id starts with
                    // search_begin marks one result row. SelectNodes gives null rather than an
                    // empty collection when nothing matches.
                    HtmlNodeCollection cells = doc.DocumentNode.SelectNodes("//div[starts-with(@id, 'search_begin')]/table/tr/td[@align = 'right']");
                    if (cells != null)
                    {
                        foreach (HtmlNode cell in cells)
                        {
                            try
                            {
                                // The title cell is reached by fixed steps from the row: its first
                                // child, that child's first child, then two siblings on. A row
                                // missing any step throws NullReferenceException and is left out
                                // by the catch below.
                                HtmlNode titleCell = cell.ParentNode.FirstChild.FirstChild.NextSibling.NextSibling;
                                // The right-aligned cell's text becomes the result's ID, which
                                // GetTitleInfo and GetEpisodes later put into the show URLs.
                                ScraperResult result = new ScraperResult(cell.InnerText);
                                result.Title = titleCell.InnerText;
                                results.Add(result);
                            }
                            catch (NullReferenceException)
                            {

                            }
                        }
                    }
                }
                UpdateProgress(new ScraperEventArgs("Search completed!", ScraperEventArgs.ScaperStatus.Done));
                SearchComplete(results);
                return results.ToArray();
            }
            UpdateProgress(new ScraperEventArgs("Unable to connect to TVRage.com", ScraperEventArgs.ScaperStatus.Error));
            return new ScraperResult[] { };
        }

        public override ScraperResult GetTitleInfo(string id)
        {
            UpdateProgress(new ScraperEventArgs("Connecting to TVRage.com", ScraperEventArgs.ScaperStatus.Connecting));
            ScraperResult result = new ScraperResult(id);
            // Queued before the show page is fetched, so the episode guide downloads at the same
            // time. Both threads write to this one result.
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetEpisodes), result);
            string html;
            if (TryGetPage("http://www.tvrage.com/shows/id-" + Uri.EscapeUriString(id), out html))
            {
                UpdateProgress(new ScraperEventArgs("Scraping...", ScraperEventArgs.ScaperStatus.Downloading));
                using (StringReader reader = new StringReader(html))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains("\" Summary"))
                        {
                            // The lines after this marker are read forward here, so the outer loop
                            // resumes after the summary block.
                            result.Title = Scrape(0, line, "\"", "\" Summary");

                            while (!line.Contains("<td>")) { line = reader.ReadLine(); }
                            if (line.Contains("src=\""))
                            {
                                result.ImageUrl = Scrape(0, line, "src=\"", "\" border=");
                                line = reader.ReadLine();
                            }
                            string summary = "";
                            while (!line.Contains("</td></tr><tr>"))
                            {
                                // Lines are joined with no separator. The whitespace collapse
                                // below then turns each run of whitespace into one space before
                                // br2nl and ClearHTML are applied.
                                summary += line;
                                line = reader.ReadLine();
                            }
                            result.Summary = ClearHTML(br2nl(Regex.Replace(summary, @"\s+", " ").Trim()));
                        }
                        if (line.Contains("Genre: "))
                        {
                            string genres = Scrape(0, line, "<td>", "</td>");
                            // Genres are split on '|', with empty pieces dropped and each piece
                            // trimmed, so "Drama | Comedy" adds Drama and Comedy.
                            foreach (string tag in genres.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                result.Genres.Add(tag.Trim());
                            }
                        }
                        if (line.Contains("Premiere: "))
                        {
                            DateTime when;
                            // Only the year is kept. An unparsable premiere date leaves Year
                            // unchanged.
                            if (DateTime.TryParse(Scrape(0, line, "<td>", "</td>"), out when))
                            {
                                result.Year = when.Year;
                            }

                        }
                    }
                }
                UpdateProgress(new ScraperEventArgs("Scrape completed!", ScraperEventArgs.ScaperStatus.Done));
                // Blocks until the worker has filled Episodes, so ScrapeComplete and the caller
                // see the full list.
                episodesDone.WaitOne();
                ScrapeComplete(result);
                return result;

            }
            // The episode worker signals even so; its signal is taken here, so it cannot release
            // the next call's wait early.
            episodesDone.WaitOne();
            UpdateProgress(new ScraperEventArgs("Unable to connect to TVRage.com", ScraperEventArgs.ScaperStatus.Error));
            return null;
        }

        public void GetEpisodes(object o)
        {
            ScraperResult result = (ScraperResult)o;
            string html;
            // On a failed download the event is still set so GetTitleInfo's wait returns, and
            // Episodes stays empty.
            if (!TryGetPage("http://www.tvrage.com/shows/id-" + Uri.EscapeUriString(result.ID) + "/episode_guide/all", out html))
            {
                episodesDone.Set();
                return;
            }
            using (StringReader reader = new StringReader(html))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int pos = line.IndexOf("='wlink' href='");
                    if (pos > -1)
                    {
                        int titleEnd;
                        // titleEnd, given back by Scrape, is where the date lookup below starts.
                        string title = Scrape(pos, line, "'>", "</a>", out titleEnd);


                        Match match = episodeRX.Match(title);
                        // Links whose text does not fit episodeRX are skipped, and no episode is
                        // added for them.
                        if (match.Success)
                        {
                            string date = Scrape(titleEnd, line, "(", ")");
                            Episode ep = new Episode(match.Groups[3].Value);
                            DateTime when;
                            if (DateTime.TryParse(date, out when))
                            {
                                ep.AirDate = when;
                            }
                            int number;
                            // Both groups are digits only, so parsing fails only on overflow,
                            // which leaves the Episode's own value in place.
                            if (Int32.TryParse(match.Groups[1].Value, out number))
                            {
                                ep.Season = number;
                            }

                            if (Int32.TryParse(match.Groups[2].Value, out number))
                            {
                                ep.EpisodeNumber = number;
                            }

                            // An episode summary can run over several lines. They are appended
                            // without separators until the closing </font> is in the text.
                            while (!line.Contains("</font>"))
                            {
                                line += reader.ReadLine();
                            }
                            ep.Summary = ClearHTML(br2nl(Scrape(0, line, "'black'>", "</font>")));
                            result.Episodes.Add(ep);
                        }
                    }
                }

                // Signals only after every episode has been added to result.Episodes.
                episodesDone.Set();
            }
        }
    }
}
