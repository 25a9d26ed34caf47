/*
 * Scrapes IMDb over HTTP and fills ScraperResult objects with a title's details, its episodes, or
 * the hits of a title search. GetTitleInfo downloads a title page and hands its HTML to FillTitle,
 * which reads each field with HtmlAgilityPack XPath queries and the rating, votes and runtime
 * regexes. Search sends a query to IMDb's find page; a response whose final URI holds a title id
 * is parsed through the same FillTitle, otherwise the result links become lightly filled results.
 * GetEpisodes instead walks the episodes page line by line with the base class's Scrape helper.
 * Progress and completion are reported through the base class's UpdateProgress, ScrapeComplete and
 * SearchComplete.
 */
using Velravan.WebScraper;
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using HtmlAgilityPack;
using System.Web;

namespace MovieScrapers
{
	public class ImdbScraper : Scraper
	{
		private Regex patternName = new Regex(@"(?:.*?<a href=""/name/(.+?)/"">(.+?)</a>(?:.*?\(([^\)]+)\))?.*?)+");
		private Regex patternActor = new Regex(@"(?:.*?<a href=""/name/(.+?)/"">(.+?)</a></td><td class=""ddd""> ... </td><td class=""char"">(.+?)</td>)+");
		private Regex patternGenre = new Regex(@"(?:.*?<a href=""/Sections/Genres/(?:.+?)/"">(.+?)</a>)+");
		private Regex patternCountry = new Regex(@"(?:.*?<a href=""/Sections/Countries/(?:.+?)/"">(.+?)</a>)+");
		/// <summary>
		/// Captures the text before "/10", so "7.8/10" yields "7.8".
		/// </summary>
		private Regex patternRating = new Regex(@"([^/]+)/10");
		/// <summary>
		/// Captures the token before " votes", so "12,345 votes" yields "12,345".
		/// </summary>
		private Regex patternVotes = new Regex(@"([^\s]+) votes");
		/// <summary>
		/// Captures the leading digits before "min", so " 120 min" yields "120".
		/// </summary>
		private Regex patternRuntime = new Regex(@"\s*(\d+)\s*min");
		private Regex patternTitle = new Regex(@"<h1>(.*?) <span>\(<a href=""/Sections/Years/(\d+)"">");
		/// <summary>
		/// Matches the first "tt" followed by digits, which Search uses to spot a title id in the
		/// response URI.
		/// </summary>
		private Regex patternTitleID = new Regex("(tt\\d+)");
		
		/// <summary>
		/// Builds a result for the id, fills it through the private overload, then raises
		/// ScrapeComplete; a failed download throws before completion is signalled.
		/// </summary>
		public override ScraperResult GetTitleInfo(string id)
		{
			// create the information
			ScraperResult result = new ScraperResult(id);
			GetTitleInfo(result);
			// prepare to exit
			this.ScrapeComplete(result);
						
			return result;			
		}
		
