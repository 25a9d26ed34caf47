/*
 * Supplies the video mixing renderer with one Direct3D surface and passes each decoded frame into
 * a render-target texture that the drawing side reads. The renderer calls InitializeDevice to size
 * and create the surfaces, GetSurface to take the single surface, and PresentImage for each frame.
 * The drawing side calls GetImage to pull the latest frame. PresentImage and GetImage meet on
 * allocatorLock: a presenting thread blocks until a frame is requested, Wait is set or Close is
 * called, so frames are copied only on demand. Dispose, TerminateDevice and each InitializeDevice
 * release the surfaces through DeleteSurfaces.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Drawing;
using Velravan.SimpleHUD;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace SharpMedia.MDX
{
    [ClassInterface( ClassInterfaceType.None)]
    [ComVisible( true)]
    public class Allocator2 : IVMRSurfaceAllocator9, IVMRImagePresenter9, IDisposable
	{
        const int E_FAIL = -2147467259;
        const int D3DERR_INVALIDCALL = -2005530516;
        const int DxMagicNumber = -759872593;

        Size textureSize;
        Size videoSize;

        /// <summary>
        /// needCopy is true when the renderer draws into the separate videoSurface, which
        /// PresentImage must stretch into privateSurface. It is false when the renderer draws
        /// straight into the texture's surface.
        /// </summary>
        bool needCopy, disposed;
        Device device;

        AdapterInformation adapterInfo;
        DeviceCreationParameters creationParameters;

        VMR9AllocationInfo lpAllocInfo;

        Surface videoSurface, privateSurface;
        /// <summary>
        /// Native pointer handed out by GetSurface. It comes from videoSurface or privateSurface,
        /// depending on which branch CreateSurfaces took.
        /// </summary>
        IntPtr unmanagedSurface = IntPtr.Zero;
        object allocatorLock = new object();

        IVMRSurfaceAllocatorNotify9 vmrSurfaceAllocatorNotify;

        Texture privateTexture;

        public bool Closing;
        public bool Ready;

        /// <summary>
        /// Set by PresentImage when a frame is pending and cleared once the frame has been copied.
        /// The Wait setter only pulses while it is set.
        /// </summary>
        bool hasImage;

        MDXVideo video;

        bool wait;

        public Size VideoSize { get { return videoSize; } }

        public Allocator2( MDXForm form, MDXVideo video)
        {
            this.device = form.GraphicsDevice;
            this.adapterInfo = form.CurrentAdapter;
            this.creationParameters = form.GraphicsDevice.CreationParameters;

            this.video = video;
        }
    
        /// <summary>
        /// The finalizer shares the Dispose path, and the disposed flag keeps the surfaces from
        /// being released a second time.
        /// </summary>
        ~Allocator2() { Dispose(); }
        public void Dispose()
        {
            lock (allocatorLock)
            {
                if (!disposed)
                {
                    DeleteSurfaces();
                    disposed = true;
                }
            }
        }

        public void Close()
        {
            lock (allocatorLock)
            {
                Closing = true;
                // Wakes any PresentImage blocked in Monitor.Wait so it sees Closing and returns
                // without copying.
                Monitor.PulseAll(allocatorLock);
            }
        }

        public void CreateSurfaces( VMR9AllocationInfo lpAllocInfo)
        {
            lock (allocatorLock)
            {
                // Formats above 0x30303030 take the offscreen path: the renderer gets a plain
                // surface in its own format and pool, and each frame is stretched into the
                // texture. Other formats let the renderer draw into the texture surface directly.
                if (lpAllocInfo.Format > 0x30303030)
                {

                    lpAllocInfo.dwFlags |= VMR9SurfaceAllocationFlags
                        .OffscreenSurface | VMR9SurfaceAllocationFlags.DXVATarget;

                    videoSurface = device.CreateOffscreenPlainSurface(lpAllocInfo.dwWidth, lpAllocInfo.dwHeight
                        ,(Format)lpAllocInfo.Format,(Pool)lpAllocInfo.Pool);

                    unmanagedSurface = videoSurface.GetObjectByValue(DxMagicNumber);
                
                    privateTexture = new Texture(device,lpAllocInfo.dwWidth,lpAllocInfo.dwHeight,1
                        ,Usage.RenderTarget,adapterInfo.CurrentDisplayMode.Format,Pool.Default);
                
                    privateSurface = privateTexture.GetSurfaceLevel(0);

                    needCopy = true;
                }
                else
                {
                    lpAllocInfo.dwFlags |= VMR9SurfaceAllocationFlags
                        .TextureSurface | VMR9SurfaceAllocationFlags.DXVATarget;

                    privateTexture = new Texture(device, lpAllocInfo.dwWidth, lpAllocInfo.dwHeight, 1
                        , Usage.RenderTarget, adapterInfo.CurrentDisplayMode.Format, Pool.Default);

                    privateSurface = privateTexture.GetSurfaceLevel(0);

                    unmanagedSurface = privateSurface.GetObjectByValue(DxMagicNumber);

                    needCopy = false;
                }

                privateTexture.AutoGenerateFilterType = TextureFilter.Anisotropic;

                // Passes the native size to the updater, trimming one row when the heights differ.
                // For example, 720x480 padded to 1024x512 gives a source size of 720x479.
                video.video.Updater.SetSourceSize( new SizeS( textureSize.Width,
                    (float)(textureSize.Height  != videoSize.Height ? textureSize.Height - 1 : textureSize.Height)));
            }
        }

        string FourCCToStr(int fcc)
        {
            byte[] ccbinary = new byte[4];
            int counter;
            if (fcc < 100) return fcc.ToString();

            for (counter = 0; counter < 4; counter++)
            {
                ccbinary[counter] = (byte)(fcc & 0xff);
                fcc = fcc >> 8;
            }
            return Encoding.ASCII.GetString(ccbinary);
        }

        public int InitializeDevice(IntPtr dwUserID, ref VMR9AllocationInfo lpAllocInfo, ref int lpNumBuffers)
        {
            lock (allocatorLock)
            {
                if (lpAllocInfo.Format > 0x30303030)
                {
                    // The offscreen path depends on StretchRectangle converting the video format
                    // to the display format, so an unsupported conversion is refused before
                    // anything is allocated.
                    if( !Manager.CheckDeviceFormatConversion( creationParameters.AdapterOrdinal,
                        creationParameters.DeviceType, (Format)lpAllocInfo.Format, adapterInfo.CurrentDisplayMode.Format))
                        return D3DERR_INVALIDCALL;
                }

                try
                {
            
                    int power, maxTextureWidth, maxTextureHeight;
                    power = 1;
                    maxTextureWidth = 1;
                    maxTextureHeight = 1;

                    // When this caps flag is set, each dimension is rounded up to the next power
                    // of two, so 720x480 becomes 1024x512. Otherwise the requested size is kept.
                    if (device.DeviceCaps.TextureCaps.SupportsPower2)
                    {
                        for (; power < lpAllocInfo.dwWidth; power <<= 1) { }
                        maxTextureWidth = power;

                        for (power = 1; power < lpAllocInfo.dwHeight; power <<= 1) { }
                        maxTextureHeight = power;

                        lpAllocInfo.dwWidth = maxTextureWidth; lpAllocInfo.dwHeight = maxTextureHeight;
                    }

                    // videoSize holds the possibly padded allocation size, while textureSize keeps
                    // the renderer's native size. CreateSurfaces compares their heights.
                    videoSize = new Size( lpAllocInfo.dwWidth, lpAllocInfo.dwHeight);
                    textureSize = lpAllocInfo.szNativeSize;

                    this.lpAllocInfo = lpAllocInfo;
                 

                    // Surfaces from an earlier call are released before new ones replace the
                    // fields.
                    DeleteSurfaces();
                    CreateSurfaces( lpAllocInfo);

                    // Only one buffer is reported, which is why GetSurface rejects any index above
                    // zero.
                    lpNumBuffers = 1;
                }
                catch ( DirectXException e)
                {
                    // Failures go back to the renderer as HRESULTs: the DirectX code when there is
                    // one, and E_FAIL for anything else.
                    return e.ErrorCode;
                }
                catch
                {
                    return E_FAIL;
                }
            }
            return 0;
        }

        public void DeleteSurfaces()
        {
            lock (allocatorLock)
            {     
                if (privateTexture != null)
                { privateTexture.Dispose(); privateTexture = null; }

                if (privateSurface != null)
                { privateSurface.Dispose(); privateSurface = null; }

                if (videoSurface != null)
                { videoSurface.Dispose(); videoSurface = null; }
            }
        }


        public int TerminateDevice(IntPtr dwID)
        {
            DeleteSurfaces();
            return 0;
        }

        public int GetSurface(IntPtr dwUserID, int SurfaceIndex, int SurfaceFlags, out IntPtr lplpSurface)
        {
            lplpSurface = IntPtr.Zero;
            if (SurfaceIndex >= 1) return E_FAIL;

            lock (allocatorLock)
            {
                if (disposed) return E_FAIL;
                lplpSurface = unmanagedSurface;
                // The caller receives a COM reference of its own, so the count is raised before
                // the pointer leaves. The allocator keeps its own reference through the managed
                // surface.
                Marshal.AddRef(lplpSurface);
            }
            return 0;
        }

        public int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify)
        {
            lock (allocatorLock)
            {
                vmrSurfaceAllocatorNotify = lpIVMRSurfAllocNotify;

                // SetD3DDevice
                IntPtr unmanagedDevice = device.GetObjectByValue(DxMagicNumber);
                IntPtr hMonitor = Manager.GetAdapterMonitor(adapterInfo.Adapter);

                // Gives the renderer the native device pointer and the adapter's monitor, so its
                // surfaces are created on the device that draws them. The HRESULT is returned
                // unchanged.
                int hr = vmrSurfaceAllocatorNotify.SetD3DDevice(unmanagedDevice, hMonitor);

                return hr;
            }
        }

        public int StartPresenting(IntPtr dwUserID)
        {
            if (device == null)
                return E_FAIL;
            return 0;
        }

        public int StopPresenting(IntPtr dwUserID)
        {
            return 0;
        }

        public bool Wait { 
            get { return wait; }
            // Setting the flag releases a PresentImage blocked with a frame pending. That frame is
            // then dropped if Wait is true, or waited on again if it is false.
            set { wait = value;
            lock (allocatorLock)
            {
                if (hasImage)
                    Monitor.PulseAll(allocatorLock);//resume if we have an image
            }
            }
        }


        public Texture GetImage()
        {
            Monitor.Enter(allocatorLock);

            // Releases a blocked PresentImage, which clears needTexture once it has the frame. It
            // only waits, up to 100 ms, while the player is paused or pausing, so it can pick up
            // the single frame still pending.
            needTexture = true;
            Monitor.PulseAll(allocatorLock);
            if (video.Player.State == Velravan.DShowPlayer.PlayerState.Paused || video.Player.State == Velravan.DShowPlayer.PlayerState.Pausing)
                Monitor.Wait(allocatorLock, 100);

            Monitor.Exit( allocatorLock);

            // The texture is returned even if no new frame arrived within the wait, so it holds
            // whatever was last copied or rendered into it.
            return privateTexture;
        }

        bool needTexture;

        public int PresentImage(IntPtr dwUserID, ref VMR9PresentationInfo lpPresInfo)
        {
            Monitor.Enter(allocatorLock);

            hasImage = true;
      
            // The loop rechecks its conditions after every wakeup, since pulses are also sent for
            // reasons that do not concern this call.
            while ( !Closing && !Wait && !needTexture)
                Monitor.Wait(allocatorLock);

            // Closing or waiting drops the frame without copying and leaves hasImage set.
            if (Closing || Wait)
            {
                Monitor.Exit(allocatorLock);
                return 0;
            }
 
            try
            {
                // Only the offscreen path needs a copy. The rectangle covers the padded size
                // starting at the top left, on both surfaces.
                if (needCopy)
                    device.StretchRectangle(videoSurface, new Rectangle(Point.Empty, videoSize
                       ), privateSurface, new Rectangle(Point.Empty, videoSize), TextureFilter.None);
            }
            catch (DirectXException e)
            {
                // Each error path releases the lock itself, because the explicit Monitor.Enter
                // here is not wrapped in a lock statement.
                Monitor.Exit(allocatorLock);
                return e.ErrorCode;
            }
            catch
            {
                Monitor.Exit(allocatorLock);
                return E_FAIL;
            }

            // Clearing needTexture and pulsing releases a GetImage waiting on a paused player. It
            // also makes the next PresentImage block until a new request arrives.
            hasImage = false;
            needTexture = false;
            Monitor.PulseAll(allocatorLock);

            Monitor.Exit(allocatorLock);

            return 0;
        }

	}

}
