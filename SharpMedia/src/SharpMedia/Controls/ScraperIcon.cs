/*
 * Shows a small image for a title's scraper status. On every Update it polls ScraperHandler.Get
 * for the title, and only when the status differs from the cached one does SetIcon pick an image
 * and fade level. While scraping is in progress, the FadingStopped handler keeps starting new
 * fades so the icon pulses. Without a default image the icon starts hidden and fades out again for
 * None and Done.
 */
using System;
using Velravan.SimpleHUD;
using static Velravan.Media.TestData;

namespace SharpMedia.Controls
{
	public class ScraperIcon : HUDImage
	{
		public TitlesRow Title { get; set; }
		/// <summary>
		/// Cached between frames so Update can tell whether the status changed.
		/// </summary>
		ScraperHandler.ScraperStatus status;
		/// <summary>
		/// Read by w_FadingStopped. While true, each finished fade starts another one.
		/// </summary>
		bool pulse;

		/// <summary>
		/// Null when the single-argument constructor is used. In that case None and Done fade the
		/// icon out instead of showing an image.
		/// </summary>
		string defaultImage;

		public ScraperIcon(TitlesRow title, string defaultImage) : base(defaultImage) { this.defaultImage = defaultImage; Title = title; Alpha = 255; UpdateInfo(); SetIcon(); FadingStopped += new EventHandler(w_FadingStopped); }
		public ScraperIcon(TitlesRow title) : base("web.png") { Title = title; Alpha = 0; UpdateInfo(); SetIcon(); FadingStopped += new EventHandler(w_FadingStopped); }

		void UpdateInfo()
		{
			// A null state means the handler has no entry for this title, which is treated as
			// None.
			ScraperHandler.ScraperState state = SharpMedia.ScraperHandler.Get(Title);
			if (state == null)
			{
				status = ScraperHandler.ScraperStatus.None;
				return;
			}

			status = state.Status;
		}
	   
		void PulseWebIcon(bool toggle)
		{
			pulse = toggle;
			this.Fade(toggle ? (byte)255 : (byte)0, 2);
		}

		void w_FadingStopped(object sender, EventArgs e)
		{
			// Alternates the fade targets: a fade that ends at 255 starts a fade to 100, and any
			// other end value starts a fade to 255, each with duration 1.
			if (!pulse)
				return;

			if (base.Alpha == 255)
				this.Fade(100, 1);
			else this.Fade(255, 1);
		}

		public override void Update(TimeSpan ts)
		{
			base.Update(ts);

			var oldstate = status;

			UpdateInfo();

			// SetIcon restarts fades, so it runs only on a status change and not on every frame.
			if (oldstate != status)
				SetIcon();
		}

		private void SetIcon()
		{
			switch (status)
			{
				case ScraperHandler.ScraperStatus.None:
					if (defaultImage == null)
						this.Fade(0, 2);
					else
					{
						this.Fade(255, 2);
						base.File = defaultImage;
					}
					break;
				case ScraperHandler.ScraperStatus.InProgress:
					File = "web.png";
					PulseWebIcon(true);
					this.Fade(255, 2);
					break;
				case ScraperHandler.ScraperStatus.MultipleResults:
					File = "important.png";
					PulseWebIcon(false);
					this.Fade(255, 2);
					break;
				case ScraperHandler.ScraperStatus.Error:
					File = "error.png";
					PulseWebIcon(false);
					this.Fade(255, 2);
					break;
				case ScraperHandler.ScraperStatus.Done:
					// Done without a default image still sets yes.png, but fades it to 0.
					if (defaultImage == null)
					{
						File = "yes.png";
						PulseWebIcon(false);
						this.Fade(0, 2);
					}
					else
					{
						base.File = defaultImage;
						PulseWebIcon(false);
						this.Fade(255, 2);
					}
					break;
			}
		}
	}
}
