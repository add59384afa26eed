/*
 * Keeps one shared set of measurement objects with the view-transform delegates, the calibration
 * configuration and the overlay appearance, and draws, saves and restores those objects. Init has
 * to run first: it stores the transform, creates Config and Objects, and records the first undo
 * snapshot. Each non-calibration add or remove serializes the whole object list to XML text on an
 * undo stack. Undo and Redo rebuild the list from a snapshot through LoadObjects, and the
 * _skipStackUpdate flag stops that rebuild from pushing snapshots of its own. The same XML writer
 * serves object files, and XmlSerializer persists the configuration and appearance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GraphicsGui;
using Rendering;
using UnitsNet.Units;
using Util;
using PluginInterface;

namespace PluginMeasurement
{
    /// <summary>
    /// All state is static, so one object list and one undo stack are shared process-wide. Members
    /// that read Config, Transform or Objects dereference null until Init has run.
    /// </summary>
    public static class Measurement
    {
        public static Configuration Config { get; private set; }
        public static List<BaseMeasurementObject> Objects { get; private set; }
        public static BaseMeasurementObject PickedObject { get; private set; }
        public static OverlayAppearance Appearance { get; private set; }
        /// <summary>
        /// Rounds through decimal with Config.DecimalPlaces and AwayFromZero. For example 1.25 at
        /// one place gives 1.3, where banker's rounding would give 1.2.
        /// </summary>
        public static float Round(float value)
        {
            return (float)decimal.Round((decimal)value, Config.DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Fallback resolution returned by Dpi when the selected configuration has no positive
        /// DotsPerUnit.
        /// </summary>
        private static float _dpi = 300f;


        public static IViewTransform Transform { get; private set; }
        /// <summary>
        /// These delegates start as the transform's methods. RenderOverlayToBitmap swaps
        /// RenderPointFromDataPoint for a while, which is why the setters are private rather than
        /// absent.
        /// </summary>
        public static Func<PointF, PointF> DataPointFromWindowPoint { get; private set; }
        public static Func<PointF, PointF> RenderPointFromDataPoint { get; private set; }
        public static Func<PointF, PointF> MousePointFromDataPoint { get; private set; }
        public static Func<Rectangle> ViewRectangle { get; private set; }
        public static Size DataSize { get { return Transform.DataSize; } }


        /// <summary>
        /// Config must exist before anything reads Dpi, and Objects before the snapshot.
        /// SaveToStack then records the empty list as snapshot 1, so UndoEnabled starts false.
        /// </summary>
        public static void Init(IViewTransform transformContext, float dpi)
        {
            Transform = transformContext;
            Appearance = new OverlayAppearance();
            Config = new Configuration();
            Objects = new List<BaseMeasurementObject>();
            Dpi = dpi;
            DataPointFromWindowPoint = new Func<PointF, PointF>(transformContext.DataPointFromWindowPoint);
            RenderPointFromDataPoint = new Func<PointF, PointF>(transformContext.RenderPointFromDataPoint);
            MousePointFromDataPoint = new Func<PointF, PointF>(transformContext.MousePointFromDataPoint);
            ViewRectangle = new Func<Rectangle>(transformContext.ViewRectangle);

            SaveToStack();
        }

        public static float Dpi
        {
            // A selected configuration with DotsPerUnit 221.71 wins over any _dpi. With no
            // selection, or with zero or less, _dpi is returned.
            get
            {
                // use image dpi, if defined
                if (Config.SelectedConfiguration != null && Config.SelectedConfiguration.DotsPerUnit > 0f)
                {
                    return Config.SelectedConfiguration.DotsPerUnit;
                }
                return _dpi;
            }
            private set
            {
                _dpi = value;
            }
        }

        /// <summary>
        /// Monitor taken by the methods below that lock while walking or changing Objects or the
        /// selection.
        /// </summary>
        private static object _lock = new object();


        #region undo/redo

        /// <summary>
        /// Each entry is the full XML text of Objects after one change. The current state is the
        /// entry at _stackPointer - 1.
        /// </summary>
        static List<string> _progressStack = new List<string>();
        const int MAX_STACK_SIZE = 200;

        /// <summary>
        /// Set by Undo and Redo while LoadFromStack runs, so the ClearAll and AddObject calls
        /// inside LoadObjects push nothing.
        /// </summary>
        static bool _skipStackUpdate = false;

        /// <summary>
        /// Saves current objects to memory stream.
        /// Use optional BaseMeasurementObject to prevent adding empty calibration objects.
        /// </summary>
        public static void SaveToStack(BaseMeasurementObject obj = null)
        {
            // A CalibObject passed as obj ends the call here before any snapshot is taken.
            if (obj != null && obj is CalibObject)
                return;
            if (_skipStackUpdate)
                return;

            // check if we need to erase a redo chain...
            if (_stackPointer < _progressStack.Count)
            {

                // Entries past the pointer are the redo chain, dropped by any new change. With 5
                // entries and the pointer at 3 after two undos, indices 3 and 4 go, the pointer
                // becomes 4 and the new state lands at index 3.
                _progressStack.RemoveRange(_stackPointer, _progressStack.Count - _stackPointer);
            }

            // update stack pointer
            _stackPointer++;

            // update stack size
            // check max size, remove oldest value shift to left
            if (_stackPointer > MAX_STACK_SIZE)
            {
                // When the pointer would reach 201, the oldest snapshot is dropped and the pointer
                // returns to 200. The Add below then keeps the count at 200.
                _progressStack.RemoveAt(0);
                _stackPointer--;
                if (_stackPointer < 0)
                {
                    _stackPointer = 0;
                }
            }

            // Add state
            string state = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                SaveObjects(ms);
                // The snapshot is stored as a UTF-8 string and turned back into bytes by
                // LoadFromStack.
                state = Encoding.UTF8.GetString(ms.ToArray());
            }
            _progressStack.Add(state);

            OnUndoRedoStackChanged();
        }



        /// <summary>
        /// Loads steps from memory stack.
        /// </summary>
        private static void LoadFromStack()
        {
            // Restore objects
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(_progressStack[_stackPointer - 1])))
            {

                // LoadObjects clears the current objects and disposes them, then adds fresh
                // instances. References held elsewhere to the old objects point at disposed ones
                // afterwards.
                LoadObjects(ms);


            }
            OnUndoRedoStackChanged();
        }



        /// <summary>
        /// The number of snapshots up to and including the current state; 0 only before Init.
        /// </summary>
        static int _stackPointer = 0;





        public static bool UndoEnabled
        {
            get
            {
                // Snapshot 1 is the state recorded by Init, so at least two entries are needed
                // before there is an earlier state to load.
                return _stackPointer > 1;
            }
        }

        /// <summary>
        /// Steps back one snapshot and reloads it. Exceptions are swallowed, and the result reports
        /// whether a further undo is possible.
        /// </summary>
        public static bool Undo()
        {
            try
            {
                _skipStackUpdate = true;
                // perform undo operation
                if (UndoEnabled)
                {
                    _stackPointer--;
                    LoadFromStack();
                }
                _skipStackUpdate = false;
            }
            catch { }
            return UndoEnabled;
        }

        public static bool RedoEnabled
        {
            get
            {
                // True while snapshots after the current one exist, that is, after an undo with no
                // change since.
                return _stackPointer < _progressStack.Count;
            }
        }

        public static bool Redo()
        {
            try
            {
                _skipStackUpdate = true;
                // perform redo operation
                if (RedoEnabled)
                {
                    // Moving the pointer up makes LoadFromStack read the next entry. With 4
                    // entries and the pointer at 2, the pointer becomes 3 and index 2 is loaded.
                    _stackPointer++;
                    LoadFromStack();
                }
                _skipStackUpdate = false;
            }
            catch { }
            return RedoEnabled;
        }

        public static event EventHandler UndoRedoStackChanged;
        private static void OnUndoRedoStackChanged()
        {
            if (UndoRedoStackChanged != null)
                UndoRedoStackChanged(null, EventArgs.Empty);
        }
        #endregion // undo/redo

        /// <summary>
        /// Passes s to every object's StoreRelativeLocation under the lock;
        /// RestoreFromRelativeLocation does the same for the restore call.
        /// </summary>
        public static void StoreRelativeLocation(Size s)
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                {
                    obj.StoreRelativeLocation(s);
                }
            }
        }

        public static void RestoreFromRelativeLocation(Size s)
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                {
                    obj.RestoreFromRelativeLocation(s);
                }
            }
        }

        /// <summary>
        /// Runs without the lock and takes no snapshot, so a move becomes undoable only when a
        /// caller later calls SaveToStack.
        /// </summary>
        public static void MoveObjects(List<BaseMeasurementObject> objects, float dx, float dy)
        {
            foreach (var o in objects)
            {
                o.Move(dx, dy);
            }
            return;
        }


        public static event EventHandler SelectedObjectsChanged;
        private static void OnSelectedObjectsChanged()
        {
            if (SelectedObjectsChanged != null)
                SelectedObjectsChanged(null, EventArgs.Empty);
        }

        private static List<BaseMeasurementObject> _selectedObjects = new List<BaseMeasurementObject>();
        public static List<BaseMeasurementObject> SelectedObjects
        {
            get
            {
                // Returns a copy, so adding to or removing from the result does not change the
                // selection; assign a new list instead.
                return _selectedObjects.ToList();
            }
            set
            {
                lock (_lock)
                {
                    // return color to old selection
                    if (_selectedObjects != null && _selectedObjects.Count > 0)
                    {
                        foreach (var so in _selectedObjects)
                        {
                            if (so != null && so.Annotation != null)
                            {
                                // Restores each previously selected object's own AnnotationBorder
                                // color before the new selection is painted red.
                                so.Annotation.BorderColor = so.AnnotationBorder;
                            }
                        }
                    }

                    // set new objects
                    _selectedObjects = value;

                    // set color on new selection
                    if (_selectedObjects != null && _selectedObjects.Count > 0)
                    {
                        // al styled selection colors
                        foreach (var so in _selectedObjects)
                        {
                            if (so != null && so.Annotation != null)
                            {
                                so.Annotation.BorderColor = Color.Red;
                            }
                        }
                    }
                    OnSelectedObjectsChanged();
                }
            }
        }

        public static void RemoveObject(BaseMeasurementObject obj)
        {
            lock (_lock)
            {
                if (obj != null)
                {
                    // The object is disposed even when it is not in Objects. Removing a
                    // CalibObject records no undo step.
                    obj.Dispose();
                    if (Objects.Contains(obj))
                    {
                        Objects.Remove(obj);
                    }
                    if (!(obj is CalibObject))
                        SaveToStack();
                }
            }
        }

        /// <summary>
        /// Shared by the Create methods and LoadObjects. The same object is returned so callers can
        /// cast it to the concrete type.
        /// </summary>
        private static BaseMeasurementObject AddObject(BaseMeasurementObject obj)
        {
            lock (_lock)
            {
                Objects.Add(obj);
                if (!(obj is CalibObject))
                    SaveToStack();
                return obj;
            }
        }

        public static void ClearAll()
        {
            lock (_lock)
            {
                // Every object is disposed before the list is emptied. The snapshot after it is
                // skipped while an undo or redo is reloading.
                foreach (var obj in Objects)
                    obj.Dispose();

                Objects.Clear();
                SaveToStack();
            }
        }

        /// <summary>
        /// Tests objects in list order and returns the first hit, so the earlier-added object wins
        /// where shapes overlap. PickedObject is reset to null when nothing is hit.
        /// </summary>
        public static BaseMeasurementObject pickObject(float x, float y, bool linePick = false)
        {
            PickedObject = null;
            foreach (BaseMeasurementObject o in Objects)
            {
                if (o.checkMouseOver(x, y, linePick))
                {
                    PickedObject = o;
                    return o;
                }
            }
            return null;
        }

        public static void UpdateLayout()
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                {
                    var p = obj.AnnotationDataPoint;
                    var dp = new PointF(p.X, obj.AnnotationDataPoint.Y);
                    // Each annotation is placed at its object's data point mapped into mouse
                    // coordinates, then FixAnnotationLocation adjusts it.
                    obj.Annotation.Location = MousePointFromDataPoint(dp).Round();
                    obj.FixAnnotationLocation();
                }
            }
        }

        public static void RotateLeft()
        {
            lock (_lock)
            {
                // Applies to every object under the lock; no undo snapshot is taken here or in the
                // other rotate and flip methods.
                foreach (var obj in Objects)
                    obj.RotateLeft();
            }
        }

        public static void RotateRight()
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                    obj.RotateRight();
            }
        }

        public static void FlipHorizontal()
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                    obj.FlipHorizontal();
            }
        }
        public static void FlipVertical()
        {
            lock (_lock)
            {
                foreach (var obj in Objects)
                    obj.FlipVertical();
            }
        }

        #region shape creation
        public static AnnotationObject CreateAnnotationObject(PointF p)
        {
            return AddObject(new AnnotationObject(p)) as AnnotationObject;
        }

        /// <summary>
        /// Calibration objects go into Objects like any other, but AddObject takes no undo snapshot
        /// for them.
        /// </summary>
        public static CalibObject CreateCalibObject(PointF start, PointF end)
        {
            return AddObject(new CalibObject(start, end)) as CalibObject;
        }

        public static LineObject CreateLineObject(PointF start, PointF end)
        {
            return AddObject(new LineObject(start, end)) as LineObject;
        }

        public static ArrowObject CreateArrowObject(PointF start, PointF end)
        {
            return AddObject(new ArrowObject(start, end)) as ArrowObject;
        }

        public static PolygonObject CreatePolygonObject(params PointF[] list)
        {
            return AddObject(new PolygonObject(list)) as PolygonObject;
        }

        public static MultilineObject CreateMultilineObject(params PointF[] list)
        {
            return AddObject(new MultilineObject(list)) as MultilineObject;
        }

        public static CircleObject CreateCircleObject(PointF p0, PointF p1)
        {
            return AddObject(new CircleObject(p0, p1)) as CircleObject;
        }

        public static AngularObject CreateAngularObject(PointF origin, PointF a, PointF b)
        {
            return AddObject(new AngularObject(origin, a, b)) as AngularObject;
        }
        #endregion // shape creation

        #region rendering
        // Overlay rendering (with pick eye)
        public static void RenderOverlay(IRenderer renderer)
        {
            // Objects draw in list order, so later-added objects appear above earlier ones.
            renderer.Alpha = 1.0f;
            lock (_lock)
            {
                foreach (BaseMeasurementObject o in Objects)
                {
                    o.RenderOverlay(renderer);
                }
            }
        }

        public static void RenderOverlay<T>(IRenderer renderer) where T : BaseMeasurementObject
        {
            renderer.Alpha = 1.0f;
            lock (_lock)
            {
                foreach (BaseMeasurementObject o in Objects)
                {
                    // The is test also matches subclasses of T.
                    if (o is T)
                        o.RenderOverlay(renderer);
                }
            }
        }
        #endregion // rendering

        #region save measurements to bitmap immage
        public static void RenderOverlayToBitmap(Bitmap image, Rectangle roi, bool drawAnnotations, bool drawScaling = true)
        {
            lock (_lock)
            {
                // translate all glyphs to the ROI origin
                using (var renderer = GDIRenderer.FromImage(image))
                {
                    // Objects draw through RenderPointFromDataPoint, so this swap puts data points
                    // into bitmap pixels relative to the ROI. With the ROI at (100,50), data point
                    // (130,80) lands at (30,30).
                    RenderPointFromDataPoint = f => new PointF(f.X - roi.X, f.Y - roi.Y);

                    foreach (BaseMeasurementObject o in Objects)
                    {
                        // Objects marked NonDestructive are left out of the bitmap, both as shapes
                        // and as labels.
                        if (o.NonDestructive)
                            continue;

                        o.RenderOverlay(renderer);
                    }

                    // Puts the live view mapping back before the labels, which use their own
                    // origin arithmetic.
                    RenderPointFromDataPoint = Transform.RenderPointFromDataPoint;


                    // translate origin for the annotation labels
                    // render annotations least so they are on top.
                    if (drawAnnotations)
                    {
                        foreach (BaseMeasurementObject o in Objects)
                        {
                            if (o.NonDestructive)
                                continue;

                            var ann = o.Annotation;
                            // Annotation locations are in window coordinates, so each is mapped
                            // back to data space and then shifted by the ROI like the shapes. The
                            // cast requires every annotation to be a MyLabel.
                            var pt = DataPointFromWindowPoint(new PointF(ann.Location.X, ann.Location.Y)).Round();

                            pt.X -= roi.X;
                            pt.Y -= roi.Y;

                            renderer.Origin = pt;
                            DrawLabel(renderer, (MyLabel)ann);
                        }
                    }
                }

                if (drawScaling)
                {
                    // The scale bar is drawn after the renderer is disposed, through its own
                    // Graphics on the same image.
                    DrawScaling(image);
                }
            }

        }

        static Font _scalingFont = null;
        private static void DrawScaling(Bitmap image)
        {
            using (Graphics gfx = Graphics.FromImage(image))
            {
                // calculate a nice value for the unit display
                float unit = 1;
                // Dpi is pixels per unit. The loops halve or double len and unit together until
                // len lies between 100 and 200 px. At Dpi 300 the value goes 150, 75, then back to
                // 150, so the bar is 150 px for 0.5 unit.
                float len = Dpi;
                while (len > 100)
                {
                    unit /= 2;
                    len /= 2;
                }
                while (len < 100)
                {
                    unit *= 2;
                    len *= 2;
                }

                int IW = image.Width;
                int IH = image.Height;

                // Box 42 px high with a 10 px margin. The bar, len px long, runs 10 px inside each
                // side, and the end ticks are 16 px tall.
                int cw = (int)len + 20;
                int ch = 42;
                // The box is anchored 10 px in from the image's bottom-right corner.
                int px = IW - cw - 10;
                int py = IH - ch - 10;

                gfx.FillRectangle(Brushes.White, new Rectangle(px, py, cw, ch));
                gfx.DrawRectangle(Pens.Black, new Rectangle(px - 1, py - 1, cw + 1, ch + 1));

                gfx.FillRectangle(Brushes.Black, new Rectangle(px + 10, py + 27, cw - 20, 2));
                gfx.FillRectangle(Brushes.Black, new Rectangle(px + 10, py + 20, 2, 16));
                gfx.FillRectangle(Brushes.Black, new Rectangle(px + cw - 10, py + 20, 2, 16));

                // Reads SelectedConfiguration.Unit, so a configuration must be selected before a
                // bitmap is saved with drawScaling.
                string msg = unit.ToString() + " " + UnitsNet.Length.GetAbbreviation(Config.SelectedConfiguration.Unit);

                if (_scalingFont == null)
                {
                    // The font is created once and reused for every later scale bar.
                    _scalingFont = new Font("arial", 12, FontStyle.Regular);
                }

                var size = gfx.MeasureString(msg, _scalingFont);
                gfx.DrawString(msg, _scalingFont, Brushes.Black, new PointF(px + cw / 2 - size.Width / 2, py + 5));
            }
        }

        #endregion // save to bitmap


        #region gadget rendering
        /// <summary>
        /// Resets blending, scaling and rotation so the background is drawn axis-aligned at the
        /// renderer's origin, whatever the previous draw left behind.
        /// </summary>
        public static void DrawGadgetBackground(MyGadget g, IRenderer renderer)
        {
            renderer.Blending = BlendMode.Alpha;
            renderer.Scaling = new SizeF(1f, 1f);
            renderer.Rotation = 0f;

            // The drawn area is the gadget Size plus all four paddings.
            Size s = new Size(g.Size.Width + g.Padding.Left + g.Padding.Right, g.Size.Height + g.Padding.Top + g.Padding.Bottom);

            if (g.BorderEnabled)
            {
                // Color alpha is scaled by the gadget Alpha. For example A=128 with Alpha 0.5
                // gives about 0.25.
                renderer.Alpha = ((float)g.BorderColor.A / 255) * g.Alpha;
                renderer.Color = g.BorderColor;
                renderer.LineWidth = g.BorderWidth;

                // The border is offset by BorderWidth so it sits outside the background rectangle
                // rather than under it.
                renderer.DrawRectangle(new RectangleF(-g.BorderWidth, -g.BorderWidth, s.Width + g.BorderWidth * 2 - 1, s.Height + g.BorderWidth * 2 - 1));
                renderer.LineWidth = 1;
            }

            renderer.Alpha = ((float)g.BackColor.A / 255) * g.Alpha;
            renderer.Color = g.BackColor;
            renderer.DrawFilledRectangle(0f, 0f, s.Width, s.Height);
        }

        private static void DrawLabel(IRenderer renderer, MyLabel label)
        {
            // do not draw if not visible
            if (!label.Visible)
                return;

            // update text from source
            if (label.DataSource != null)
            {
                // When a DataSource is set, its ToString replaces Text on every draw, so a manual
                // Text is overwritten.
                label.Text = label.DataSource.ToString();
            }

            // setup
            var font = new GDIFont(label.Font);

            // measure text
            var lines = label.Text.Split('\n');
            // The query is deferred: Count, Max, Sum and the draw loop each enumerate it again,
            // and every pass measures every line.
            var lineSizes = lines.Select(line => new
            {
                Text = line,
                Width = renderer.MeasureString(line, font).Width,
                Height = renderer.MeasureString(line, font).Height
            });
            // LineSpacing stretches the block only for two or more lines. Two 20 px lines at
            // spacing 1.5 give a text height of 60.
            var height_factor = lineSizes.Count() > 1 ? label.LineSpacing : 1f;
            var line_width = lineSizes.Max(li => li.Width);
            var line_height = lineSizes.Sum(li => li.Height);
            var textSize = new SizeF(line_width, line_height * height_factor);

            // assign autosize
            if (label.AutoSize)
            {
                // AutoSize adds 10 px of width and 5 px of height around the measured text.
                label.Size = new Size((int)textSize.Width + 10, (int)textSize.Height + 5);
            }

            // background
            DrawGadgetBackground(label, renderer);


            // colors
            renderer.Alpha = ((float)label.Color.A / 255) * label.Alpha;
            renderer.Color = label.Color;

            // initial sensible text height, will be updated on first iteration.
            float ty = 0;

            // depending on the text alignment we need different starting positions.
            switch (label.TextAlign)
            {
                case System.Drawing.ContentAlignment.TopLeft:
                case System.Drawing.ContentAlignment.TopCenter:
                case System.Drawing.ContentAlignment.TopRight:
                    ty = label.Padding.Top;
                    break;
                case System.Drawing.ContentAlignment.MiddleLeft:
                case System.Drawing.ContentAlignment.MiddleCenter:
                case System.Drawing.ContentAlignment.MiddleRight:
                    // Centers the block in the label height. Height 40, top padding 4 and text
                    // height 20 give 22 - 10 = 12.
                    ty = (label.Size.Height + label.Padding.Top) / 2 - textSize.Height / 2;
                    break;
                case System.Drawing.ContentAlignment.BottomLeft:
                case System.Drawing.ContentAlignment.BottomCenter:
                case System.Drawing.ContentAlignment.BottomRight:
                    ty = label.Size.Height + label.Padding.Top - textSize.Height;
                    break;
                default:
                    break;
            }
            // draw each line seperately, so we get the text alignment right.
            foreach (var lw in lineSizes)
            {
                float tx = 0f;

                // determine text x coordinate
                switch (label.TextAlign)
                {
                    case System.Drawing.ContentAlignment.TopLeft:
                    case System.Drawing.ContentAlignment.MiddleLeft:
                    case System.Drawing.ContentAlignment.BottomLeft:
                        tx = label.Padding.Left;
                        break;
                    case System.Drawing.ContentAlignment.TopRight:
                    case System.Drawing.ContentAlignment.MiddleRight:
                    case System.Drawing.ContentAlignment.BottomRight:
                        // Right and center alignment work per line, so lines of different widths
                        // each line up on their own.
                        tx = label.Size.Width - label.Padding.Left - lw.Width;
                        break;
                    case System.Drawing.ContentAlignment.TopCenter:
                    case System.Drawing.ContentAlignment.MiddleCenter:
                    case System.Drawing.ContentAlignment.BottomCenter:
                        tx = (label.Size.Width - label.Padding.Left) / 2 - lw.Width / 2;
                        break;
                    default:
                        break;
                }

                // here we draw the line
                renderer.DrawText(lw.Text, tx, ty, font);

                // update height for next line
                ty += lw.Height * label.LineSpacing;
            }

        }
        #endregion // gadget rendering



        #region configuration
        private static void LoadDefaultConfiguration()
        {
            // Adds a built-in entry to the current Config, then selects the first entry. That is
            // the added one only when Config held none before.
            Config.AddConfiguration(new Configuration.Config()
            {
                Name = "Microscope 1",
                DotsPerUnit = 221.71f,
                Unit = LengthUnit.Micrometer
            });
            Config.SelectedConfiguration = Config.Configurations.First();
        }

        public static void LoadConfiguration(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // A loaded file replaces Config outright and its first entry becomes selected.
                    // An empty list makes First throw, which falls through to the defaults.
                    Config = DeserializeFromXML(Config.GetType(), path) as Configuration;
                    Config.SelectedConfiguration = Config.Configurations.First();
                }
                else
                {
                    LoadDefaultConfiguration();
                }
            }
            catch
            {
                LoadDefaultConfiguration();
            }
        }

        public static void LoadAppearanceSettings(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // A missing or unreadable file leaves the current Appearance in place.
                    Appearance = DeserializeFromXML(Appearance.GetType(), path) as OverlayAppearance;
                }
            }
            catch
            { }

        }

        public static void SaveConfiguration(string path)
        {
            try
            {
                // Failures are swallowed with no log, unlike SaveAppearanceSettings below.
                SerializeToXML(Config.GetType(), Config, path);
            }
            catch
            { }
        }

        public static void SaveAppearanceSettings(string path)
        {
            try
            {
                SerializeToXML(Appearance.GetType(), Appearance, path);
            }
            catch (Exception x)
            {
                Log.WriteException(x);
            }
        }

        private static void SerializeToXML(Type t, object obj, string filename)
        {
            // Uses the runtime type given by the caller. StreamWriter creates or overwrites the
            // file.
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(t);
            StreamWriter w = new StreamWriter(filename);
            s.Serialize(w, obj);
            w.Close();
        }

        private static object DeserializeFromXML(Type t, string filename)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(t);
            StreamReader r = new StreamReader(filename);
            object obj = s.Deserialize(r);
            r.Close();

            return obj;
        }
        #endregion

        #region save and load
        public static void SaveObjects(string filename)
        {
            try
            {
                using (FileStream fs = File.Create(filename))
                {
                    SaveObjects(fs);
                }
            }
            catch
            {
                // Any failure, in File.Create or in an object's WriteXml, shows a message box
                // instead of throwing.
                System.Windows.Forms.MessageBox.Show("Failed to save objects to file.");
            }
        }

        /// <summary>
        /// Layout is Objects &gt; Object &gt; Type, with the full type name first and each object's
        /// own XML after it. LoadObjects relies on that order. The same writer produces both object
        /// files and undo snapshots.
        /// </summary>
        public static void SaveObjects(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "  ";
            settings.NewLineChars = "\r\n";
            settings.NewLineHandling = NewLineHandling.Replace;

            // CloseOutput stays at its default of false, so closing the writer flushes output but
            // leaves the caller's stream open.
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {

                w.WriteStartDocument();
                w.WriteStartElement("Objects");

                foreach (var o in Objects)
                {
                    w.WriteStartElement("Object");
                    w.WriteElementString("Type", o.GetType().ToString());
                    o.WriteXml(w);
                    w.WriteEndElement();
                }

                w.WriteEndElement();
                w.WriteEndDocument();

                w.Close();
            }
        }

        private static void LoadObjects(Stream stream)
        {
            // always clear first
            Measurement.ClearAll();
            using (XmlReader r = XmlReader.Create(stream))
            {
                r.ReadStartElement("Objects");
                while (r.IsStartElement())
                {
                    r.ReadStartElement();
                    try
                    {
                        string typeName = r.ReadElementString();

                        // The type must be in this assembly and have a public parameterless
                        // constructor. An unknown name gives null, and that object's remaining
                        // child elements are skipped.
                        var obj = (BaseMeasurementObject)System.Reflection.Assembly.GetExecutingAssembly().CreateInstance(typeName);
                        if (obj != null)
                        {
                            obj.ReadXml(r);
                            AddObject(obj);
                        }
                        else
                        {
                            while (r.IsStartElement()) r.Skip();
                        }
                    }
                    catch
                    {
                        // Any failure while reading one object is rethrown as FileLoadException,
                        // which the file overload turns into a message box.
                        throw new System.IO.FileLoadException();
                    }
                    r.ReadEndElement();
                }
                r.Close();
            }
        }

        public static void LoadObjects(string filename)
        {
            try
            {

                // FileMode.Open throws on a missing file, and the catch below reports that as a
                // failed load.
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    LoadObjects(fs);
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Failed to load objects from file.");
            }
        }
        #endregion

    }//class

}