		public void GetEpisodes(ScraperResult title)
		{
			// download the episodes page
			// create a web client
			WebClient client = new WebClient();

			// Each matched row is expected on one line, so the page is read line by line rather
			// than parsed as a document.
			using (StreamReader sr = new StreamReader(client.OpenRead("http://www.imdb.com/title/" + title.ID + "/episodes")))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (line.Contains("<tr><td style=\"padding-top: 5px; padding-bottom: 5px\"><a name="))
					{
						Episode episode = new Episode();
						int index = 0;
						string scraped;
						// Each Scrape call resumes at the index returned by the previous one, so
						// the header, title, air date and summary must be read in this order.
						if ((scraped = Scrape(index, line, "white-space: nowrap\">", ": <a href=\"/title/", out index)) != null)
						{
							// For a header such as "Season 2, Episode 5", the season is the text
							// between the first space and the comma ("2"), and the episode is the
							// text after the last space ("5"); any other shape makes int.Parse
							// throw.
							episode.Season = int.Parse(scraped.Substring(scraped.IndexOf(' ') + 1, scraped.IndexOf(',') - 1 - scraped.IndexOf(' ')));
							episode.EpisodeNumber = int.Parse(scraped.Substring(scraped.LastIndexOf(' ') + 1, scraped.Length - scraped.LastIndexOf(' ') - 1));
							
							scraped = Scrape(index, line, "/\">", "</a></span>", out index);
							if (scraped != null)
							{
								episode.Title = scraped;
							}
							scraped = Scrape(index, line, "<br><b>", "</b>", out index);
							if (scraped != null)
							{
								// A full date is tried first, then a bare year, which becomes 1
								// January of that year; if both fail, AirDate is left unset.
								try
								{
									episode.AirDate = DateTime.Parse(scraped);
								}
								catch
								{
									try
									{
										int year = int.Parse(scraped);
										episode.AirDate = new DateTime(year, 1, 1);
									}
									catch
									{
									}
								}
							}
							scraped = Scrape(index, line, "<br>", "<br></td></tr>", out index);
							if (scraped != null)
							{
								episode.Summary = scraped;
							}
		
							// An episode is added only when its season and episode header was
							// scraped.
							title.Episodes.Add(episode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Raises Connecting, parses the downloaded page into the given result, then raises Done.
		/// </summary>
		private void GetTitleInfo(ScraperResult title)
		{
			// create a web client
			WebClient client = new WebClient();

			// update progress
			this.UpdateProgress(new ScraperEventArgs("Connecting to IMDB", ScraperEventArgs.ScaperStatus.Connecting));
			// download the imdb page
			using (StreamReader reader = new StreamReader(
				client.OpenRead("http://www.imdb.com/title/" + title.ID + "/")))
			{
				// read the lines
				this.FillTitle(title, reader.ReadToEnd());
			}

			// update progress
			this.UpdateProgress(new ScraperEventArgs("Information Scraped", ScraperEventArgs.ScaperStatus.Done));
		}

		/// <summary>
		/// Each field is read independently, and a field whose nodes are absent keeps its previous
		/// value.
		/// </summary>
		private void FillTitle(ScraperResult title, String input)
		{
			using (StringReader sr = new StringReader(input))
			{
				HtmlDocument doc = new HtmlDocument();
				doc.LoadHtml(sr.ReadToEnd());
				
				// Get title name
				HtmlNodeCollection titleNodes = doc.DocumentNode.SelectNodes("//div[@id='tn15title']/h1");
				if (titleNodes != null)
				{
					// Every matching h1 overwrites Title, so the last one wins; FirstChild keeps
					// only the leading text and leaves out the year span.
					foreach (HtmlNode node in titleNodes)
					{
						title.Title = HttpUtility.HtmlDecode(node.FirstChild.InnerText.Trim());
					}
				}

				// Get production year
				titleNodes = doc.DocumentNode.SelectNodes("//div[@id='tn15title']/h1/span/a");
				// The year is taken only when exactly one link is found, and non-numeric text is
				// ignored.
				if (titleNodes != null && titleNodes.Count == 1)
				{
					int year;
					if (int.TryParse(titleNodes[0].InnerText, out year))
						title.Year = year;
				}

				// Get rating
				titleNodes = doc.DocumentNode.SelectNodes("//div[@id='tn15rating']/div[@class='general rating']/b");
				// The rating needs exactly two bold elements and reads the second; en-US parsing
				// makes "7.8" parse the same under any current culture.
				if (titleNodes != null && titleNodes.Count == 2)
				{
					Match match = this.patternRating.Match(titleNodes[1].InnerText);
					if (match.Success)
					{
						NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;
						title.Rating = float.Parse(match.Groups[1].Value, provider);
					}
				}

				// Get image
				titleNodes = doc.DocumentNode.SelectNodes("//div[@id='tn15lhs']/div[@class='photo']/a/img");
				if (titleNodes != null)
				{
					title.ImageUrl = titleNodes[0].Attributes["src"].Value;
				}

				// Get directors
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][h5='Director:']/a");
				if (titleNodes != null)
				{
					foreach (HtmlNode node in titleNodes)
					{
						// Anchors carrying any class attribute are skipped, leaving only the plain
						// name links.
						if (node.GetAttributeValue("class", "") != "")
							continue;

						// The id comes from the href with "/name/" and all slashes removed, so
						// "/name/nm0000001/" becomes "nm0000001".
						Person p = new Person(node.Attributes["href"].Value
							.Replace("/name/", "")
							.Replace("/", ""), HttpUtility.HtmlDecode(node.InnerText));
						p.Job = "Director";
						title.People.Add(p);
					}
				}

				// Get writers
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][starts-with(h5, 'Writers')]/a");
				if (titleNodes != null)
				{
					foreach (HtmlNode node in titleNodes)
					{
						if (node.GetAttributeValue("class", "") != "")
							continue;

						Person p = new Person(node.Attributes["href"].Value
							.Replace("/name/", "")
							.Replace("/", ""), HttpUtility.HtmlDecode(node.InnerText));
						p.Job = "Writer";
						title.People.Add(p);
					}
				}

				// Get genres
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][starts-with(h5, 'Genre:')]/a");
				if (titleNodes != null)
				{
					foreach (HtmlNode node in titleNodes)
					{
						if (node.GetAttributeValue("class", "") != "")
							continue;

						title.Genres.Add(HttpUtility.HtmlDecode(node.InnerText));
					}
				}

				// Get summary
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][starts-with(h5, 'Plot Outline:')]");
				if (titleNodes != null)
				{
					// Summary, tagline and runtime each read the third child node of the first
					// matching info div.
					title.Summary = HttpUtility.HtmlDecode(titleNodes[0].ChildNodes[2].InnerText.Trim());
				}

				// Get tagline
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][starts-with(h5, 'Tagline:')]");
				if (titleNodes != null)
				{
					title.TagLine = HttpUtility.HtmlDecode(titleNodes[0].ChildNodes[2].InnerText.Trim());
				}

				// Get runtime
				titleNodes = doc.DocumentNode.SelectNodes("//div[@class='info'][starts-with(h5, 'Runtime:')]");
				if (titleNodes != null)
				{
					Match match = this.patternRuntime.Match(titleNodes[0].ChildNodes[2].InnerText.Trim());
					if (match.Success)
					{
						// The captured minutes become a TimeSpan, so "120 min" gives two hours.
						title.Runtime = new TimeSpan(0, int.Parse(HttpUtility.HtmlDecode(match.Groups[1].Value)), 0);
					}
				}

				// Get votes
				titleNodes = doc.DocumentNode.SelectNodes("//div[@id='tn15rating']/div[@class='general rating']/small/a");
				if (titleNodes != null && titleNodes.Count == 1)
				{
					Match match = this.patternVotes.Match(titleNodes[0].InnerText);
					if (match.Success)
					{
						NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;
						int votes;
						// AllowThousands with en-US turns "12,345" into 12345; on failure Votes is
						// left unchanged.
						if (int.TryParse(match.Groups[1].Value, NumberStyles.AllowThousands, provider, out votes))
						{
							title.Votes = votes;
						}
					}
				}

				// Get actors
				titleNodes = doc.DocumentNode.SelectNodes("//table[@class='cast']/tr/td[@class='nm']/a");
				if (titleNodes != null)
				{
					foreach (HtmlNode node in titleNodes)
					{
						Person p = new Person(node.Attributes["href"].Value
							.Replace("/name/", "")
							.Replace("/", ""), HttpUtility.HtmlDecode(node.InnerText).Trim());
						// The role is read from the node two siblings after the cell that holds
						// the name link.
						p.Role = HttpUtility.HtmlDecode(node.ParentNode.NextSibling.NextSibling.InnerText);
						p.Job = "Actor";
						title.People.Add(p);
					}
				}
			}
		}

