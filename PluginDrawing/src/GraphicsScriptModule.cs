/*
 * Implements the drawing and query functions that scripts call, on top of a renderer and a context
 * supplied by the base module. Drawing calls map script coordinates through TransformCoordinates
 * and hand the result to Renderer. They are skipped when the renderer is the GDI one and overlays
 * are off. Fonts live in static fields shared by every instance: BeginRender reloads the default
 * font and empties the cache whenever the renderer changes, and SetFont, TextWidth, TextHeight and
 * DrawText use that cache. ReadPixel reads the raw buffer last passed to UpdateImageData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using Rendering;
using System.Drawing.Imaging;

using System.Windows.Forms;
using BRARERIX.Image;

namespace PluginDrawing
{
    class GraphicsScriptModule : BaseGraphicsScriptModule
    {
        /// <summary>
        /// Last frame handed in through UpdateImageData; ReadPixel reads it and returns 0 while it
        /// is null.
        /// </summary>
        public ImageData ImageData
        {
            get;
            set;
        }

        // load called
        public override void OnLoad()
        {
        }

        // close called
        public override void OnClose()
        {
        }

        // Script API Functions

        // Script API Function
        [ScriptApiDesc(Text = "Enables or disables overlay rendering in saved images.")]
        [ScriptApiFunction]
        public override void SetOverlayEnabled(bool enabled)
        {
            // Only affects drawing on the GDI renderer; state calls such as SetColor still take
            // effect when it is false.
            _overlayEnabled = enabled;
        }

        // Script API Function
        [ScriptApiFunction]
        public override bool MouseDown(int button)
        {
            // _MouseDown is a bit mask: 1 for left, 2 for right, 4 for middle. With a value of 5,
            // buttons 1 and 3 report down and button 2 does not. Any other button number gives
            // false.
            switch (button)
            {
                case 1: // left mouse button
                    return (_MouseDown & 1) != 0;
                case 2: // right mouse button
                    return (_MouseDown & 2) != 0;
                case 3: // middle mouse button
                    return (_MouseDown & 4) != 0;
            }

            return false;
        }

        // Script API Function
        [ScriptApiFunction]
        public override float MouseX()
        {
            return _MouseX;
        }

        // Script API Function
        [ScriptApiFunction]
        public override float MouseY()
        {
            return _MouseY;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text="Draw a filled rectangle.")]
        public override void DrawRectangle(float x0, float y0, float w, float h)
        {
            DebugRender();
            // On the GDI renderer with overlays off, the shape is dropped without error; the other
            // drawing calls do the same.
            if (IsGDI && !_overlayEnabled)
                return;

            // Both corners are mapped and the size is taken from the mapped corners, so the box
            // follows the coordinate transform. With x0 10 and w 20, the far edge is 30 before
            // mapping, and the width becomes the distance between the two mapped edges.
            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawRectangle(new RectangleF(x0, y0, x1 - x0, y1 - y0));
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Draw a rectangle outline.")]
        public override void DrawFilledRectangle(float x0, float y0, float w, float h)
        {
            DebugRender();
            if (IsGDI && !_overlayEnabled)
                return;

            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawFilledRectangle(x0, y0, x1 - x0, y1 - y0);
        }

        // Script API Function
        [ScriptApiDesc(Text = "DrawLine draws a line from x, y to x2, y2 with the current drawing color.")]
        [ScriptApiFunction]
        public override void DrawLine(float x0, float y0, float x1, float y1)
        {
            DebugRender();
            if (IsGDI && !_overlayEnabled)
                return;

            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawLine(x0, y0, x1, y1);
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "DrawFilledCircle draws an filled circle that fits in the rectangular area defined by x, y, w and h parameters.")]
        public override void DrawFilledCircle(float x0, float y0, float w, float h)
        {
            DebugRender();
            if (IsGDI && !_overlayEnabled)
                return;

            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            // The filled circle is drawn as an oval in the mapped box, unlike DrawCircle, which
            // builds its outline from line segments.
            Renderer.DrawOval(x0, y0, x1 - x0, y1 - y0);
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = @"The SetColor command affects the color of DrawCircle, DrawFilledCircle, DrawRectangle, DrawFilledRectangle, DrawLine and DrawText. 
                                The red, green and blue parameters should be in the range of 0 to 255.")]
        public override void SetColor(int red, int green, int blue)
        {
            DebugRender();
            // Components outside 0 to 255 are clamped, so 300 becomes 255 and -5 becomes 0, and
            // Color.FromArgb is never given a value it would reject.
            red = Algorithm.Clip(red, 0, 255);
            green = Algorithm.Clip(green, 0, 255);
            blue = Algorithm.Clip(blue, 0, 255);

            Renderer.Color = Color.FromArgb(red, green, blue);
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = @"Set current alpha level. 
                                alpha should be in the range 0 to 1.")]
        public override void SetAlpha(float alpha)
        {
            DebugRender();
            // Passed to the renderer as given, with no range check here.
            Renderer.Alpha = alpha;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = @"Set current scale. 
                                scale_x and scale_y multiply the width and height of drawing commands where 0.5 will half the size of the drawing and 2.0 is equivalent to doubling the size. ")]
        public override void SetScale(float scale_x, float scale_y)
        {
            DebugRender();
            Renderer.Scaling = new SizeF(scale_x, scale_y);
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = @"Set current rotation. 
                                rotation is given in degrees and should be in the range 0 to 360. ")]
        public override void SetRotation(float rotation)
        {
            DebugRender();
            Renderer.Rotation = rotation;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Get width of current live display view.")]
        public override int GraphicsWidth()
        {
            // Taken from the live view size, not from the device's video format as in DataWidth
            // and DataHeight.
            return UnsafeContext.LiveViewSize.Width;
        }

        // Script API Function
        [ScriptApiDesc(Text = "Get height of current live display view.")]
        [ScriptApiFunction]
        public override int GraphicsHeight()
        {
            return UnsafeContext.LiveViewSize.Height;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Get the width of the current device videoformat.")]
        public override int DataWidth()
        {
            int sz;

            // Any failure reading the format, such as a null device, makes the width 0.
            try
            {
                sz = UnsafeContext.Device.VideoFormatCurrent.Width;
            }
            catch
            {
                sz = 0;
            }
            return sz;
        }

        // Script API Function
        [ScriptApiFunction]
        public override string GetExternalValueString(string name)
        {
            try
            {
                // In these three getters, any exception from the lookup or the conversion yields
                // the empty string, 0 or false instead of an error in the script.
                return UnsafeContext.GetExternalValue(name).ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        // Script API Function
        [ScriptApiFunction]
        public override float GetExternalValueNumber(string name)
        {
            try
            {
                return Convert.ToSingle(UnsafeContext.GetExternalValue(name));
            }
            catch
            {
                return 0;
            }
        }

        // Script API Function
        [ScriptApiFunction]
        public override bool GetExternalValueBoolean(string name)
        {
            try
            {
                return Convert.ToBoolean(UnsafeContext.GetExternalValue(name));
            }
            catch
            {
                return false;
            }
        }

        // Script API Function
        [ScriptApiDesc(Text = "Get the height of the current device videoformat.")]
        [ScriptApiFunction]
        public override int DataHeight()
        {
            int sz;

            try
            {
                sz = UnsafeContext.Device.VideoFormatCurrent.Height;
            }
            catch
            {
                sz = 0;
            }
            return sz;
        }

        // Script API Function
        [ScriptApiDesc(Text = "Sets pixel width of lines drawn with the DrawLine command ")]
        [ScriptApiFunction]
        public override void SetLineWidth(float width)
        {
            DebugRender();
            Renderer.LineWidth = width;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = @"Get width of text. 
                                This command is useful for calculating horizontal alignment of text when using the DrawText command.")]
        public override float TextWidth(string text)
        {
            DebugRender();
            // Var font = nil before , first use call does this...
            var font = _currentFont ?? _defaultFont;
            // Measures with the font SetFont chose last, else with the default loaded in
            // BeginRender.
            return Renderer.MeasureString(text, font).Width;
        }

        // Script API Function
        [ScriptApiDesc(Text = @"Get height of text. 
                                This command is useful for calculating vertical alignment of text when using the DrawText command.")]
        [ScriptApiFunction]
        public override float TextHeight(string text)
        {
            DebugRender();
            // Var font = nil before , first use call does this...
            var font = _currentFont ?? _defaultFont;
            return Renderer.MeasureString(text, font).Height;
        }

        // Script API Function
        [ScriptApiDesc(Text = @"Set current ttf font. 
                                In order to DrawText in fonts other than the default system font use the SetFont.")]
        [ScriptApiFunction]
        public override void SetFont(string name, float size)
        {
            DebugRender();
            // Fonts are cached per name and size under one string key, so Arial at 12 is stored as
            // Arial12, and SetFont with the same pair again reuses the loaded font.
            string fontkey = name + size.ToString();
            if (!_fonts.ContainsKey(fontkey))
            {
                try
                {
                    _fonts[fontkey] = Renderer.LoadFont(name, size, FontStyle.Regular);
                }
                catch
                {
                    // A font that fails to load is cached as the default, so later calls with the
                    // same name and size do not try the load again.
                    _fonts[fontkey] = _defaultFont;
                }
            }
            _currentFont = _fonts[fontkey];
        }

        // Script API Function
        [ScriptApiFunction]
        public override float RelativeFromAbsoluteX(float value)
        {
            // Maps a window x to data space by transforming the point (value, 0) and keeping only
            // its X; the Y variant does the same with (0, value).
            return Context.DataPointFromWindowPoint(new PointF(value, 0)).X;
        }

        // Script API Function
        [ScriptApiFunction]
        public override float RelativeFromAbsoluteY(float value)
        {
            DebugRender();
            return Context.DataPointFromWindowPoint(new PointF(0, value)).Y;
        }

        // Script API Function
        [ScriptApiFunction]
        public override float AbsoluteToRelativeX(float value)
        {
            DebugRender();
            // On the GDI renderer the value is returned unchanged; otherwise it is mapped from
            // data space to window space.
            if (IsGDI)
                return value;

            return Context.WindowPointFromDataPoint(new PointF(value, 0)).X;
        }

        // Script API Function
        [ScriptApiFunction]
        public override float AbsoluteToRelativeY(float value)
        {
            DebugRender();
            if (IsGDI)
                return value;

            return Context.WindowPointFromDataPoint(new PointF(0,value)).Y;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text="Enables automatic coordinate transform from window points to data points.")]
        public override void EnabledRelativeCoordinates()
        {
            // While set, non-GDI drawing maps coordinates from data points to window points in
            // TransformCoordinates. GDI drawing is left as given, apart from DrawCircle.
            relativeEnabled = true;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Disables automatic coordinate transform from window points to data points.")]
        public override void DisableRelativeCoordinates()
        {
            relativeEnabled = false;
        }

        // Script API Function
        [ScriptApiDesc(Text = @"Draw text. 
                                DrawText prints strings at position x,@y of the graphics display using" +
                                "the current image font specified by the SetFont command.")]
        [ScriptApiFunction]
        public override void DrawText(string txt, float x, float y)
        {
            DebugRender();
            if (IsGDI && !_overlayEnabled)
                return;
            TransformCoordinates(ref x, ref y);
            // Text uses the font set by SetFont, falling back to the default loaded in
            // BeginRender.
            Renderer.DrawText(txt, x, y, _currentFont ?? _defaultFont);
        }

        /// <summary>
        /// Returns one component of pixel (x, y) of the last frame, scaled to 0 to 255. It returns
        /// -1 when x or y is outside the frame, and 0 when no frame is set, when the format has no
        /// case below, or when reading throws.
        /// </summary>
        [ScriptApiDesc(Text = @"Reads a color value from the last captured image. 
                                The returned value contains the intensity of the stecified rgb-color component. 
                                The pixelformat is always RGB24")]
        [ScriptApiFunction]
        public override unsafe int ReadPixel(int x, int y, int component)
        {
            int retval;

            try
            {
                if (ImageData != null)
                {
                    // component is clamped to 0 to 2, so 5 reads component 2 and -1 reads
                    // component 0; Y16 and Y800 ignore it.
                    if (component < 0)
                    {
                        component = 0;
                    }
                    else if (component > 2)
                    {
                        component = 2;
                    }

                    byte* scan0 = (byte*)ImageData.Scan0.ToPointer();
                    int height = ImageData.Height;
                    int width = ImageData.Width;
                    int stride = ImageData.Stride;

                    if (x < 0 || x >= width)
                        return -1;

                    if (y < 0 || y >= height)
                        return -1;

                    switch (ImageData.Type)
                    {
                        case ImageType.RGB24:
                            {
                                // RGB24 and Y800 rows are counted from the top of the buffer:
                                // pixel (2, 1) in RGB24 starts at stride + 6.
                                scan0 += stride * y + 3 * x;
                                retval = *(scan0 + component);
                                break;
                            }
                        case ImageType.RGB32:
                            {
                                // RGB32, RGB64 and Y16 rows are counted from the bottom: with
                                // height 480, y 0 reads row 479.
                                scan0 += stride * (height - y - 1) + (4 * x);
                                retval = *(scan0 + component);
                                break;
                            }
                        case ImageType.RGB64:
                            {
                                ushort* s = (ushort*)(scan0 + stride * (height - y - 1) + 8 * x);
                                // 16-bit samples are divided by 256, so 65535 gives 255 and 255
                                // gives 0.
                                retval = *(s + component) / 256;
                                break;
                            }
                        case ImageType.RGB128:
                            // Unhandled...
                            retval = 0;
                            break;

                        case ImageType.Y16:
                            {
                                ushort* s = (ushort*)(scan0 + stride * (height - y - 1) + 2 * x);
                                retval = *s / 256;
                                break;
                            }
                        case ImageType.Y16F:
                            // Unhandled...
                            retval = 0;
                            break;

                        case ImageType.Y800:
                            {
                                scan0 += stride * y + x;
                                retval = *scan0;
                                break;
                            }
                        default:
                            retval = 0;
                            break;
                    }
                }
                else
                {
                    retval = 0;
                }
            }
            catch
            {
                retval = 0;
            }

            return retval;
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text=@"Draw an circle. 
                                DrawCircle draws an oval that fits in the rectangular area defined by x, y, w and h parameters.")]
        public override void DrawCircle(float x, float y, float w, float h)
        {
            DebugRender();
            if (IsGDI && !_overlayEnabled)
                return;

            // N is the fewest segments any outline gets; a 4 by 4 box has radii summing to 4 and
            // is raised to 12.
            const int N = 12;
            const float DEG2RAD = (float)(Math.PI / 180);

            float width = w;
            float height = h;

            // The oval fits the box. For a 30 x 40 box the radii are 15 and 20.
            PointF center = new PointF(x + width / 2, y + height / 2);
            float ox = center.X - width / 2;
            float oy = center.Y - height / 2;
            float px = center.X + width / 2;
            float py = center.Y + height / 2;

            var radiusX = (px - ox) * 0.5f;
            var radiusY = (py - oy) * 0.5f;

            // The segment count grows with size. With radii of 15 and 20 it is 35, which masking
            // rounds down to 32.
            var num_sections = (int)(Math.Abs(radiusX) + Math.Abs(radiusY));

            // At least N sections, rounded down to a multiple of 4.
            num_sections = Math.Max(num_sections, N) & -0x4;

            // Calcuate the center of the ellipse
            ox += radiusX;
            oy += radiusY;

            // Each pass draws one chord between the angles -i*360/n and -(i+1)*360/n degrees, so
            // with 32 sections each chord spans 11.25 degrees.
            for (int i = 0; i < num_sections; ++i)
            {
                float frac0 = (-i) * 360.0f / num_sections * DEG2RAD;
                float frac1 = (-(i + 1)) * 360.0f / num_sections * DEG2RAD;

                var pt0 = new PointF(ox + (float)Math.Cos(frac0) * radiusX, oy - (float)Math.Sin(frac0) * radiusY);
                var pt1 = new PointF(ox + (float)Math.Cos(frac1) * radiusX, oy - (float)Math.Sin(frac1) * radiusY);

                // Coordinates are mapped per point here rather than through TransformCoordinates.
                // On GDI, window points are turned into data points unless relative coordinates
                // are on; on other renderers, data points become window points only when they are
                // on.
                if (Renderer is PluginInterface.GDIRenderer)
                {
                    if(!relativeEnabled)
                    {
                        pt0 = Context.DataPointFromWindowPoint(pt0);
                        pt1 = Context.DataPointFromWindowPoint(pt1);
                    }
                }
                else
                {
                    if (relativeEnabled)
                    {
                        pt0 = Context.WindowPointFromDataPoint(pt0);
                        pt1 = Context.WindowPointFromDataPoint(pt1);
                    }
                }

                Renderer.DrawLine(pt0, pt1);
            }
        }

        void TransformCoordinates(ref float x, ref float y)
        {
            // GDI drawing keeps the coordinates as given.
            if (Renderer is PluginInterface.GDIRenderer)
                return;

            // Without relative coordinates, x and y are taken as window points and stay unchanged.
            if (relativeEnabled)
            {
                PointF p = Context.WindowPointFromDataPoint(new PointF(x, y));
                x = p.X;
                y = p.Y;
            }
        }

        volatile bool _overlayEnabled = true;
        /// <summary>
        /// Static, so the cache, current font and default font are shared by every instance and
        /// kept between renders until the renderer changes.
        /// </summary>
        static Dictionary<string, IFont> _fonts = new Dictionary<string, IFont>();
        static IFont _currentFont = null;
        static IFont _defaultFont = null;
        /// <summary>
        /// Renderer the cached fonts were loaded with; compared in BeginRender.
        /// </summary>
        static IRenderer _fontRenderer = null;
        /// <summary>
        /// Off until a script calls EnabledRelativeCoordinates.
        /// </summary>
        bool relativeEnabled;

        public override void BeginRender()
        {
            base.BeginRender();

            // A font belongs to the renderer that loaded it (the live view's, or the GDI one of a
            // saved image), so the fonts are loaded again when the renderer changes.
            if (_fontRenderer != Renderer)
            {
                _fontRenderer = Renderer;
                _fonts.Clear();
                // The default is Arial at 12, and it also becomes the current font, so a font
                // chosen with SetFont on the previous renderer does not carry over.
                _defaultFont = Renderer.LoadFont("arial", 12, FontStyle.Regular);
                _currentFont = _defaultFont;
            }
        }

        public override void UpdateImageData(ImageData data)
        {
            // Only the reference is kept; ReadPixel reads through its Scan0 pointer when it is
            // called later.
            ImageData = data;
        }
    }
}
