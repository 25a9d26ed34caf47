using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using DirectShowLib.DES;
using DirectShowLib.DMO;
using DirectShowLib.SBE;
using DirectShowLib.Utils;
using System.IO;
using System.Threading;

namespace Velravan.DShowPlayer
{
	/// <summary>
	/// Contains all the interfaces used by the DirectShow graph. 
	/// </summary>
	public abstract class Player : IDisposable
	{
		protected const int WMGraphNotify = 0x040D;
		protected Dictionary<int, string> audioTracks = new Dictionary<int, string>();
		protected Dictionary<int, string> subtitles = new Dictionary<int, string>();
		protected bool noVideo = false;
		protected EventHandler resizeEvent;
        protected TimeSpan duration = TimeSpan.Zero;
		protected PlayerState state = PlayerState.NotLoaded;
		protected Control targetControl;
		protected Form mainForm;
		private ProcAmp procAmpCaps = ProcAmp.None;
		protected int subtitle = 0, audioTrack = 0;
		protected VMR9ProcAmpControl defaultProcAmp = new VMR9ProcAmpControl();
		private event EventHandler<PlayerEventArgs> stateChanged;
		private event EventHandler<LanguageEventArgs> languageChanged;
		private event EventHandler trackAmountChanged;
		private event EventHandler setProcAmp;

		protected IFilterGraph2 graphBuilder;
		protected IMediaControl mediaControl;
		protected IMediaSeeking mediaSeeking;
		protected IMediaPosition mediaPosition;
		protected IMediaEventEx mediaEventEx;
		protected IVideoWindow videoWindow;
		protected IBasicVideo basicVideo;
		protected IBasicAudio basicAudio;
		protected IVideoFrameStep frameStep;
		protected AMSeekingSeekingCapabilities seekCap;

		protected IBaseFilter vmr9;
		protected IVMRMixerControl9 vmrMixerControl;

		[Flags]
		public enum ProcAmp
		{
			Brightness = 0x00000001,
			Contrast = 0x00000002,
			Saturation = 0x00000004,
			Hue = 0x00000008,
			None = 0x00000000
		}

		public static uint INFINITE = 0xFFFFFFFF;

		public ProcAmp ProcAmpCaps { get { return procAmpCaps; } }

		public Dictionary<int, string> Subtitles
		{
			get { return subtitles; }
		}

		public Dictionary<int, string> AudioTracks
		{
			get { return audioTracks; }
		}

		public int Subtitle
		{
			get { return subtitle; }
			set
			{
				if (value == subtitle) return;
				if (subtitles.ContainsKey(value))
				{
#if DEBUG
					System.Diagnostics.Debug.WriteLine("Enabling " + "subtitle" + " " + value + " " + subtitles[value]);
#endif
					EnableSubtitle(value);
					if (languageChanged != null)
						languageChanged(this, new LanguageEventArgs(subtitle, Subtitles.Count > 0 && subtitle >= 0 ? subtitles[subtitle] : null,
							audioTrack, AudioTracks.Count > 0 && audioTrack >= 0 ? audioTracks[audioTrack] : null));
				}
			}
		}

		public int AudioTrack
		{
			get { return audioTrack; }
			set
			{
				if (value == audioTrack) return;
				if (audioTracks.ContainsKey(value))
				{
#if DEBUG
					System.Diagnostics.Debug.WriteLine("Enabling " + "audio track" + " " + value + " " + audioTracks[value]);
#endif
					EnableAudioTrack(value);
					if (languageChanged != null)
						languageChanged(this, new LanguageEventArgs(subtitle, Subtitles.Count > 0 && subtitle >= 0 ? subtitles[subtitle] : null,
							audioTrack, AudioTracks.Count > 0 && audioTrack >= 0 ? audioTracks[audioTrack] : null));
				}
			}
		}

		protected void UpdateTrackAmount()
		{
			if (trackAmountChanged != null)
				trackAmountChanged(this, EventArgs.Empty);
		}

