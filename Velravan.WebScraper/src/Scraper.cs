/*
 * Forms the base for site scrapers: subclasses implement Search and GetTitleInfo and use the
 * protected helpers to fetch pages with a per-instance cookie store, cut text between markers, and
 * raise progress, search and scrape events. BeginSearch and BeginGetInfo run those methods on one
 * background thread per instance, stopping any earlier thread first, and turn exceptions into
 * Error progress events. A static registry, seeded with ScraperResult, collects scraper and result
 * types from plugin assemblies. GetScraperInstance builds scrapers from that registry, and
 * ScraperResult's XML routines use the result types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Drawing;

namespace Velravan.WebScraper
{
    /// <summary>
    /// Abstract base class for scrapers
    /// </summary>
    public abstract class Scraper
    {
        /// <summary>
        /// Backing delegates for the three events below; each stays null until a handler is added,
        /// which is why every raising method tests for null first.
        /// </summary>
        private EventHandler<ScraperEventArgs> progressUpdated;
        private EventHandler<ScrapeEndResultArgs> scrapeCompleted;
        private EventHandler<ScaperSearchArgs> searchCompleted;

        /// <summary>
        /// Search site for media matching the specific string
        /// </summary>
        /// <param name="search">Search String</param>
        /// <returns>List of all media files with matching result</returns>
        public abstract ScraperResult[] Search(string search);

        /// <summary>
        /// Gets media information
        /// </summary>
        /// <param name="id">ID of media</param>
        public abstract ScraperResult GetTitleInfo(string id);

        public event EventHandler<ScraperEventArgs> ProgressUpdated
        {
            add
            {
                this.progressUpdated += value;
            }
            remove
            {
                this.progressUpdated -= value;
            }
        }

        public event EventHandler<ScrapeEndResultArgs> ScrapeCompleted
        {
            add
            {
                this.scrapeCompleted += value;
            }
            remove
            {
                this.scrapeCompleted -= value;
            }
        }

        public event EventHandler<ScaperSearchArgs> SearchCompleted
        {
            add
            {
                this.searchCompleted += value;
            }
            remove
            {
                this.searchCompleted -= value;
            }
        }

        /// <summary>
        /// Holds any object a caller attaches; nothing in this class reads it.
        /// </summary>
        private object tag;
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        #region Helper Routines


        /// <summary>
        /// Finds <paramref name="start"/> in <paramref name="s"/> starting at <paramref name="i"/>,
        /// and returns the content after that text up until <paramref name="end"/>
        /// </summary>
        /// <param name="i">starting point of search</param>
        /// <param name="s">string being searched</param>
        /// <param name="start">starting text</param>
        /// <param name="end">ending text</param>
        public static string Scrape(int i, string s, string start, string end)
        {
            int endIndex;

            // The end position is dropped; callers that scan forward through a page use the
            // overload with endIndex.
            return Scrape(i, s, start, end, out endIndex);
        }

        /// <summary>
        /// For s = "&lt;b&gt;Hi&lt;/b&gt;&lt;b&gt;Yo&lt;/b&gt;", Scrape(0, s, "&lt;b&gt;",
        /// "&lt;/b&gt;") starts at index 3, finds "&lt;/b&gt;" at 5, returns "Hi" and sets endIndex
        /// to 5. Passing 5 as i then returns "Yo". endIndex points at the start of the end marker,
        /// not past it.
        /// </summary>
        public static string Scrape(int i, string s, string start, string end, out int endIndex)
        {
            try
            {
                int first, second;

                // A missing start gives an empty string with endIndex 0, as a missing end does.
                first = s.IndexOf(start, i);
                if (first < 0)
                {
                    endIndex = 0;
                    return "";
                }
                // Steps past the start marker so the result leaves it out.
                first += start.Length;
                second = s.IndexOf(end, first);

                endIndex = second;
                return s.Substring(first, second - first);
            }
            catch
            {
                // Any throw from IndexOf or Substring, such as a null argument or an i beyond the
                // string's length, ends here with the same empty result.
                endIndex = 0;
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Runs handlers on the calling thread; when called from a BeginSearch or BeginGetInfo
        /// worker, they run on that background thread.
        /// </summary>
        protected void UpdateProgress(ScraperEventArgs eventArgs)
        {
            if (this.progressUpdated == null) return;

            this.progressUpdated(this, eventArgs);
        }

        /// <summary>
        /// Sends a request to the site and returns its response
        /// </summary>
        /// <param name="uri">URI of site</param>
        /// <returns>The response of the site</returns>
        protected HttpWebResponse Connect(Uri uri)
        {
            return this.Connect(uri, true);
        }

        /// <summary>
        /// With useCookies true, the request shares this instance's cookies container, so cookies
        /// set by earlier responses go out with later requests. GetResponse throws WebException on
        /// error statuses.
        /// </summary>
        protected HttpWebResponse Connect(Uri uri, bool useCookies)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);

            if ( useCookies ) req.CookieContainer = cookies;

            return (HttpWebResponse)req.GetResponse();
        }

        /// <summary>
        /// Reads the whole response body as text. Any failure, from a malformed url to a network or
        /// HTTP error, gives false and a null text instead of an exception.
        /// </summary>
        protected bool TryGetPage(string url, out string text)
        {
            try
            {
                Uri uri = new Uri(url);
                using ( StreamReader rdr = new StreamReader(Connect(uri).GetResponseStream()) )
                {
                    text = rdr.ReadToEnd();
                }
                
                return true;
            }
            catch
            {
                text = null;
                return false;
            }
        }

        #region Async code

        /// <summary>
        /// The one worker per instance: BeginSearch and BeginGetInfo replace it, and
        /// StopAsyncScrape aborts it.
        /// </summary>
        private System.Threading.Thread asyncThread;

        public void BeginSearch(string searchString)
        {
            StopAsyncScrape();

            asyncThread = new System.Threading.Thread(AsyncSearch);
            asyncThread.IsBackground = true;
            // Thread.Start takes one object, so the instance and the string travel together in a
            // KeyValuePair that the static entry point unpacks. As a background thread, it does
            // not keep the process alive.
            asyncThread.Start(new KeyValuePair<Scraper, string>(this, searchString));
        }

        public void StopAsyncScrape()
        {
            // A finished thread stays in the field; only a live one is aborted and cleared.
            if (this.asyncThread != null && this.asyncThread.IsAlive)
            {
                this.asyncThread.Abort();
                this.asyncThread = null;
            }
        }

        private static void AsyncSearch(object o)
        {
            KeyValuePair<Scraper, string> kvp = (KeyValuePair<Scraper, string>)o;
            // The array Search returns is dropped, so a caller of BeginSearch gets results only
            // through events raised inside Search, such as through SearchComplete.
            kvp.Key.ReportFailure(() => kvp.Key.Search(kvp.Value));
        }

        /// <summary>
        /// Same pattern as BeginSearch, running GetTitleInfo for the given id.
        /// </summary>
        public void BeginGetInfo(string id)
        {
            StopAsyncScrape();

            asyncThread = new System.Threading.Thread(AsyncGetInfo);
            asyncThread.IsBackground = true;
            asyncThread.Start(new KeyValuePair<Scraper, string>(this, id));
        }

        private static void AsyncGetInfo(object o)
        {
            KeyValuePair<Scraper, string> kvp = (KeyValuePair<Scraper, string>)o;
            // The returned result is dropped too; only ScrapeCompleted, if raised, carries it
            // back.
            kvp.Key.ReportFailure(() => kvp.Key.GetTitleInfo(kvp.Value));
        }

        /// <summary>
        /// A failure on a scraper thread would end the program, so it is reported instead.
        /// </summary>
        private void ReportFailure(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
            {
                // The filter lets the abort from StopAsyncScrape pass, so stopping a worker is not
                // reported. Every other exception becomes an Error event carrying its message.
                UpdateProgress(new ScraperEventArgs(e.Message, ScraperEventArgs.ScaperStatus.Error));
            }
        }
        #endregion

        /// <summary>
        /// Downloads an image from the URL and saves it to a temporary file
        /// </summary>
        /// <param name="url">the URL</param>
        /// <param name="tmpImagePath">Path to the file saved</param>
        public bool TryDownloadImage(string url, out string tmpImagePath)
        {
            // The Uri is built before the try, so a malformed url throws instead of returning
            // false.
            Uri uri = new Uri(url);
            try
            {
                using (HttpWebResponse response = Connect(uri))
                using (Stream stream = response.GetResponseStream())
                using (Image img = Image.FromStream(stream))
                {
                    // GetTempFileName creates an empty .tmp file. It is overwritten with PNG data
                    // whatever the source format, and removing it is up to the caller.
                    tmpImagePath = Path.GetTempFileName();
                    img.Save(tmpImagePath, System.Drawing.Imaging.ImageFormat.Png);
                }
                return true;
            }
            catch
            {
                tmpImagePath = null;   
                return false;
            }
        }

        public static string br2nl(string s)
        {
            // Only non-word characters may follow br, so "<br>", "<br/>" and "<br />" become
            // newlines while "<br class=x>" is left alone.
            return System.Text.RegularExpressions.Regex.Replace(s, @"<br[^\w]*>", System.Environment.NewLine);
        }

        public static string ClearHTML(string s)
        {
            // Deletes everything from each < to the next >, so "<i>a</i> b" becomes "a b";
            // entities such as &amp; stay as they are.
            return System.Text.RegularExpressions.Regex.Replace(s, @"<[^>]*>", string.Empty);
        }

        /// <summary>
        /// Registries shared by every instance, filled by LoadPluginAssembly and read by
        /// GetScraperInstance and ScraperResult's XML methods.
        /// </summary>
        private static List<Type> scrapers = new List<Type>();
        private static List<Type> resultTypes = new List<Type>();

        public static List<Type> Scrapers
        {
            get { return Scraper.scrapers; }
        }

        public static List<Type> ResultTypes
        {
            get { return resultTypes; }
        }

        /// <summary>
        /// Puts the base result type at index 0, which FromFile uses as the serializer root before
        /// any plugin types are added.
        /// </summary>
        static Scraper()
        {
            resultTypes.Add(typeof(ScraperResult));
        }

        /// <summary>
        /// Also runs each new scraper type's parameterless constructor once; abstract types and
        /// types without one are not registered. Duplicate types are skipped, so reloading an
        /// assembly is harmless.
        /// </summary>
        public static void LoadPluginAssembly(System.Reflection.Assembly assembly)
        {

            // IsSubclassOf is false for ScraperResult and Scraper themselves, so only derived
            // types are registered.
            foreach (Type t in assembly.GetTypes())
            {
                if (t.IsSubclassOf(typeof(ScraperResult)))
                {
                    if (!resultTypes.Contains(t))
                        resultTypes.Add(t);
                }

                if (t.IsSubclassOf(typeof(Scraper)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    if (!Scraper.scrapers.Contains(t))
                    {
                        Scraper.scrapers.Add(t);

                        // The instance is not kept; only its constructor's effects remain.
                        t.GetConstructor(Type.EmptyTypes).Invoke(null);
                    }
                }
            }
        }

        /// <summary>
        /// Used by every Connect call with useCookies true on this instance; being protected,
        /// subclasses can read or preload it.
        /// </summary>
        protected CookieContainer cookies = new CookieContainer();

        protected void ScrapeComplete(ScraperResult result)
        {
            if (this.scrapeCompleted != null)
                this.scrapeCompleted(this, new ScrapeEndResultArgs(result));
        }

        protected void SearchComplete(IEnumerable<ScraperResult> results)
        {
            if (this.searchCompleted != null)
                this.searchCompleted(this, new ScaperSearchArgs(results));
        }

        #region Static Routines

        /// <summary>
        /// Matches by a case-sensitive substring of the full type name, in registration order. With
        /// A.MovieScraper and then A.TvMovieScraper registered, "Movie" returns a MovieScraper.
        /// Each call builds a new instance, and null means no registered name contains type.
        /// </summary>
        public static Scraper GetScraperInstance(string type)
        {
            foreach (Type t in Scrapers)
            {
                if (t.FullName.Contains(type))
                {
                    return (Scraper)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                }
            }

            return null;
        }

        #endregion

    }
}
