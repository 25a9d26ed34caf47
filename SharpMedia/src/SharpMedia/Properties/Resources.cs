/*
 * Builds a new Icon from the embedded stream SharpMedia.Properties.screen.ico each time screen is
 * read.
 */
using System.Drawing;

namespace SharpMedia.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The window icon.
        /// </summary>
        internal static Icon screen
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("SharpMedia.Properties.screen.ico")); }
        }
    }
}