		protected void ChangeState(FilterState fs)
		{
			PlayerState oldState = state;
			switch (fs)
			{
				case FilterState.Paused:
					state = PlayerState.Paused;
					break;
				case FilterState.Running:
					state = PlayerState.Playing;
					break;
				case FilterState.Stopped:
					state = PlayerState.Loaded;
					break;
			}

			if (stateChanged != null)
				stateChanged(this, new PlayerEventArgs(state, oldState));
		}

		protected void ChangeState(PlayerState newState)
		{
			PlayerState oldState = state;
			state = newState;
			if (stateChanged != null)
				stateChanged(this, new PlayerEventArgs(newState, oldState));
		}

		public event EventHandler<PlayerEventArgs> StateChanged
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { stateChanged += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { stateChanged -= value; }
		}

		public event EventHandler<LanguageEventArgs> LanguageChanged
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { languageChanged += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { languageChanged -= value; }
		}

		public event EventHandler TrackAmountChanged
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { trackAmountChanged += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { trackAmountChanged -= value; }
		}

		public event EventHandler SetProcAmp
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { setProcAmp += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { setProcAmp -= value; }
		}

		public TimeSpan Position { get { return GetPosition(); } }
		public TimeSpan Duration { get { return duration; } }
		public PlayerState State { get { return state; } }
		public bool HasVideo { get { return !noVideo; } }


		public bool PreFilterMessage(ref Message m)
		{
			if (videoWindow != null) // As we share our window with our videoWindow, we need to forward messages to it
				videoWindow.NotifyOwnerMessage(m.HWnd, m.Msg, m.WParam, m.LParam);

			if (m.LParam.ToInt64() != GetHashCode()) return false; // Only process our thread events

			return Message(ref m);
		}

		public abstract void Load(Control targetControl);
		public abstract void Load(Form owner, IVMRSurfaceAllocator9 allocator);
		public abstract void EnableSubtitle(int id);
		public abstract void EnableAudioTrack(int id);
		protected abstract TimeSpan GetPosition();
		public abstract void Play();
		protected abstract bool Message(ref Message m);
		public abstract void Dispose();

		public IBaseFilter GrabVMR9Filter() { return vmr9; }

		public void AddVmr9(IVMRSurfaceAllocator9 allocator)
		{
			vmr9 = (IBaseFilter) new VideoMixingRenderer9();

			int hr = ((IVMRFilterConfig9) vmr9).SetRenderingMode(VMR9Mode.Renderless);
			DsError.ThrowExceptionForHR(hr);
			hr = ((IVMRFilterConfig9) vmr9).SetNumberOfStreams(2);
			DsError.ThrowExceptionForHR(hr);
			IVMRSurfaceAllocatorNotify9 vmrSurfAllocNotify = (IVMRSurfaceAllocatorNotify9) vmr9;
			hr = vmrSurfAllocNotify.AdviseSurfaceAllocator(IntPtr.Zero, allocator);
			DsError.ThrowExceptionForHR(hr);
			hr = allocator.AdviseNotify(vmrSurfAllocNotify);
			DsError.ThrowExceptionForHR(hr);
			vmrMixerControl = (IVMRMixerControl9) vmr9;
			hr = vmrMixerControl.SetMixingPrefs(
				VMR9MixerPrefs.NoDecimation |
				VMR9MixerPrefs.ARAdjustXorY |
				VMR9MixerPrefs.AnisotropicFiltering |
				VMR9MixerPrefs.RenderTargetYUV
			);
			DsError.ThrowExceptionForHR(hr);
			hr = graphBuilder.AddFilter(vmr9, "Video Mixing Renderer 9");
			DsError.ThrowExceptionForHR(hr);
		}

		private ProcAmp updateColors = ProcAmp.None;
		protected float brightness, hue, contrast, saturation;
		protected float maxBrightness, minBrightness, stepBrightness;
		protected float maxHue, minHue, stepHue;
		protected float maxContrast, minContrast, stepContrast;
		protected float maxSaturation, minSaturation, stepSaturation;

		public bool NeedColorUpdate { get { return updateColors != ProcAmp.None; } }

