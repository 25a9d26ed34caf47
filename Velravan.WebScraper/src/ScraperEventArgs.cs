/*
 * Describes a scraper's progress for ProgressUpdated handlers: a message, a status and an optional
 * percentage.
 */
using System;

namespace Velravan.WebScraper
{
    public class ScraperEventArgs : EventArgs
    {
        private ScaperStatus status;
        public int PercentComplete
        {
            get { return percentComplete; }
            set { percentComplete = value; }
        }

        public ScaperStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private string message = "";
        /// <summary>
        /// -1 marks that no percentage was given, as with the two-argument and parameterless
        /// constructors.
        /// </summary>
        private int percentComplete = -1;

        public ScraperEventArgs(string message, ScaperStatus status)
        {
            this.status = status;
            this.message = message;
        }

        public ScraperEventArgs(string message, ScaperStatus status, int percentComplete)
        {
            this.message = message;
            this.status = status;
            this.percentComplete = percentComplete;
        }

        public ScraperEventArgs()
        {

        }

        /// <summary>
        /// Scraper itself sets only Error, and it does so when a worker thread throws.
        /// </summary>
        public enum ScaperStatus
        {
            Idle,
            Connecting,
            Downloading,
            Done,
            Error
        }
    }
}
