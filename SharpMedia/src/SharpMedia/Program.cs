/*
 * Starts the media application. Main checks for Managed DirectX and the required .NET versions,
 * exits if another instance is running, and loads settings. It may show the settings form first.
 * It then builds the MDXForm and its MDXRenderer, routes form events to the static SharpMedia
 * methods, and runs the message loop.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMedia.MDX;
using SharpMedia.Pages;
using System.Reflection;
using Velravan.SimpleHUD;
using SharpMedia.Tools;
using System.IO;
using SharpMedia.Input;
using System.Threading;
using Velravan.Utilities;
using System.Diagnostics;

namespace SharpMedia
{
	public class Program
	{
		public static string MDXDownloadSite = "http://www.microsoft.com/downloads/details.aspx?familyid=2da43d38-db71-4c1b-bc6a-9b6652cd92a3";

		[STAThread]
		static void Main(string[] args)
		{
			// MDXForm and MDXRenderer need this assembly, so the check comes first; on failure the
			// process exits with code 1.
			CheckForManagedDirectX();

			// Both version checks must pass; if either fails, Main returns.
			if (!WallpaperRandomizer.NETFramework.DialogCheckForVersion(WallpaperRandomizer.NETFramework.Version.Version3_0)
				|| !WallpaperRandomizer.NETFramework.DialogCheckForVersion(WallpaperRandomizer.NETFramework.Version.Version3_5))
				return;

			if (SystemTools.ProcessAlreadyRunning())
			{
				return;
			}
			Application.EnableVisualStyles();

			SharpMedia.RootDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			if (!Directory.Exists(SharpMedia.RootDirectory))
				Directory.CreateDirectory(SharpMedia.RootDirectory);

			System.Security.Permissions.FileIOPermission permission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted);
			permission.Demand();

			// LoadSettings returns false when no settings could be loaded, and the settings form
			// is then shown below.
			bool settings = SharpMedia.LoadSettings(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "examplevendor"), "SharpMedia"));

			// With arguments and loaded settings, the settings form starts on its own thread and
			// Main returns, so only that window runs. With no settings, Main blocks until the form
			// closes, then goes on with the settings as they stand.
			if (args.Length > 0 || !settings)
			{
				SettingsForm settingsForm = new SettingsForm();
				var formClosed = new ManualResetEvent(false);
				if (!settings)
				{
					settingsForm.FormClosed += (a, c) =>
					{
						formClosed.Set();
					};
				}
				// The form gets its own STA thread, since Windows Forms requires single-threaded
				// apartment state for its message loop.
				var thread = new Thread(() => { Application.Run(settingsForm); });
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();

				if (!settings)
					formClosed.WaitOne();
				else return;
			}

			ThreadPool.SetMinThreads(5, 5);
            System.Threading.Thread.CurrentThread.Name = "Form Thread";
            
            // The width and height casts to int drop any fractional part.
            var form = new MDXForm(new Size((int)SharpMedia.Settings.WindowSize.Width, (int)SharpMedia.Settings.WindowSize.Height));
			form.Windowed = SharpMedia.Settings.WindowedMode;
			form.HandleVista();
			
			
			form.Text = "SharpMedia";
			form.Icon = Properties.Resources.screen;

			// Every window message is passed to the disk monitor's filter; the call flag is left
			// as it is.
			form.WindowsMessages += (ref System.Windows.Forms.Message m, ref bool call) =>
			{
				OverlayPage2.diskMonitor.PreFilterMessage(ref m);
			};

			// Images and fonts are looked up under the application root; the garbage collection
			// interval is four minutes thirty seconds.
			SharpMedia.renderer = new MDXRenderer(form)
			{
				ImageRoot = Path.Combine(SharpMedia.RootDirectory, "images"),
				FontRootDir = Path.Combine(SharpMedia.RootDirectory, "fonts"),
				GarbageCollectionInterval = new TimeSpan(0, 4, 30)
			};

			SharpMedia.Engine = form;
			form.Renderer = (MDXRenderer)SharpMedia.renderer;

			form.DoUpdate += Form_DoUpdate;
			form.Render += Form_Render;

			form.FormClosing += Form_FormClosing;

			form.Shown += Form_Shown;
			


			form.MouseDown += Form_MouseDown;
			form.MouseUp += Form_MouseUp;

			// Input mappings come from input.xml in the data directory, and each fired command
			// goes to SharpMedia.HandleInput.
			FormInputController controller = new FormInputController(
				Path.Combine(SharpMedia.DataDirectory, "input.xml"),form);
			controller.FireCommand += SharpMedia.HandleInput;


			Application.Run(form);
		}

		static void Form_Shown(object sender, EventArgs e)
		{
			// Init runs asynchronously once the window is first shown, receiving the form's thread
			// as its argument.
			Util.RunAsync<Thread>(SharpMedia.Init, Thread.CurrentThread);
		}

		static void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
			SharpMedia.Closing();
		}

		static void Form_Render(object sender, EventArgs e)
		{
			SharpMedia.Render();
		}

		static void Form_DoUpdate(object sender, EventArgs e)
		{
			SharpMedia.Update();
		}

		static void Form_MouseUp(object sender, MouseEventArgs e)
		{


			// Any button other than Left, Middle, Right or None, such as XButton1, falls to the
			// default case and is reported as None.
			Velravan.SimpleHUD.HUDControl.MouseButtons MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.None;
			switch (e.Button)
			{
			case MouseButtons.Left:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Left;
				break;
			case MouseButtons.Middle:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Middle;
				break;
			case MouseButtons.None:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.None;
				break;
			case MouseButtons.Right:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Right;
				break;
			default:
				break;
			}
			SharpMedia.MouseUp(new PointS(e.X, e.Y), MouseButton);

		}

		static void Form_MouseDown(object sender, MouseEventArgs e)
		{
			Velravan.SimpleHUD.HUDControl.MouseButtons MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.None;
			switch (e.Button)
			{
			case MouseButtons.Left:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Left;
				break;
			case MouseButtons.Middle:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Middle;
				break;
			case MouseButtons.None:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.None;
				break;
			case MouseButtons.Right:
				MouseButton = Velravan.SimpleHUD.HUDControl.MouseButtons.Right;
				break;
			default:
				break;
			}
			SharpMedia.MouseDown(new PointS(e.X, e.Y), MouseButton);

		}

		public static void CheckForManagedDirectX()
		{
			try
			{
				// The assembly is loaded by its full strong name, and any exception is treated as
				// Managed DirectX being absent.
				Assembly.Load("Microsoft.DirectX, Version=1.0.2902.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
			}
			catch
			{
				if (MessageBox.Show("Managed DirectX not found, download it now?",
					"Install MDX", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
				{
					// The download page is opened through the shell before the process exits.
					Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = MDXDownloadSite });
				}
				Environment.Exit(1);
			}
		}
	}
}