		public float MaxBrightness { get { return maxBrightness; } }
		public float MinBrightness { get { return minBrightness; } }
		public float StepBrightness { get { return stepBrightness; } }
		public float MaxContrast { get { return maxContrast; } }
		public float MinContrast { get { return minContrast; } }
		public float StepContrast { get { return stepContrast; } }
		public float MaxSaturation { get { return maxSaturation; } }
		public float MinSaturation { get { return minSaturation; } }
		public float StepSaturation { get { return stepSaturation; } }
		public float MaxHue { get { return maxHue; } }
		public float MinHue { get { return minHue; } }
		public float StepHue { get { return stepHue; } }

		public float Brightness
		{
			get { return brightness; }
			set { if (brightness != value) updateColors |= ProcAmp.Brightness; brightness = value; }
		}
		public float Hue
		{
			get { return hue; }
			set { if (hue != value) updateColors |= ProcAmp.Hue; hue = value; }
		}
		public float Contrast
		{
			get { return contrast; }
			set { if (contrast != value) updateColors |= ProcAmp.Contrast; contrast = value; }
		}
		public float Saturation
		{
			get { return saturation; }
			set { if (saturation != value) updateColors |= ProcAmp.Saturation; saturation = value; }
		}

		public void AllocatorDoColorUpdate()
		{
			IVMRMixerControl9 vmrMixer = (IVMRMixerControl9) vmr9;
			VMR9ProcAmpControl pa = new VMR9ProcAmpControl();
			pa.dwSize = Marshal.SizeOf(typeof(VMR9ProcAmpControl));
			pa.Brightness = brightness;
			pa.Contrast = contrast;
			pa.Hue = hue;
			pa.Saturation = saturation;
			pa.dwFlags = ConvertProcampFlags(updateColors);
			updateColors = ProcAmp.None;
			int hr = vmrMixer.SetProcAmpControl(0, ref pa); // 0 = all streams
			DsError.ThrowExceptionForHR(hr);

			SetPictureAdjustments();
			if (setProcAmp != null)
				setProcAmp(this, EventArgs.Empty);
		}

		protected void SetPictureAdjustments()
		{
			VMR9ProcAmpControl defaultPa = new VMR9ProcAmpControl();
			defaultPa.dwSize = Marshal.SizeOf(typeof(VMR9ProcAmpControl));
			defaultPa.dwFlags = VMR9ProcAmpControlFlags.Mask;
			int hr = vmrMixerControl.GetProcAmpControl(0, ref defaultPa);
			DsError.ThrowExceptionForHR(hr);
			procAmpCaps = ProcAmp.None;
			if ((defaultPa.dwFlags & VMR9ProcAmpControlFlags.Brightness) == VMR9ProcAmpControlFlags.Brightness)
			{
				brightness = defaultPa.Brightness;
				procAmpCaps |= ProcAmp.Brightness;
			}
			if ((defaultPa.dwFlags & VMR9ProcAmpControlFlags.Contrast) == VMR9ProcAmpControlFlags.Contrast)
			{
				contrast = defaultPa.Contrast;
				procAmpCaps |= ProcAmp.Contrast;
			}
			if ((defaultPa.dwFlags & VMR9ProcAmpControlFlags.Saturation) == VMR9ProcAmpControlFlags.Saturation)
			{
				saturation = defaultPa.Saturation;
				procAmpCaps |= ProcAmp.Saturation;
			}
			if ((defaultPa.dwFlags & VMR9ProcAmpControlFlags.Hue) == VMR9ProcAmpControlFlags.Hue)
			{
				hue = defaultPa.Hue;
				procAmpCaps |= ProcAmp.Hue;
			}
		}

		/// <summary>
		/// Reads the mixer's ranges and current values of the picture controls.
		/// </summary>
		protected void GetProcAmp()
		{
			GetProcAmpRange(VMR9ProcAmpControlFlags.Brightness, out minBrightness, out maxBrightness, out stepBrightness);
			GetProcAmpRange(VMR9ProcAmpControlFlags.Contrast, out minContrast, out maxContrast, out stepContrast);
			GetProcAmpRange(VMR9ProcAmpControlFlags.Hue, out minHue, out maxHue, out stepHue);
			GetProcAmpRange(VMR9ProcAmpControlFlags.Saturation, out minSaturation, out maxSaturation, out stepSaturation);
			SetPictureAdjustments();
		}

