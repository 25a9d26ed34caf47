using System;
using System.IO;
using System.Net;
using WebSites;

namespace Tests.Scrapers {
    /// <summary>
    /// The web sites' stand-in, started once for the test process, which reaches it as its proxy.
    /// </summary>
    public static class WebStandIn {
        static readonly object gate = new object();
        static Sites sites;

        public static void Ensure() {
            lock (gate) {
                if (sites != null) return;
                sites = new Sites(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites.xml"));
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", sites.Start(0));
            }
        }
    }
}
