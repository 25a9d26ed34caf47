// Stand-in for the web sites that the scrapers read (AniDB, IMDb, TVRage and TheTVDB's XML
// interface) and their poster images. It answers from its data file (sites.xml), rendering pages of
// the shapes that the scrapers parse. The programs reach it as their HTTP proxy: run it with a port,
// and start them with http_proxy=http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace WebSites
{
    public class Sites
    {
        class Response
        {
            public int Status = 200;
            public string Type = "text/html; charset=utf-8";
            public byte[] Body = new byte[0];
            public string Location;
        }

        readonly XElement data;
        TcpListener listener;
        byte[] poster;

        public Sites(string dataFile)
        {
            data = XElement.Load(dataFile);
        }

        static void Main(string[] args)
        {
            Sites sites = new Sites(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites.xml"));
            Console.WriteLine("Web sites stand-in on 127.0.0.1:" + sites.Start(args.Length > 0 ? int.Parse(args[0]) : 8088));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the loopback port (0 for any free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The requests of a connection, each a proxy's absolute URL or a path with a Host header.
        /// The connection is kept for the next request until the client closes it.
        /// </summary>
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string request, host = "", line;
                    while ((request = reader.ReadLine()) != null)
                    {
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                        string target = request.Split(' ')[1];
                        Response r = Answer(new Uri(target.StartsWith("http") ? target : "http://" + host + target));
                        string head = "HTTP/1.1 " + r.Status + (r.Status == 200 ? " OK" : r.Status == 302 ? " Found" : " Not Found") + "\r\n" +
                            "Content-Type: " + r.Type + "\r\nContent-Length: " + r.Body.Length + "\r\n" +
                            (r.Location != null ? "Location: " + r.Location + "\r\n" : "") + "\r\n";
                        byte[] h = Encoding.ASCII.GetBytes(head);
                        stream.Write(h, 0, h.Length);
                        stream.Write(r.Body, 0, r.Body.Length);
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
        }

        Response Answer(Uri uri)
        {
            string host = uri.Host.StartsWith("www.") ? uri.Host.Substring(4) : uri.Host, path = uri.AbsolutePath;
            NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
            // Any path ending in .png, on any host, gets the same blank 2x3 PNG, built once and
            // kept, where the real sites serve each title's own poster.
            if (path.EndsWith(".png")) return Poster();
            switch (host)
            {
                case "anidb.net":
                case "anidb.info":
                    if (q["show"] == "animelist") return Search("anidb", q["adb.search"], "http://anidb.net/perl-bin/animedb.pl?show=anime&aid=", AniDBList);
                    return Page(Title("anidb", q["aid"]), AniDBTitle);
                case "imdb.com":
                    if (path == "/find") return Search("imdb", q["q"], "http://www.imdb.com/title/", ImdbList, "/");
                    return Page(Title("imdb", path.Split('/')[2]), ImdbTitle);
                case "tvrage.com":
                    if (path == "/search.php") return Html(TVRageList(Find("tvrage", q["search"])));
                    string id = path.Split('/')[2].Substring(3);
                    return Page(Title("tvrage", id), path.EndsWith("/episode_guide/all") ? (Func<XElement, string>)TVRageGuide : TVRageShow);
                case "thetvdb.com":
                    return TheTVDB(path, q);
            }
            // Requests for any other host get a 404 here, whereas a real HTTP proxy would pass
            // them on to that host.
            return new Response { Status = 404 };
        }

        IEnumerable<XElement> Find(string site, string text)
        {
            text = (text ?? "").Trim();
            return data.Elements("Title").Where(t => (string)t.Attribute("site") == site &&
                ((string)t.Attribute("name")).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        XElement Title(string site, string id)
        {
            return data.Elements("Title").FirstOrDefault(t => (string)t.Attribute("site") == site && (string)t.Attribute("id") == id);
        }

        /// <summary>
        /// One hit goes straight to its page, as the sites do; otherwise the list of hits.
        /// </summary>
        Response Search(string site, string text, string titleUrl, Func<IEnumerable<XElement>, string> list, string end = "")
        {
            var hits = Find(site, text).ToList();
            if (hits.Count == 1) return new Response { Status = 302, Location = titleUrl + Id(hits[0]) + end };
            return Html(list(hits));
        }

        Response Page(XElement title, Func<XElement, string> page)
        {
            return title == null ? new Response { Status = 404 } : Html(page(title));
        }

        static Response Html(string html)
        {
            return new Response { Body = Encoding.UTF8.GetBytes(html) };
        }

        Response Poster()
        {
            if (poster == null)
                using (Bitmap b = new Bitmap(2, 3))
                using (MemoryStream m = new MemoryStream())
                {
                    b.Save(m, ImageFormat.Png);
                    poster = m.ToArray();
                }
            return new Response { Type = "image/png", Body = poster };
        }

        static string Id(XElement t) { return (string)t.Attribute("id"); }
        static string Name(XElement t) { return HttpUtility.HtmlEncode((string)t.Attribute("name")); }
        static string A(XElement t, string name) { return HttpUtility.HtmlEncode((string)t.Attribute(name)); }
        static string Summary(XElement t) { return HttpUtility.HtmlEncode((string)t.Element("Summary")); }

        static string AniDBList(IEnumerable<XElement> hits)
        {
            return "<html><body><table>\n" + string.Concat(hits.Select(t =>
                "<tr><td class=\"name\"><a href=\"animedb.pl?show=anime&amp;aid=" + Id(t) + "\">" + Name(t) + "</a></td>\n" +
                "<td class=\"type\">" + A(t, "type") + "</td>\n" +
                "<td class=\"eps\"> " + t.Elements("Episode").Count() + " </td>\n" +
                "<td class=\"date\"> " + A(t, "year") + " </td></tr>\n")) + "</table></body></html>";
        }

        static string AniDBTitle(XElement t)
        {
            return "<html><body><div class=\"data\"><table>\n<tr><th>Main Title</th><td>" + Name(t) + " (a" + Id(t) + ")</td></tr>\n" +
                "<tr><th>Year</th><td>" + A(t, "year") + "</td></tr>\n</table></div>\n" +
                "<div class=\"image\"><img src=\"http://anidb.net/images/a" + Id(t) + ".png\"></div>\n" +
                "<div class=\"desc\">" + Summary(t) + "</div>\n<table id=\"eplist\">\n" + string.Concat(t.Elements("Episode").Select(e =>
                    "<tr><td class=\"id eid\"><a>" + A(e, "number") + "</a></td><td>" + A(e, "title") + "</td></tr>\n")) +
                "</table></body></html>";
        }

        static string ImdbList(IEnumerable<XElement> hits)
        {
            return "<html><body><table>\n" + string.Concat(hits.Select(t =>
                "<tr><td><a href=\"/title/" + Id(t) + "/\">" + Name(t) + "</a> (" + A(t, "year") + ")</td></tr>\n")) + "</table></body></html>";
        }

        static string People(XElement t, string job)
        {
            string[] p = ((string)t.Attribute(job)).Split(':');
            return "<a href=\"/name/" + p[0] + "/\">" + HttpUtility.HtmlEncode(p[1]) + "</a>";
        }

        static string ImdbTitle(XElement t)
        {
            return "<html><body><div id=\"tn15title\"><h1>" + Name(t) + " <span>(<a href=\"/year/" + A(t, "year") + "/\">" + A(t, "year") + "</a>)</span></h1></div>\n" +
                "<div id=\"tn15lhs\"><div class=\"photo\"><a href=\"/media\"><img src=\"http://www.imdb.com/posters/" + Id(t) + ".png\"></a></div></div>\n" +
                "<div id=\"tn15rating\"><div class=\"general rating\"><b>User Rating:</b> <b>" + A(t, "rating") + "/10</b> <small>(<a href=\"ratings\">" + A(t, "votes") + " votes</a>)</small></div></div>\n" +
                "<div class=\"info\"><h5>Director:</h5>" + People(t, "director") + "</div>\n" +
                "<div class=\"info\"><h5>Writers:</h5>" + People(t, "writer") + "</div>\n" +
                "<div class=\"info\"><h5>Genre:</h5>" + string.Join(" | ", ((string)t.Attribute("genres")).Split('|').Select(g => "<a href=\"/genre/" + g + "\">" + g + "</a>")) + "</div>\n" +
                "<div class=\"info\">\n<h5>Plot Outline:</h5>\n" + Summary(t) + "\n</div>\n" +
                "<div class=\"info\">\n<h5>Tagline:</h5>\n" + A(t, "tagline") + "\n</div>\n" +
                "<div class=\"info\">\n<h5>Runtime:</h5>\n" + A(t, "runtime") + " min\n</div>\n" +
                "<table class=\"cast\">\n" + string.Concat(t.Elements("Cast").Select(c =>
                    "<tr><td class=\"nm\"><a href=\"/name/" + A(c, "id") + "/\">" + HttpUtility.HtmlEncode(c.Value) + "</a></td><td class=\"ddd\"> ... </td><td class=\"char\">" + A(c, "role") + "</td></tr>\n")) +
                "</table></body></html>";
        }

        static string TVRageList(IEnumerable<XElement> hits)
        {
            return "<html><body><div id=\"search_begin\"><table>\n<tr><th>Show</th><th>ID</th></tr>\n" + string.Concat(hits.Select(t =>
                "<tr><td><img src=\"/flag.gif\"> <a href=\"/shows/id-" + Id(t) + "\">" + Name(t) + "</a></td><td align=\"right\">" + Id(t) + "</td></tr>\n")) +
                "</table></div></body></html>";
        }

        static string TVRageShow(XElement t)
        {
            return "<html><body>\n<h3>\"" + Name(t) + "\" Summary</h3>\n" +
                "<table><tr><td><img src=\"http://www.tvrage.com/posters/" + Id(t) + ".png\" border=\"0\"></td></tr>\n" +
                Summary(t) + "<br>\n</td></tr><tr><td class=\"l\">Genre: </td><td>" + string.Join(" | ", ((string)t.Attribute("genres")).Split('|')) + "</td></tr>\n" +
                "<tr><td class=\"l\">Premiere: </td><td>" + A(t, "year") + "</td></tr>\n</table></body></html>";
        }

        static string TVRageGuide(XElement t)
        {
            int n = 0;
            return "<html><body><table>\n" + string.Concat(t.Elements("Episode").Select(e =>
            {
                string code = ++n + ": " + A(e, "season") + "x" + A(e, "number").PadLeft(2, '0');
                return "<tr><td>" + code + " <a class='wlink' href='/shows/id-" + Id(t) + "/episodes/" + n + "'>" + code + " - " + A(e, "title") + "</a> (" + A(e, "aired") + ")<br>\n" +
                    "<font color='black'>" + HttpUtility.HtmlEncode(e.Value) + "</font></td></tr>\n";
            })) + "</table></body></html>";
        }

        Response TheTVDB(string path, NameValueCollection q)
        {
            XElement answer;
            string[] parts = path.Split('/');
            // Only English is listed, whereas TheTVDB's real languages.xml lists many languages.
            if (path == "/api/languages.xml")
                answer = new XElement("Languages", new XElement("Language", new XElement("abbreviation", "en")));
            else if (path == "/api/mirrors.xml")
                answer = new XElement("Mirrors", new XElement("Mirror", new XElement("mirrorpath", "http://thetvdb.com")));
            else if (path == "/api/GetSeries.php")
                answer = new XElement("Data", Find("thetvdb", q["seriesname"]).Select(t => new XElement("Series",
                    new XElement("seriesid", Id(t)), new XElement("SeriesName", (string)t.Attribute("name")), new XElement("Overview", (string)t.Element("Summary")))));
            else if (parts.Length == 7 && parts[3] == "series" && Title("thetvdb", parts[4]) != null)
            {
                XElement t = Title("thetvdb", parts[4]);
                answer = new XElement("Data", new XElement("Series",
                    new XElement("SeriesName", (string)t.Attribute("name")), new XElement("Overview", (string)t.Element("Summary")),
                    new XElement("banner", "graphical/" + Id(t) + ".png"), new XElement("Runtime", (string)t.Attribute("runtime")),
                    new XElement("Rating", (string)t.Attribute("rating")), new XElement("FirstAired", (string)t.Attribute("year")),
                    new XElement("Actors", "|" + (string)t.Attribute("actors") + "|"), new XElement("Genre", "|" + (string)t.Attribute("genres") + "|")),
                    t.Elements("Episode").Select(e => new XElement("Episode",
                        new XElement("EpisodeName", (string)e.Attribute("title")), new XElement("Overview", e.Value),
                        new XElement("FirstAired", (string)e.Attribute("aired")), new XElement("EpisodeNumber", (string)e.Attribute("number")),
                        new XElement("SeasonNumber", (string)e.Attribute("season")))));
            }
            else
                return new Response { Status = 404 };
            return new Response { Type = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(answer.ToString()) };
        }
    }
}