		private void GetProcAmpRange(VMR9ProcAmpControlFlags property, out float min, out float max, out float step)
		{
			VMR9ProcAmpControlRange range = new VMR9ProcAmpControlRange();
			range.dwSize = Marshal.SizeOf(typeof(VMR9ProcAmpControlRange));
			range.dwProperty = property;
			int hr = vmrMixerControl.GetProcAmpControlRange(0, ref range);
			DsError.ThrowExceptionForHR(hr);
			min = range.MinValue;
			max = range.MaxValue;
			step = range.StepSize;
		}

		private static VMR9ProcAmpControlFlags ConvertProcampFlags(ProcAmp flags)
		{
			VMR9ProcAmpControlFlags outFlags = 0;
			if ((flags & ProcAmp.Brightness) == ProcAmp.Brightness)
				outFlags |= VMR9ProcAmpControlFlags.Brightness;
			if ((flags & ProcAmp.Contrast) == ProcAmp.Contrast)
				outFlags |= VMR9ProcAmpControlFlags.Contrast;
			if ((flags & ProcAmp.Hue) == ProcAmp.Hue)
				outFlags |= VMR9ProcAmpControlFlags.Hue;
			if ((flags & ProcAmp.Saturation) == ProcAmp.Saturation)
				outFlags |= VMR9ProcAmpControlFlags.Saturation;
			return outFlags;
		}
	}

	public class FilePlayer : Player, IDisposable
	{
		protected string filePath;
		private Guid subtitleSelector = Guid.Empty;
		private Guid audioSelector = Guid.Empty;

		public FilePlayer(string filePath)
		{
			this.filePath = filePath;
		}

		~FilePlayer()
		{
			Dispose();
		}

		private void CanLoadFile()
		{
			if (state != PlayerState.NotLoaded)
				throw new Exception("The media file is already loaded.");

			if (string.IsNullOrEmpty(filePath))
				throw new ArgumentNullException("filePath");

			if (!File.Exists(filePath))
				throw new FileNotFoundException("The media file was not found", filePath);
		}

		public override void Load(Form owner, IVMRSurfaceAllocator9 allocator)
		{
			CanLoadFile();

			mainForm = owner;
			if (mainForm == null)
				throw new ArgumentException("A form is needed to receive messages");

			graphBuilder = (IFilterGraph2) new FilterGraph();
			AddVmr9(allocator);
			BuildGraph();
			GetSeekCaps();
			GetTrackInfo();
			GetFrameStepInterface();
			GetProcAmp();
			ChangeState(PlayerState.Loaded);
		}

