/*
 * Holds an XML-serializable media category: a name, a display title, and the class names of its
 * scraper and importer.
 */
using System.Xml.Serialization;

namespace SharpMedia {
	[XmlRoot]
	public class MediaCategory {
		public string Name { get; set; }
		public string Title { get; set; }
		public string ScraperClass { get; set; }
		public string ImporterClass { get; set; }

		public MediaCategory() {}
		public MediaCategory(string name, string title, string scraper, string importer) {
			Name = name;
			Title = title;
			ScraperClass = scraper;
			ImporterClass = importer;
		}
	}
}
