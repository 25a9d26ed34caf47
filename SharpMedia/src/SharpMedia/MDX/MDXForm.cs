/*
 * A WinForms window that creates a Direct3D device when it loads and drives it from a UI-thread
 * timer ticking every 15 ms. Each tick takes frameLock and raises DoUpdate. While the device is
 * usable and a Renderer is set, it then drains the renderer's video commands, collects on the
 * renderer's interval, and wraps the Render event in a scene before presenting. Resizes and mode
 * changes reset the device under the same lock: BeforeReset can cancel a reset, and AfterReset
 * follows one. Other threads reach the window through Invoke, and can hold the loop with Wait and
 * Resume.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using SharpMedia.Input;
using Velravan.SimpleHUD;

namespace SharpMedia.MDX
{
    /// <summary>
    /// The program's window: it owns the Direct3D device and runs the frame loop, updating and
    /// rendering about sixty times a second.
    /// </summary>
    public class MDXForm : Form, Engine
    {
        /// <summary>
        /// Handlers may change the message, or set callBase to false so the form's own handling is
        /// skipped.
        /// </summary>
        public delegate void WndProcHandler(ref Message m, ref bool callBase);

        /// <summary>
        /// Raised for every window message before the form handles it.
        /// </summary>
        public event WndProcHandler WindowsMessages;
        public event EventHandler DoUpdate;
        public event EventHandler Render;
        public event EventHandler EndingProgram;
        /// <summary>
        /// A handler that sets Cancel leaves the device and its present parameters as they were.
        /// </summary>
        public event CancelEventHandler BeforeReset;
        /// <summary>
        /// Raised after each device reset, and once after the device is made.
        /// </summary>
        public event EventHandler AfterReset;

        public MDXRenderer Renderer { get; set; }
        public Device GraphicsDevice { get { return device; } }
        public AdapterInformation CurrentAdapter { get; private set; }

        private Device device;
        private PresentParameters presentParameters;
        private SizeS windowSize;
        private WindowMode windowed = WindowMode.Windowed;
        /// <summary>
        /// Shared by Frame, ResetDevice and Wait/Resume, so a frame never runs during a reset or
        /// while another caller holds the loop.
        /// </summary>
        private readonly object frameLock = new object();
        private readonly MouseHider mouseHider;
        /// <summary>
        /// A forms timer ticks on the UI thread, so each Frame runs there.
        /// </summary>
        private readonly System.Windows.Forms.Timer frameTimer = new System.Windows.Forms.Timer();
        private DateTime lastCollection = DateTime.Now;

        public MDXForm(Size windowSize)
        {
            this.windowSize = new SizeS(windowSize.Width, windowSize.Height);
            ClientSize = windowSize;
            BackColor = Color.Black;
            mouseHider = new MouseHider(this);
            frameTimer.Interval = 15;
            frameTimer.Tick += delegate { Frame(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CurrentAdapter = Manager.Adapters.Default;
            // Only ExclusiveFullscreen makes Direct3D take the whole screen; Fullscreen stays a
            // windowed device in a maximized borderless form. The back buffer matches the client
            // area and the desktop's current format.
            presentParameters = new PresentParameters
            {
                Windowed = windowed != WindowMode.ExclusiveFullscreen,
                SwapEffect = SwapEffect.Discard,
                BackBufferWidth = ClientSize.Width,
                BackBufferHeight = ClientSize.Height,
                BackBufferFormat = CurrentAdapter.CurrentDisplayMode.Format,
                PresentationInterval = PresentInterval.One
            };
            device = new Device(CurrentAdapter.Adapter, DeviceType.Hardware, this,
                CreateFlags.SoftwareVertexProcessing | CreateFlags.MultiThreaded, presentParameters);
            // AfterReset is raised here too, so listeners build their resources once for the new
            // device. The timer starts only afterwards, so no frame runs without a device.
            if (AfterReset != null) AfterReset(this, EventArgs.Empty);
            frameTimer.Start();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The device is null before OnLoad, and a minimized window has a zero client size, so
            // no reset is attempted in either case.
            if (device != null && WindowState != FormWindowState.Minimized) ResetDevice();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first, and EndingProgram runs while the device still exists, so no
            // frame or listener touches a disposed device.
            frameTimer.Stop();
            if (EndingProgram != null) EndingProgram(this, EventArgs.Empty);
            if (device != null) device.Dispose();
            device = null;
            mouseHider.Dispose();
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            bool callBase = true;
            if (WindowsMessages != null) WindowsMessages(ref m, ref callBase);
            if (callBase) base.WndProc(ref m);
        }

        /// <summary>
        /// One frame: update, run the queued video commands, then render and present.
        /// </summary>
        private void Frame()
        {
            lock (frameLock)
            {
                MDXUtil.UpdateTimer();
                mouseHider.Update(MDXUtil.TimeSpanElapsed);
                if (DoUpdate != null) DoUpdate(this, EventArgs.Empty);
                // DoUpdate still runs while the device is lost or no renderer is set; returning
                // inside the lock releases it.
                if (!DeviceAvailable() || Renderer == null) return;

                Renderer.HandleVideoCommandQueue();
                // With an interval of, say, 30 seconds, the renderer collects on the first frame
                // that comes more than 30 seconds after the last collection.
                if (DateTime.Now - lastCollection > Renderer.GarbageCollectionInterval)
                {
                    Renderer.GarbageCollect();
                    lastCollection = DateTime.Now;
                }

                device.BeginScene();
                if (Render != null) Render(this, EventArgs.Empty);
                device.EndScene();
                device.Present();
            }
        }

        private void ResetDevice()
        {
            lock (frameLock)
            {
                CancelEventArgs args = new CancelEventArgs();
                if (BeforeReset != null) BeforeReset(this, args);
                if (args.Cancel) return;
                // The mode and client size are read at reset time; each size is clamped to at
                // least 1, so a zero-sized client area still gives a valid back buffer.
                presentParameters.Windowed = windowed != WindowMode.ExclusiveFullscreen;
                presentParameters.BackBufferWidth = Math.Max(1, ClientSize.Width);
                presentParameters.BackBufferHeight = Math.Max(1, ClientSize.Height);
                device.Reset(presentParameters);
                if (AfterReset != null) AfterReset(this, EventArgs.Empty);
            }
        }

        public bool DeviceAvailable()
        {
            int result;
            // CheckCooperativeLevel reports false while the device is lost; the code it puts in
            // result goes unread.
            return device != null && device.CheckCooperativeLevel(out result);
        }

        /// <summary>
        /// Turns desktop composition off, which stutters full screen video on Vista and later.
        /// </summary>
        public void HandleVista()
        {
            bool enabled;
            // Composition is switched off only when the OS major version is 6 or more and the
            // query both succeeds (returns 0) and reports composition on.
            if (Environment.OSVersion.Version.Major >= 6 && VistaControl.DwmIsCompositionEnabled(out enabled) == 0 && enabled)
            {
                VistaControl.DwmEnableComposition(VistaControl.DWM_EC_DISABLECOMPOSITION);
            }
        }

        public SizeS WindowSize
        {
            get { return windowSize; }
            set
            {
                // The size is always stored, but it is applied only in the two windowed modes; the
                // full screen modes use it when they switch back. Setting ClientSize passes
                // through OnResize, which resets the device.
                windowSize = value;
                if (windowed == WindowMode.Windowed || windowed == WindowMode.BorderlessWindow)
                {
                    Invoke((MethodInvoker)delegate { ClientSize = new Size((int)value.Width, (int)value.Height); });
                }
            }
        }

        public SizeS CurrentSize
        {
            get { return new SizeS(ClientSize.Width, ClientSize.Height); }
        }

        /// <summary>
        /// Windowed and borderless windows take WindowSize; the full screen modes cover the screen.
        /// </summary>
        public WindowMode Windowed
        {
            get { return windowed; }
            set
            {
                if (InvokeRequired)
                {
                    // A call from another thread reruns this setter on the UI thread and waits for
                    // it to finish.
                    Invoke((MethodInvoker)delegate { Windowed = value; });
                    return;
                }
                windowed = value;
                bool full = value == WindowMode.Fullscreen || value == WindowMode.ExclusiveFullscreen;
                // Only Windowed keeps a sizable border, and only ExclusiveFullscreen stays on top.
                // Restoring ClientSize from windowSize brings a window back to its stored size
                // after full screen.
                FormBorderStyle = value == WindowMode.Windowed ? FormBorderStyle.Sizable : FormBorderStyle.None;
                WindowState = full ? FormWindowState.Maximized : FormWindowState.Normal;
                TopMost = value == WindowMode.ExclusiveFullscreen;
                if (!full) ClientSize = new Size((int)windowSize.Width, (int)windowSize.Height);
                // The explicit reset carries the new Windowed flag into the present parameters
                // even when the size did not change.
                if (device != null) ResetDevice();
            }
        }

        PointS Engine.MousePosition
        {
            get
            {
                Point p = PointToClient(Cursor.Position);
                return new PointS(p.X, p.Y);
            }
        }

        void Engine.Reset()
        {
            // Invoke runs the reset on the UI thread and blocks until it finishes.
            Invoke((MethodInvoker)ResetDevice);
        }

        /// <summary>
        /// Holds the frame loop, and the timer with it, until the matching Resume. Calls nest.
        /// </summary>
        public void Wait()
        {
            // Monitor.Enter blocks until a running frame or reset ends. Monitor.Exit in Resume
            // must run on the same thread, so the thread that calls Wait has to be the one that
            // calls Resume.
            Monitor.Enter(frameLock);
            MDXUtil.Wait();
        }

        public void Resume()
        {
            MDXUtil.Resume();
            Monitor.Exit(frameLock);
        }

        public TimeSpan TimeElapsed
        {
            get { return MDXUtil.TimeSpanElapsed; }
        }

        public bool IsCursorHidden
        {
            get { return mouseHider.CursorHidden; }
        }

        public bool StayOnTop
        {
            get { return TopMost; }
            set
            {
                // BeginInvoke does not wait, so reading StayOnTop right after setting it from
                // another thread can still give the old value.
                if (InvokeRequired) BeginInvoke((MethodInvoker)delegate { TopMost = value; });
                else TopMost = value;
            }
        }
    }
}
