// Stand-in for Managed DirectX (Microsoft.DirectX, Direct3D and Direct3DX in one assembly named
// Microsoft.DirectX). A renderer is not rebuilt: the device draws nothing. Textures keep the size
// they are made with, and images loaded from a stream keep the image's own size, so the layout
// that depends on them works.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public int ErrorCode { get; private set; }

        public DirectXException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    public enum Format { Unknown = 0, X8R8G8B8 = 22, A8R8G8B8 = 21 }
    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }
    [Flags] public enum Usage { None = 0, RenderTarget = 1 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    [Flags] public enum SpriteFlags { None = 0, DoNotSaveState = 1, AlphaBlend = 16 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }
    public enum Filter { None = 1, Point = 2, Linear = 3 }
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40, MultiThreaded = 0x4 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    [Flags] public enum PresentInterval { Default = 0, One = 1, Immediate = unchecked((int)0x80000000) }

    public struct TextureCaps
    {
        public bool SupportsPower2 { get; set; }
    }

    public struct Caps
    {
        public TextureCaps TextureCaps { get; set; }
    }

    public struct DeviceCreationParameters
    {
        public int AdapterOrdinal { get; set; }
        public DeviceType DeviceType { get; set; }
    }

    public struct DisplayMode
    {
        public Format Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class AdapterInformation
    {
        public int Adapter { get; set; }
        public DisplayMode CurrentDisplayMode
        {
            get
            {
                Rectangle r = Screen.PrimaryScreen.Bounds;
                return new DisplayMode { Format = Format.X8R8G8B8, Width = r.Width, Height = r.Height };
            }
        }
    }

    public class AdapterListCollection
    {
        public AdapterInformation Default { get { return new AdapterInformation(); } }
    }

    public static class Manager
    {
        public static AdapterListCollection Adapters { get { return new AdapterListCollection(); } }
        /// <summary>
        /// Always true here, where Managed DirectX asks the driver whether the conversion is
        /// supported.
        /// </summary>
        public static bool CheckDeviceFormatConversion(int adapter, DeviceType deviceType, Format sourceFormat, Format targetFormat) { return true; }
        /// <summary>
        /// Gives a zero handle, not the monitor of the adapter as Managed DirectX does.
        /// </summary>
        public static IntPtr GetAdapterMonitor(int adapter) { return IntPtr.Zero; }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }

    public abstract class Resource : IDisposable
    {
        public bool Disposed { get; private set; }
        public virtual void Dispose() { Disposed = true; }
        /// <summary>
        /// Always zero here; Managed DirectX returns the native interface pointer for the key.
        /// </summary>
        public IntPtr GetObjectByValue(int key) { return IntPtr.Zero; }
    }

    public class Surface : Resource
    {
        public Size Size { get; private set; }
        internal Surface(Size size) { Size = size; }
    }

    public class BaseTexture : Resource
    {
        public TextureFilter AutoGenerateFilterType { get; set; }
    }

    public class Texture : BaseTexture
    {
        public Size Size { get; private set; }

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            Size = new Size(width, height);
        }

        public Surface GetSurfaceLevel(int level) { return new Surface(Size); }
    }

    /// <summary>
    /// The device of a window; drawing on it has no effect.
    /// </summary>
    public class Device : IDisposable
    {
        readonly Control window;
        Surface target;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            window = renderWindow;
            CreationParameters = new DeviceCreationParameters { AdapterOrdinal = adapter, DeviceType = deviceType };
            target = new Surface(window.ClientSize);
        }

        /// <summary>
        /// SupportsPower2 is always false whatever the hardware, where Managed DirectX reads it
        /// from the device's capabilities.
        /// </summary>
        public Caps DeviceCaps { get { return new Caps { TextureCaps = new TextureCaps { SupportsPower2 = false } }; } }
        public DeviceCreationParameters CreationParameters { get; private set; }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }

        /// <summary>
        /// 0 while the device can be used.
        /// </summary>
        public bool CheckCooperativeLevel(out int result)
        {
            result = 0;
            return true;
        }

        /// <summary>
        /// The presentation parameters are ignored; the new render target takes the window's client
        /// size rather than the back buffer size.
        /// </summary>
        public void Reset(params PresentParameters[] presentationParameters)
        {
            target = new Surface(window.ClientSize);
        }

        public Surface GetRenderTarget(int index) { return target; }
        public void SetRenderTarget(int index, Surface surface) { target = surface; }
        public Surface CreateOffscreenPlainSurface(int width, int height, Format format, Pool pool) { return new Surface(new Size(width, height)); }
        public void StretchRectangle(Surface source, Rectangle sourceRectangle, Surface destination, Rectangle destRectangle, TextureFilter filter) { }
        public IntPtr GetObjectByValue(int key) { return IntPtr.Zero; }
        public void Dispose() { }
    }

    public class Sprite : IDisposable
    {
        public Sprite(Device device) { }
        public void Begin(SpriteFlags flags) { }
        public void Draw2D(Texture srcTexture, Rectangle srcRectangle, SizeF destinationSize, PointF rotationCenter, float rotationAngle, PointF position, Color color) { }
        public void End() { }
        public void Dispose() { }
    }

    public struct ImageInformation
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// The size of the image in the stream; the stream is left where it was.
        /// </summary>
        public static ImageInformation ImageInformationFromStream(Stream stream)
        {
            long at = stream.Position;
            using (Image img = Image.FromStream(stream))
            {
                stream.Position = at;
                return new ImageInformation { Width = img.Width, Height = img.Height };
            }
        }

        public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            ImageInformation info = ImageInformationFromStream(stream);
            return new Texture(device, width > 0 ? width : info.Width, height > 0 ? height : info.Height, mipLevels, usage, format, pool);
        }
    }
}
