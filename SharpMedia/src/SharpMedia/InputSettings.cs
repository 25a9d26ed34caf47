/*
 * Holds the keyboard bindings that map keys, with optional modifier keys, to HUD commands, in a
 * shape marked with XmlRoot so it can be written to and read from an XML file. TryLoadSettings is
 * the way in: it reads the given file through XmlSettings.loadXml when the file exists, and
 * otherwise builds a new instance and fills it with the built-in defaults. The defaults are added
 * only on that fallback path, so a loaded file is never mixed with them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SharpMedia.Input;
using System.Xml.Serialization;
using Velravan.Utilities;
using System.IO;
using Velravan.SimpleHUD;

namespace SharpMedia
{
	/// <summary>
	/// Root element for the keyboard bindings file, read back through XmlSettings.loadXml.
	/// </summary>
	[XmlRoot]
	public class InputSettings
	{
		/// <summary>
		/// Public get and set so the XML loader can fill the list; each entry ties one HUDCommands
		/// value to a primary key and, in some entries, a secondary key, each with its own modifier
		/// keys.
		/// </summary>
		public List<KeyboardBinding<HUDCommands>> Bindings { get; set; }

		/// <summary>
		/// Starts with an empty list so a deserialized file holds only the bindings it lists;
		/// defaults come from TryLoadSettings alone.
		/// </summary>
		public InputSettings()
		{
			Bindings = new List<KeyboardBinding<HUDCommands>>();
		}

		/// <summary>
		/// Several keys serve more than one command and are told apart only by the modifier, so
		/// changing a modifier here can make two commands share one key press.
		/// </summary>
		private void AddDefaultBindings()
		{
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Up) { Primary = Keys.Up });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Down) { Primary = Keys.Down });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Left) { Primary = Keys.Left });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Right) { Primary = Keys.Right });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Back) { Primary = Keys.Back });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Select) { Primary = Keys.Return });
			// Return serves both Select and the full screen switch; the Alt modifier tells them apart.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.SwitchFullscreenMode) { Primary = Keys.Return, PrimaryMods = Keys.Alt });
			// In the Keys enum, Next is the Page Down key and Prior is the Page Up key.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.PageDown) { Primary = Keys.Next });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.PageUp) { Primary = Keys.Prior });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Scrape) { Primary = Keys.F5 });
			// F5 alone is Scrape, while Control with F5 is Update.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Update) { Primary = Keys.F5, PrimaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.MousePosition) { Primary = Keys.F9 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.MouseToggle) { Primary = Keys.F11 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.GarbageCollect) { Primary = Keys.F1 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Screenshot) { Primary = Keys.F2 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ToggleFPS) { Primary = Keys.F3 });
			// PlayPause falls back to the Pause key for keyboards without media keys.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.PlayPause)
			{
				Primary = Keys.MediaPlayPause,
				Secondary = Keys.Pause
			});

			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Stop) { Primary = Keys.MediaStop, Secondary = Keys.End });
			// Previous and Next take Page Up and Page Down with Control as their secondary keys,
			// so the plain keys stay with PageUp and PageDown.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Previous) { Primary = Keys.MediaPreviousTrack, Secondary = Keys.Prior, SecondaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Next) { Primary = Keys.MediaNextTrack, Secondary = Keys.Next, SecondaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Play) { Primary = Keys.Play });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Exit) { Primary = Keys.Escape });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Settings) { Primary = Keys.F4 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Options) { Primary = Keys.F10, Secondary = Keys.Apps });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.TitleMenu) { Primary = Keys.Home });
			// Control with Left or Right picks a chapter, while the plain arrows stay with the
			// cursor, Rewind and Forward commands.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ChapterPrev) { Primary = Keys.Left, PrimaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ChapterNext) { Primary = Keys.Right, PrimaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ChangeState) { Primary = Keys.F6 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ChangeProgramState) { Primary = Keys.F7 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.LargeValue) { Primary = Keys.F8 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Rename) { Primary = Keys.Insert });
			// Control with Return switches to windowed mode, next to Alt with Return for full
			// screen and plain Return for Select.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.SwitchWindowedMode) { Primary = Keys.Return, PrimaryMods = Keys.Control });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.BarToggle) { Primary = Keys.Tab });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Aspect) { Primary = Keys.F12 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.VideoZoomIn) { Primary = Keys.Add });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.VideoZoomOut) { Primary = Keys.Subtract });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.VolumeUp) { Primary = Keys.VolumeUp });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.VolumeDown) { Primary = Keys.VolumeDown });
			// Right and Left are also the cursor keys, so one press can match two commands.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Forward) { Primary = Keys.Right });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Rewind) { Primary = Keys.Left });

		}

		/// <summary>
		/// Returns true only when the file exists and parses. A missing or unreadable file yields
		/// the default bindings and false, and any load exception is swallowed.
		/// </summary>
		public static bool TryLoadSettings(string file, out InputSettings settings)
		{
			// Checking first lets a missing file go straight to the defaults without an exception.
			if (File.Exists(file))
			{
				try
				{
					// A file that parses is returned as it is, with no defaults added, even if it
					// lists only some commands.
					settings = XmlSettings.loadXml<InputSettings>(file);
					return true;
				}
				catch { }
			}
			// Reached when the file is missing or loading threw, so the out parameter is set on
			// every path.
			settings = new InputSettings();
			settings.AddDefaultBindings();
			return false;
		}
	}
}
