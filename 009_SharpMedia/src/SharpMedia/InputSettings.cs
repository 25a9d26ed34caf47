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
		public List<KeyboardBinding<HUDCommands>> Bindings { get; set; }

		/// <summary>
		/// Starts with an empty list so a deserialized file holds only the bindings it lists;
		/// defaults come from TryLoadSettings alone.
		/// </summary>
		public InputSettings()
		{
			Bindings = new List<KeyboardBinding<HUDCommands>>();
		}

		private void AddDefaultBindings()
		{
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.CursorUp) { Primary = Keys.Up });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.CursorDown) { Primary = Keys.Down });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.CursorLeft) { Primary = Keys.Left });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.CursorRight) { Primary = Keys.Right });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Back) { Primary = Keys.Back });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Enter) { Primary = Keys.Return });
			// Return serves both Enter and FullScreen; the Alt modifier is what tells them apart.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.FullScreen) { Primary = Keys.Return, PrimaryMods = Keys.Alt });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.PageDown) { Primary = Keys.Next });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.PageUp) { Primary = Keys.Prior });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Refresh) { Primary = Keys.Space });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.MousePosition) { Primary = Keys.F9 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.MouseToggle) { Primary = Keys.F11 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.GarbageCollect) { Primary = Keys.F1 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Screenshot) { Primary = Keys.F2 });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.ToggleFPS) { Primary = Keys.F3 });
			// Null and Thread2Pause are listed with no key, so they show up as bindable entries
			// without firing.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Null));
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Thread2Pause));
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Pause)
			{
				Primary = Keys.MediaPlayPause
			});

			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Stop) { Primary = Keys.MediaStop });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Previous) { Primary = Keys.MediaPreviousTrack });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Next) { Primary = Keys.MediaNextTrack });
			// Right and Left are also the cursor keys, so one press can match two commands.
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.FastForward) { Primary = Keys.Right });
			Bindings.Add(new KeyboardBinding<HUDCommands>(HUDCommands.Rewind) { Primary = Keys.Left });

		}

		/// <summary>
		/// Returns true only when the file exists and parses. A missing or unreadable file yields
		/// the default bindings and false, and any load exception is swallowed.
		/// </summary>
		public static bool TryLoadSettings(string file, out InputSettings settings)
		{
			if (File.Exists(file))
			{
				try
				{
					settings = XmlSettings.loadXml<InputSettings>(file);
					return true;
				}
				catch { }
			}
			settings = new InputSettings();
			settings.AddDefaultBindings();
			return false;
		}
	}
}
