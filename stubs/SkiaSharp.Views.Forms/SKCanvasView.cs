// Stands in for SkiaSharp.Views.Forms.SKCanvasView: a Forms view that paints into an off-screen
// SKSurface of its pixel size and keeps the last picture, so the host can save it as PNG.
using System;
using System.IO;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        /// <summary>Pixels per layout unit; the host's phone display has density 2.75.</summary>
        public static double Density { get; set; } = 2.75;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool EnableTouchEvents { get; set; }

        /// <summary>The drawing area in pixels: the laid-out size times Density.</summary>
        public SKSize CanvasSize => Width > 0 && Height > 0
            ? new SKSize((float)Math.Round(Width * Density), (float)Math.Round(Height * Density))
            : SKSize.Empty;

        /// <summary>The picture of the last paint (null before the first one).</summary>
        public SKImage LastImage { get; private set; }

        /// <summary>Paints now: raises PaintSurface on a new surface of CanvasSize and keeps the result.</summary>
        public void InvalidateSurface()
        {
            SKSize size = CanvasSize;
            if (size.Width <= 0 || size.Height <= 0)
                return;
            SKImageInfo info = new SKImageInfo((int)size.Width, (int)size.Height);
            using (SKSurface surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface));
                surface.Canvas.Flush();
                SKImage old = LastImage;
                LastImage = surface.Snapshot();
                old?.Dispose();
            }
        }

        /// <summary>Writes the last picture as PNG; paints first if there is none yet. False if the view has no size.</summary>
        public bool SaveAsPng(string path)
        {
            if (LastImage == null)
                InvalidateSurface();
            if (LastImage == null)
                return false;
            using (SKData data = LastImage.Encode(SKEncodedImageFormat.Png, 100))
            using (FileStream stream = File.Create(path))
                data.SaveTo(stream);
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A resized native view draws itself again on its next frame.
            if (width > 0 && height > 0)
                Device.BeginInvokeOnMainThread(InvalidateSurface);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface) => Surface = surface;

        public SKSurface Surface { get; }
    }

    public enum SKTouchDeviceType
    {
        Touch,
        Mouse,
        Pen
    }

    public enum SKMouseButton
    {
        Unknown,
        Left,
        Middle,
        Right
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
            => new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
