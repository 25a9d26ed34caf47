/*
 * Holds the application settings mapped to XML: window mode and size, the disc-mount program with
 * its argument template and drive, scraper choices per media category, and quick links. The mount
 * fields and window size have field defaults. The quick links and scraper list are filled only by
 * InitDefaultValues, which TryLoadSettings calls when no usable file is found.
 */
using Velravan.SimpleHUD;
using Velravan.Utilities;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Velravan.Media;

namespace SharpMedia
{
    [XmlRoot]
    public class Settings
    {
        // Global Settings

        public WindowMode WindowedMode;
        public SizeS WindowSize = new SizeS(1280, 720);

        public string MountDrive
        {
            get { return mountDrive; }
            set { this.mountDrive = value; }
        }
        public string MountProgramArguments
        {
            get { return mountProgramArguments; }
            set { this.mountProgramArguments = value; }
        }
        public string MountProgramPath
        {
            get { return mountProgramPath; }
            set { this.mountProgramPath = value; }
        }

        /// <summary>
        /// Pairs a media category name with the type name of the scraper used for it, both kept as
        /// strings.
        /// </summary>
        [XmlRootAttribute]
        public struct ScraperSettings
        {
            public string Type;
            public string ScraperType;

            public ScraperSettings(string type, string scraperType)
            {
                this.Type = type;
                this.ScraperType = scraperType;
            }
        }

        public List<ScraperSettings> Scrapers { get; set; }
        public List<QuickLink> QuickLinks { get { return quickLinks; } }
        // Default Settings
        string mountProgramPath = @"C:\Program Files\DAEMON Tools\daemon.exe";
        /// <summary>
        /// The {0} is a composite-format slot, wrapped in quotes so a path with spaces stays one
        /// argument.
        /// </summary>
        string mountProgramArguments = "-mount 0,\"{0}\"";
        string mountDrive = "F:";
        List<QuickLink> quickLinks = new List<QuickLink>();


        public Settings()
        {
        }

        /// <summary>
        /// Initializes settings to default.
        /// </summary>
        public void InitDefaultValues()
        {
            // Replaces any existing quick links instead of appending to them.
            this.quickLinks = new List<QuickLink>();
            this.quickLinks.Add(new QuickLink(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Desktop", "User desktop", "folder.png"));


            Scrapers = new List<ScraperSettings>();
            Scrapers.Add(new ScraperSettings("anime", "AnimeScrapers.AnimeDBScraper"));
            Scrapers.Add(new ScraperSettings("movies", "MovieScrapers.ImdbScraper"));
            Scrapers.Add(new ScraperSettings("tvshows", "TVScrapers.TVRageScraper"));
        }

        /// <summary>
        /// Loads settings from the given file
        /// </summary>
        /// <param name="file">XML-file containing settings</param>
        /// <param name="settings">Settings value if successfull, null otherwise</param>
        public static bool TryLoadSettings(string file, out Settings settings)
        {
            // Any exception while reading or parsing is swallowed and control falls through to the
            // defaults, so a corrupt file behaves like a missing one. The false result tells the
            // caller that defaults are in use.
            if (File.Exists(file))
            {
                try
                {
                    settings = XmlSettings.loadXml<Settings>(file);
                    return true;
                }
                catch
                {
                }
            }

            settings = new Settings();
            settings.InitDefaultValues();
            return false;
        }
    }
}