		/// <summary>
		/// Returns either one fully filled result or a list of results carrying only an id and a
		/// title.
		/// </summary>
		public override ScraperResult[] Search(string search)
		{
			// base the search on imdb
			Dictionary<string, ScraperResult> searchResult = new Dictionary<string, ScraperResult>();
			
			// update progress
			this.UpdateProgress(new ScraperEventArgs("Connecting to imdb.com", ScraperEventArgs.ScaperStatus.Connecting));

			// connect to the site directly
			HttpWebResponse response = Connect(new Uri("http://www.imdb.com/find?s=tt&q=" + HttpUtility.UrlEncode(search)));

			// ResponseUri is the final address after any redirects, so a title id in it means the
			// response is itself a title page.
			Match idMatch = patternTitleID.Match(response.ResponseUri.ToString());
			if (idMatch.Success)
			{
				// This branch fills the single result from the same response and returns early,
				// before the SearchComplete call below.
				this.UpdateProgress(new ScraperEventArgs("Search completed", ScraperEventArgs.ScaperStatus.Done));

				ScraperResult r = new ScraperResult(idMatch.Groups[1].ToString());
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{
					FillTitle(r, sr.ReadToEnd());
				}
				this.ScrapeComplete(r);
				return new ScraperResult[] { r };
			}
			else
			{
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{
					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(sr.ReadToEnd());

					HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//tr/td/a[starts-with(@href, '/title/tt')]");
					if (nodes != null)
					{
						foreach (HtmlNode node in nodes)
						{
							// Only anchors whose single attribute is the href are taken.
							if (node.Attributes.Count == 1)
							{
								string id = node.Attributes["href"].Value.Replace("/title/", "").Replace("/", "");
								// Results are keyed by id, so a title linked more than once keeps
								// its first entry.
								if (!searchResult.ContainsKey(id))
								{
									ScraperResult r = new ScraperResult(id);
									// The display title joins the link text with the text of the
									// next sibling.
									r.Title = HttpUtility.HtmlDecode(node.InnerText + node.NextSibling.InnerText);
									searchResult.Add(id, r);
								}
							}
						}
					}
				}
			}

			this.UpdateProgress(new ScraperEventArgs("Search completed", ScraperEventArgs.ScaperStatus.Done));
			// Both the event and the returned array are built from the same dictionary values.
			this.SearchComplete(searchResult.Values);

			// be done
			return new List<ScraperResult>(searchResult.Values).ToArray();
		}
	}
}
