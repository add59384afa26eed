/*
 * Provides an overlay image loaded from a file. Its GPU texture is created lazily by
 * UpdateResource while NeedUpdate is set. Draw maps the data position into live-view window
 * coordinates, scales it by the zoom factor and outlines the image in red when selected. Dispose
 * frees the texture and bitmap, after which Draw does nothing.
 */
namespace PluginDrawing
{
    using System.Drawing;
    using Rendering;

    public class ImageDrawingObject : DrawingObject
    {
        /// <summary>
        /// Set first in Dispose so that Draw on another thread stops before the resources are
        /// freed.
        /// </summary>
        volatile bool _isDisposed = false;

        public Bitmap Bitmap { get; set; }

        public ITexture Texture { get; set; }

        // Constructor

        public ImageDrawingObject(string filename)
            : base()
        {
            Bitmap      = new Bitmap(filename);
            Location    = new PointF(0, 0);
            // The Size setter clamps each side to 2..4096, so a 5000x100 image gets Size 4096x100
            // and a horizontal Scaling of 4096/5000.
            Size        = Bitmap.Size;
            Color       = Color.White;
            NeedUpdate  = true;
            Alpha       = 1.0f;
            Filter      = FilterMode.None;
        }

        #region Overrides

        /// <summary>
        /// Both resources are freed whatever disposing is, and they are set to null so a second
        /// call finds nothing left to free.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        	_isDisposed = true;
            if (Texture != null)
            {
                Texture.Free();
                Texture = null;
            }
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
        }

        public override DrawingObject UpdateResource(IRenderer r)
        {
            if (NeedUpdate)
            {
                Texture = r.CreateTexture(Bitmap, false);
                NeedUpdate = false;
            }

            return this;
        }

        #endregion

        public override SizeF Scaling
        {
            // Scaling is the displayed size over the bitmap size: Size 400x100 with a 200x100
            // bitmap gives (2, 1).
            get { return new SizeF(Size.Width / Bitmap.Width, Size.Height / Bitmap.Height); }
        }

        public override void Draw(IRenderer r, bool selected)
        {
            if (_isDisposed) { return;}
            // A GDI renderer draws a saved image: data coordinates, and a texture of its own (the
            // live view's texture belongs to its renderer).
            bool gdi = r is PluginInterface.GDIRenderer;
            // On the GDI path, a new texture is created from the bitmap on every call.
            var texture = gdi ? r.CreateTexture(Bitmap, false) : Texture;
            PointF s = gdi ? Location : WindowPointFromDataPoint(new PointF(Location.X , Location.Y));
            var scaling = Scaling;
            float zoom; 

            r.Color = Color;
            r.Alpha = Color.A / 255.0F;
            // The zoom factor applies only on the live view; a GDI draw uses a zoom of 1.
            zoom = gdi ? 1 : PluginDrawing.UnsafeContext.LiveViewZoomfactor;
            scaling = Scaling;
            r.Scaling = new SizeF(zoom * scaling.Width, zoom * scaling.Height);
            r.Rotation = 0;
            r.Filter = Filter;
            r.Alpha = Alpha;
            r.DrawTexture(texture, s.X, s.Y);
            r.Origin =PluginDrawing.UnsafeContext.LiveViewOrigin;
            if (r is PluginInterface.GDIRenderer ) { return; }
            // Scaling is reset to 1 so the line coordinates are in window pixels. The outline's
            // size is therefore Size multiplied by zoom.
            if (selected)
            {
                r.Rotation = 0;
                r.Scaling = new SizeF(1.0F, 1.0F);
                r.Color = Color.Red;
                r.Alpha = 1.0F;
                float x = s.X;
                float y = s.Y;
                float w = Size.Width * zoom;
                float h = Size.Height * zoom;
                r.DrawLine(x, y, x + w, y);
                r.DrawLine(x, y + h, x + w, y + h);
                r.DrawLine(x, y, x, y + h);
                r.DrawLine(x + w, y, x + w, y + h);
            }
           
        }
         /// <summary>
         /// Centres the zoomed frame in the live view. With zoom 2, a live view of 800x600 and a
         /// data size of 320x240, the point (10, 10) maps to (20+400-320, 20+300-240), which is
         /// (100, 80).
         /// </summary>
         private PointF WindowPointFromDataPoint(PointF p)
        {
            float zoom = PluginDrawing.UnsafeContext.LiveViewZoomfactor;
            Size videoSize = DataSize;
            float videoWidth = videoSize.Width;
            float videoHeight = videoSize.Height;
            RectangleF r = new RectangleF(0, 0, PluginDrawing.UnsafeContext.LiveViewSize.Width, PluginDrawing.UnsafeContext.LiveViewSize.Height);
            float x = zoom * p.X + r.Width / 2f - videoWidth * zoom / 2f;
            float y = zoom * p.Y + r.Height / 2f - videoHeight * zoom / 2f;
            return new PointF(x, y);
        }
         /// <summary>
         /// Width and height are swapped for a 90 or 270 degree view, so 640x480 at 90 degrees
         /// becomes 480x640. Without a valid device, 256x256 is used.
         /// </summary>
         public Size DataSize
        {
            get
            {
                if (PluginDrawing.UnsafeContext.Device != null && PluginDrawing.UnsafeContext.Device.DeviceValid)
                {
                    Size videoSize = PluginDrawing.UnsafeContext.Device.VideoFormatCurrent;
                    int angle = (int)PluginDrawing.UnsafeContext.LiveViewAngle;
                    if (angle == 0 || angle == 180)
                        return new Size(videoSize.Width, videoSize.Height);
                    else
                        return new Size(videoSize.Height, videoSize.Width);
                }
                else
                    return new Size(256, 256);
            }
        }
    }
}