		public override void Load(Control targetControl)
		{
			CanLoadFile();

			this.targetControl = targetControl;
			mainForm = targetControl.TopLevelControl as Form;
			if (mainForm == null)
				throw new ArgumentException("The target control does not have a toplevel form");

			try
			{
				int hr = 0;
				graphBuilder = (IFilterGraph2) new FilterGraph();
				BuildGraph();
				GetSeekCaps();
				noVideo = AudioOnly();
				if (!noVideo)
				{
					GetFrameStepInterface();
					GetTrackInfo();
					resizeEvent = new EventHandler(targetControl_Resize);
					targetControl.Resize += resizeEvent;
					hr = videoWindow.put_Owner(targetControl.Handle);
					DsError.ThrowExceptionForHR(hr);
					hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
					DsError.ThrowExceptionForHR(hr);
					hr = videoWindow.SetWindowPosition(0, 0, targetControl.Width, targetControl.Height);
					DsError.ThrowExceptionForHR(hr);
				}
				ChangeState(PlayerState.Loaded);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private void targetControl_Resize(object sender, EventArgs e)
		{
			if (videoWindow != null)
			{
				int hr = videoWindow.SetWindowPosition(0, 0, targetControl.Width, targetControl.Height);
				DsError.ThrowExceptionForHR(hr);
			}
		}

		public override void Play()
		{
			if (mediaControl == null) throw new Exception("No file is loaded");

			int hr;
			// If the graph isn't running, give it a chance to cue the stream
			if (state == PlayerState.Loaded)
			{
				hr = mediaControl.Pause();
				DsError.ThrowExceptionForHR(hr);

				FilterState fs;
				mediaControl.GetState(1000, out fs);
			}

			hr = mediaControl.Run();
			DsError.ThrowExceptionForHR(hr);
			ChangeState(PlayerState.Playing);
		}

		protected override TimeSpan GetPosition()
		{
			long current;
			int hr = mediaSeeking.GetCurrentPosition(out current);
			DsError.ThrowExceptionForHR(hr);
			return new TimeSpan(current);
		}

		public void Seek(long ticks, bool absolute)
		{
			if (mediaControl == null) return;
			if ((seekCap & AMSeekingSeekingCapabilities.CanSeekAbsolute) == AMSeekingSeekingCapabilities.CanSeekAbsolute
				&& duration.TotalMilliseconds > 0)
			{
				long current;
				int hr = mediaSeeking.GetCurrentPosition(out current);
				DsError.ThrowExceptionForHR(hr);
				if (!absolute)
					ticks += current;
				if (ticks < 0) ticks = 0;
				if (ticks >= duration.Ticks)
				{
					ticks = duration.Ticks;
					hr = mediaControl.Stop();
					DsError.ThrowExceptionForHR(hr);
					ChangeState(PlayerState.Loaded);
				}
				hr = mediaControl.Pause();
				FilterState fs;
				if (hr == 1)
				{
					hr = mediaControl.GetState(200, out fs);
					DsError.ThrowExceptionForHR(hr);
				}
				hr = mediaSeeking.SetPositions(ticks, AMSeekingSeekingFlags.AbsolutePositioning,
					0, AMSeekingSeekingFlags.NoPositioning);
				DsError.ThrowExceptionForHR(hr);
				hr = mediaControl.Pause();
				if (hr == 1)
				{
					hr = mediaControl.GetState(200, out fs);
					DsError.ThrowExceptionForHR(hr);
				}
			}
		}

		private void BuildGraph()
		{
			int hr = graphBuilder.RenderFile(filePath, null);
			DsError.ThrowExceptionForHR(hr);
			mediaControl = (IMediaControl) graphBuilder;
			mediaEventEx = (IMediaEventEx) graphBuilder;
			mediaSeeking = (IMediaSeeking) graphBuilder;
			mediaPosition = (IMediaPosition) graphBuilder;
			videoWindow = graphBuilder as IVideoWindow;
			basicVideo = graphBuilder as IBasicVideo;
			basicAudio = graphBuilder as IBasicAudio;

			if (mainForm.InvokeRequired)
			{
				mainForm.Invoke((WaitCallback) delegate(object o)
				{
					FilePlayer p = (FilePlayer) o;
					int qhr = p.mediaEventEx.SetNotifyWindow(p.mainForm.Handle, WMGraphNotify, (IntPtr) p.GetHashCode());
					DsError.ThrowExceptionForHR(qhr);
				}, this);
			}
			else
			{
				hr = mediaEventEx.SetNotifyWindow(mainForm.Handle, WMGraphNotify, (IntPtr) GetHashCode());
				DsError.ThrowExceptionForHR(hr);
			}
		}

		private bool GetFrameStepInterface()
		{
			int hr = 0;

			IVideoFrameStep frameStepTest = (IVideoFrameStep) graphBuilder;

			// Check if this decoder can step            
			hr = frameStepTest.CanStep(0, null);
			if (hr == 0)
			{
				frameStep = frameStepTest;
				return true;
			}
			else
			{
				// frameStepTest is the graph builder itself, which stays in use.
				return false;
			}
		}

		protected void GetTrackInfo()
		{
			int hr;
			SortedDictionary<int, string> subtMap = new SortedDictionary<int, string>();
			SortedDictionary<int, string> subt608Map = new SortedDictionary<int, string>();
			Guid subtId = Guid.Empty, subt608Id = Guid.Empty;
			int subtEn = 0, sub608En = 0;
			if (graphBuilder == null) throw new ArgumentNullException("graphBuilder");
			Subtitles.Clear(); AudioTracks.Clear();
			IEnumFilters enumFilters;
			hr = graphBuilder.EnumFilters(out enumFilters);
			if (hr == 0)
			{
				IBaseFilter[] filters = new IBaseFilter[1];
				while (enumFilters.Next(filters.Length, filters, IntPtr.Zero) == 0)
				{
					FilterInfo filterInfo;
					hr = filters[0].QueryFilterInfo(out filterInfo);
					DsError.ThrowExceptionForHR(hr);
					Guid filterGuid;
					filters[0].GetClassID(out filterGuid);
					if (hr == 0)
					{
						if (filterInfo.pGraph != null)
							Marshal.ReleaseComObject(filterInfo.pGraph);
						IAMStreamSelect streamSelector = filters[0] as IAMStreamSelect;
						if (streamSelector != null)
						{
							int count;
							hr = streamSelector.Count(out count);
							DsError.ThrowExceptionForHR(hr);
							for (int i = 0; i < count; i++)
							{
								AMMediaType mediaType; AMStreamSelectInfoFlags flags; int lcid; int group;
								string name; object ppObject; object ppUnk;
								hr = streamSelector.Info(i, out mediaType, out flags, out lcid, out group, out name, out ppObject, out ppUnk);
								DsError.ThrowExceptionForHR(hr);
								if (ppObject != null) Marshal.ReleaseComObject(ppObject);
								if (mediaType != null) DsUtils.FreeAMMediaType(mediaType);
								if (ppUnk != null) Marshal.ReleaseComObject(ppUnk);
								// Group 2 is subtitles
								if (group == 2)
								{
									if (subtId == Guid.Empty) filters[0].GetClassID(out subtId);
									if ((flags & AMStreamSelectInfoFlags.Enabled) == AMStreamSelectInfoFlags.Enabled) subtEn = i;
									subtMap.Add(i, name);
								}
								// Group 1 is audio
								if (group == 1)
								{
									if (audioSelector == Guid.Empty) filters[0].GetClassID(out audioSelector);
									if ((flags & AMStreamSelectInfoFlags.Enabled) == AMStreamSelectInfoFlags.Enabled) audioTrack = i;
									AudioTracks.Add(i, name);
								}
								// Group 6590033 is closed caption
								if (group == 6590033)
								{
									if (subt608Id == Guid.Empty) filters[0].GetClassID(out subt608Id);
									if ((flags & AMStreamSelectInfoFlags.Enabled) == AMStreamSelectInfoFlags.Enabled) sub608En = i;
									subt608Map.Add(i, name);
								}
							}
						}
					}
					Marshal.ReleaseComObject(filters[0]);
				}
				Marshal.ReleaseComObject(enumFilters);
			}
			if (subtMap.Count > 0)
			{
				foreach (KeyValuePair<int, string> sub in subtMap)
					Subtitles.Add(sub.Key, sub.Value);
				subtitle = subtEn;
				subtitleSelector = subtId;
			}
			else if (subt608Map.Count > 0)
			{
				foreach (KeyValuePair<int, string> sub in subt608Map)
					Subtitles.Add(sub.Key, sub.Value);
				subtitle = sub608En;
				subtitleSelector = subt608Id;
			}
			UpdateTrackAmount();
		}

		private bool AudioOnly()
		{
			int hr = 0;
			if (videoWindow == null || basicVideo == null)
			{
				return true;
			}
			else
			{
				OABool isVisible;
				hr = videoWindow.get_Visible(out isVisible);
				if (hr < 0)
				{
					if (hr == unchecked((int) 0x80004002))
					{
						return true;
					}
					else
					{
						DsError.ThrowExceptionForHR(hr);
					}
				}
				return false;
			}
		}
		public override void Dispose()
		{
			int hr;

			if (mediaControl != null)
				hr = mediaControl.StopWhenReady();

			mainForm = null;

			if (mediaEventEx != null)
				hr = mediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);

			if (!noVideo && videoWindow != null)
			{
				// Relinquish ownership (IMPORTANT!)
				if (targetControl != null)
				{
					hr = videoWindow.put_Visible(OABool.False);
					DsError.ThrowExceptionForHR(hr);
					hr = videoWindow.put_Owner(IntPtr.Zero);
					DsError.ThrowExceptionForHR(hr);
				}
			}

			if (targetControl != null && resizeEvent != null)
			{
				targetControl.Resize -= resizeEvent;
			}

			if (vmr9 != null)
			{
				Marshal.ReleaseComObject(vmr9); vmr9 = null;
			}

			mediaControl = null;
			mediaSeeking = null;
			mediaPosition = null;
			mediaEventEx = null;
			videoWindow = null;
			basicVideo = null;
			basicAudio = null;
			frameStep = null;
			if (graphBuilder != null)
			{
				Marshal.ReleaseComObject(graphBuilder); graphBuilder = null;
				ChangeState(PlayerState.Disposed);
			}
		}

		private void GetSeekCaps()
		{
			if (mediaSeeking == null) return;
			int hr = mediaSeeking.GetCapabilities(out seekCap);
			DsError.ThrowExceptionForHR(hr);
			long l = 0;
			if ((seekCap & AMSeekingSeekingCapabilities.CanGetDuration) == AMSeekingSeekingCapabilities.CanGetDuration)
			{
				hr = mediaSeeking.GetDuration(out l);
				DsError.ThrowExceptionForHR(hr);
			}
			duration = new TimeSpan(l);
		}

		public void Pause()
		{
			if (mediaControl == null) return;
			FilterState fs;
			int hr = mediaControl.GetState(1000, out fs);
			DsError.ThrowExceptionForHR(hr);
			switch (fs)
			{
				case FilterState.Running:
					hr = mediaControl.Pause();
					if (hr == 1)
					{
						hr = mediaControl.GetState(5000, out fs);
						DsError.ThrowExceptionForHR(hr);
					}
					break;
			}
			DsError.ThrowExceptionForHR(hr);
			ChangeState(PlayerState.Paused);
		}

		public override void EnableAudioTrack(int id)
		{
			int hr;
			IEnumFilters enumFilters;
			hr = graphBuilder.EnumFilters(out enumFilters);
			if (hr == 0)
			{
				IBaseFilter[] filters = new IBaseFilter[1];
				while (enumFilters.Next(filters.Length, filters, IntPtr.Zero) == 0)
				{
					FilterInfo fi;
					hr = filters[0].QueryFilterInfo(out fi);
					DsError.ThrowExceptionForHR(hr);
					if (hr == 0)
					{
						if (fi.pGraph != null) Marshal.ReleaseComObject(fi.pGraph);
						Guid clsId;
						filters[0].GetClassID(out clsId);
						if (clsId != audioSelector) { Marshal.ReleaseComObject(filters[0]); continue; }
						IAMStreamSelect streamSelector = filters[0] as IAMStreamSelect;
						if (streamSelector != null)
						{
							streamSelector.Enable(id, AMStreamSelectEnableFlags.Enable);
							audioTrack = id;
						}
					}
					Marshal.ReleaseComObject(filters[0]);
				}
				Marshal.ReleaseComObject(enumFilters);
			}
		}

		public override void EnableSubtitle(int id)
		{
			IBaseFilter filter = FilterGraphTools.FindFilterByClsid(graphBuilder, subtitleSelector);
			if (filter != null)
			{
				IAMStreamSelect streamSelector = filter as IAMStreamSelect;
				if (streamSelector != null)
				{
					streamSelector.Enable(id, AMStreamSelectEnableFlags.Enable);
					subtitle = id;
				}
				Marshal.ReleaseComObject(filter);
			}
		}

		protected override bool Message(ref Message m)
		{
			if (m.Msg == WMGraphNotify)
			{
				if (mediaEventEx == null) return false;
				EventCode evCode;
				IntPtr evParam1, evParam2;
				int hr = 0;

				// Process all queued events
				do
				{
					hr = mediaEventEx.GetEvent(out evCode, out evParam1, out evParam2, 0);
					if (hr < 0) break;

					switch (evCode)
					{
						case EventCode.Complete:
							Pause();
							break;
						case EventCode.LengthChanged:
							GetSeekCaps();
							break;
						default:
							System.Diagnostics.Debug.WriteLine(evCode.ToString());
							break;
					}

					hr = mediaEventEx.FreeEventParams(evCode, evParam1, evParam2);
				} while (hr == 0);
			}
			return false;
		}
	}
}
