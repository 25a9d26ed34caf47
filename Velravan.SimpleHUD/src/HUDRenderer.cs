using System;
using System.IO;

namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Plugin to use the systems graphics library.
    /// </summary>
    public interface HUDRenderer : IDisposable
    {
        /// <summary>
        /// Check if image has been loaded.
        /// </summary>
        /// <param name="image">GraphicsImage object.</param>
        bool ImageLoaded(HUDImage image);

        /// <summary>
        /// Load image from file, usually by opening the HUDImage.File property string and reading a Stream.
        /// </summary>
        /// <param name="image">GraphicsImage object.</param>
        void LoadImage(HUDImage image);

        /// <summary>
        /// Usually for destroying the map from memory.
        /// </summary>
        /// <param name="image">GraphicsImage object.</param>
        void UnloadImage(HUDImage image);

        /// <summary>
        /// Blit an image to the screen.
        /// </summary>
        /// <param name="bounds">Bounds of the image.</param>
        /// <param name="source">Source bounds of the image. This rectangle size is scaled to fit the bounds rectangle.</param>
        /// <param name="alpha">Alpha of the image.</param>
        /// <param name="image">GraphicsImage object.</param>
        void PaintImage(RectangleS bounds, RectangleS source, byte alpha, HUDImage image);

        /// <summary>
        /// Check if HUDVideo has been loaded.
        /// </summary>
        /// <param name="video">HUDVideo object.</param>
        bool VideoLoaded(HUDVideo2 video);

        /// <summary>
        /// Load video to memory.
        /// </summary>
        void LoadVideo(HUDVideo2 video);

        /// <summary>
        /// Unload video from memory.
        /// </summary>
        void UnloadVideo(HUDVideo2 video);

        /// <summary>
        /// Display video/
        /// </summary>
        /// <param name="bounds">Output bounds of the video.</param>
        /// <param name="source">Source bounds of the video.</param>
        /// <param name="alpha">Alpha value of the video.</param>
        /// <param name="video">HUDVideo to display.</param>
        void PaintVideo(RectangleS bounds, RectangleS source, byte alpha, HUDVideo2 video);

        /// <summary>
        /// Check if font has been loaded.
        /// </summary>
        /// <remarks>
        /// HUDFont is not visible itself, but delivered as parameter.
        /// </remarks>
        /// <param name="hudFont">HUDFont to check if is loaded</param>
        bool HasFont(HUDFont hudFont);

        /// <summary>
        /// Load font into memory.
        /// </summary>
        /// <remarks>
        /// Load any associated textures aswell.
        /// </remarks>
        /// <param name="hudFont">HUDFont to load.</param>
        void LoadFont(HUDFont hudFont);

        /// <summary>
        /// Unload font info from memory.
        /// </summary>
        /// <param name="hudFont">HUDFont to unload.</param>
        void UnloadFont(HUDFont hudFont);

        /// <summary>
        /// Draw (parts of a) label to screen.
        /// </summary>
        /// <remarks>
        /// Only parts is as opposed to Paint Image. This is might be due to how the renderer works, having page draw using more limited functions.
        /// </remarks>
        /// <param name="paintArea">Area of the text to draw, not including the clipping area.</param>
        /// <param name="rectangleS">Clipping area of the text, for example if a label or area is being clipped by its parrents.</param>
        /// <param name="a">Alpha of the rendered text.</param>
        /// <param name="font">Label object containing text and font information, and where on screen it is located.</param>
        /// <param name="page">Texture page to paint on.</param>
        void PaintText(RectangleS paintArea, RectangleS rectangleS, int a, HUDLabel font, int page);

        /// <summary>
        /// Notifies the renderer that container area is about to be rendered. Clip if supported by the renderer so it won't be drawing outside this area.
        /// </summary>
        /// <param name="activeArea">Area of the container, always a valid area and definately smaller than maximum size available.</param>
        void EnterContainer(RectangleS activeArea);

        /// <summary>
        /// Notifies the renderer that the container area has been rendered. Unclip if the render area has been clipped.
        /// </summary>
        /// <param name="activeArea">Area of the container, the last clipping rectangle sent to the renderer for rendering.</param>
        void LeaveContainer(RectangleS activeArea);

        /// <summary>
        /// Get the maximum allowed size of the rendering area.
        /// </summary>
        SizeS GetCanvasSize();

        /// <summary>
        /// Occurs when a command has been sent from the HUD but must be performed by the renderer object.
        /// </summary>
        void Reset();
        
        /// <summary>
        /// Called when Create has been called by the HUD.
        /// </summary>
        void Initialize();
        
        /// <summary>
        /// Called when NeedRedraw has been called by the HUD.
        /// </summary>
        void BeginDraw();
        
        /// <summary>
        /// Notifies the renderer that the rendering has completed.
        /// </summary>
        void EndDraw();
    }
}
