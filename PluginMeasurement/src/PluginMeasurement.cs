/*
 * Adds a measurement tab to the host's ribbon and draws measuring tools over the live view. The
 * constructor sets up Measurement, loads configuration and appearance, and builds the menu and
 * overlay labels; OnLoad then hooks host, keyboard and mouse events. Mouse events pass through the
 * selected tool into _dropPoints and then into objects kept by Measurement, and
 * LiveView_RenderOverlay draws tools, objects, the snap cursor and the scale bar on each overlay
 * render. Camera frames feed the snap-to-edge search while Shift is held; that search shares
 * _snapToEdgeImage and its result under _snapToEdgeLock. Before a video format or device change,
 * object positions are stored relative to DataSize and restored after it, and view turns and
 * mirrors are replayed on the objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using GraphicsGui;
using BRARERIX.Image;
using System.IO;
using UnitsNet;
using UnitsNet.Units;

namespace PluginMeasurement
{
    /// <summary>
    /// Besides the plugin hooks, it implements the view-transform mapping between live-view window
    /// pixels and data coordinates, which are frame pixels as turned and mirrored for the view (see
    /// DataSize and ViewPointFromFramePoint).
    /// </summary>
    public class PluginMeasurement : PluginInterface.Plugin, IViewTransform
    {
        /// <summary>
        /// Degrees per radian, 180/π; getAngle uses it to turn Math.Atan2 results into degrees.
        /// </summary>
        const float RAD_TO_DEG = 57.29578f;

        /// <summary>
        /// Built on first read from the host's program folder and cached in the static CONFIG_FILE,
        /// so later reads return the same path.
        /// </summary>
        public string ConfigFileName
        {
            get
            {
                if(CONFIG_FILE == string.Empty)
                {
                    CONFIG_FILE = Path.Combine(Context.ProgramPath, "measurement.xml");
                }

                return CONFIG_FILE;
            }
        }

        /// <summary>
        /// Same lazy pattern as ConfigFileName, cached in APPEARANCE_FILE; the constructor loads
        /// from this file and OnClose saves to it.
        /// </summary>
        public string AppearanceFilename
        {
            get
            {
                if(APPEARANCE_FILE == string.Empty)
                {
                    APPEARANCE_FILE = Path.Combine(Context.ProgramPath, "measurement_annotations.xml");
                }

                return APPEARANCE_FILE;
            }
        }

        /// <summary>
        /// Reported to the host in dots per inch. Dots per unit stored in another length unit are
        /// divided by that unit's size in inches: 10 dots per millimetre, with 1 mm being 0.03937
        /// in, gives 10 / 0.03937 ≈ 254 DPI.
        /// </summary>
        [PluginInterface.ExternalValue()]
        public float CurrentDPI
        {
            get
            {
                if (Measurement.Config.SelectedConfiguration != null && Measurement.Config.SelectedConfiguration.DotsPerUnit > 0)
                {
                    if(Measurement.Config.SelectedConfiguration.Unit == LengthUnit.Inch)
                    {
                        return Measurement.Config.SelectedConfiguration.DotsPerUnit;
                    }
                    else
                    {
                        float dpu = Measurement.Config.SelectedConfiguration.DotsPerUnit;
                        return dpu / (float)Length.From(1, Measurement.Config.SelectedConfiguration.Unit).As(LengthUnit.Inch);
                    }
                }
                else
                {
                    // Reached with no configuration, which gives 0, or with a DotsPerUnit that is
                    // not above 0, which is passed through unconverted.
                    return Measurement.Config.SelectedConfiguration?.DotsPerUnit ?? 0;
                }
            }
        }

        /// <summary>
        /// Reports "Inch" whenever the selected configuration is missing or has no positive
        /// DotsPerUnit.
        /// </summary>
        [PluginInterface.ExternalValue()]
        public string CurrentUnit
        {
            get
            {
                if (Measurement.Config.SelectedConfiguration != null && Measurement.Config.SelectedConfiguration.DotsPerUnit > 0)
                {
                    return Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
                }
                else
                {
                    return "Inch";
                }
            }
        }

        /// <summary>
        /// Raw calibration in the configuration's own unit, unlike CurrentDPI; 0 stands for no
        /// usable calibration.
        /// </summary>
        [PluginInterface.ExternalValue()]
        public float CurrentDotsPerUnit
        {
            get
            {
                if (Measurement.Config.SelectedConfiguration != null && Measurement.Config.SelectedConfiguration.DotsPerUnit > 0)
                {
                    return Measurement.Config.SelectedConfiguration.DotsPerUnit;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Pairs a display name with a LengthUnit; ToString returns the name so list controls show
        /// it.
        /// </summary>
        public class UnitItem
        {
            public string Name { get; set; }
            public LengthUnit Unit { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }
        /// <summary>
        /// Points placed so far by the active tool, in data coordinates rounded to whole pixels;
        /// cleared when an object is created or the tool changes.
        /// </summary>
        private List<Point> _dropPoints = new List<Point>();

        /// <summary>
        /// Measured-values window, created on demand by CreateDataViewDialog and disposed in
        /// OnClose.
        /// </summary>
        private DataView _dataView;

        private ToolType _selectedToolType = ToolType.Select;
        /// <summary>
        /// Ctrl state, copied from every live-view key down and up; it makes clicks and rubber
        /// bands add to the selection and gates Ctrl+Z and Ctrl+Y.
        /// </summary>
        private volatile bool _multiSelectEnabled;
        /// <summary>
        /// Set when a valid device is reported and cleared on DeviceLost; LiveView_TransformChanged
        /// does nothing while it is false.
        /// </summary>
        private volatile bool _deviceInitialized;
        /// <summary>
        /// Last live-view angle and mirror flags already applied to the objects;
        /// LiveView_TransformChanged compares the host's current values with these to replay only
        /// the difference.
        /// </summary>
        private volatile int _viewAngle;
        private volatile bool _hFlip;
        private volatile bool _vFlip;

        /// <summary>
        /// Last mouse position in live-view window pixels, read by the snap search, the cursor
        /// logic and the drag logic.
        /// </summary>
        private Point _mousePosition = Point.Empty;
        /// <summary>
        /// Whether _mousePosition lies inside ViewRectangle; clicks outside it are ignored and
        /// drawing tools show the No cursor there.
        /// </summary>
        private volatile bool _mousePositionValid = true;

        /// <summary>
        /// Visibility switches bound to the Text Annotations, Scaling and Overlay check boxes.
        /// </summary>
        private volatile bool _annotationsVisible = true;
        private volatile bool _scalingVisible = true;
        private volatile bool _showOverlay = true;
        /// <summary>
        /// Cleared between OnStoreRelativePositions and OnRestoreFromRelativeLocation, so nothing
        /// is drawn while the frame size changes.
        /// </summary>
        private volatile bool _overlayEnabled = true;

        private MyLabel _scalingLabel;
        private MyLabel _calibrationInfotext;
        private MyPanel _infoPanel;
        /// <summary>
        /// Button state between LiveView_MouseDown and LiveView_MouseUp; _mouseDownPoint is moved
        /// along during a drag so each move applies only the latest step.
        /// </summary>
        private bool _mouseIsDown;
        private Point _mouseDownPoint;
        /// <summary>
        /// Set whenever a drag changes objects, so LiveView_MouseUp pushes a single undo entry for
        /// the whole drag.
        /// </summary>
        private volatile bool _objectsUpdated = false;

        /// <summary>
        /// Object under the mouse on the last move, used for the cursor and by the eraser.
        /// </summary>
        private BaseMeasurementObject _mouseOverObj;
        /// <summary>
        /// Object picked on mouse down for dragging; null in the Select tool starts a rubber-band
        /// selection instead.
        /// </summary>
        private BaseMeasurementObject _mouseDownObj;
        /// <summary>
        /// Object found by the other pick call on mouse down; when set, a drag reshapes it through
        /// Update instead of moving the selection.
        /// </summary>
        private BaseMeasurementObject _mousePickObj;

        /// <summary>
        /// True while the calibration dialog is open; it limits dragging to CalibObject instances
        /// and replaces the normal drawing.
        /// </summary>
        private volatile bool _calibrationIsRunning;
        /// <summary>
        /// Calibration end points kept as fractions of DataSize, so a reopened dialog places the
        /// line at the same relative spot after a size change.
        /// </summary>
        private PointF _calibPoint0;
        private PointF _calibPoint1;
        /// <summary>
        /// Length last confirmed in the calibration dialog, handed to the next dialog as its start
        /// value.
        /// </summary>
        private float _lastCalibLength = 100f;
        /// <summary>
        /// False until one calibration is confirmed; until then the calibration line starts at 10%
        /// and 90% of the width, halfway down.
        /// </summary>
        private bool _calibDefaultsInitialized;

        private ObjectPropertiesDialog _objPropertiesDlg;

        /// <summary>
        /// Grey Y800 copy of the latest camera frame, written by UpdateSnapToEdgeImage and read by
        /// UpdateSnapToEdgeLocation, both under _snapToEdgeLock.
        /// </summary>
        private ImageDescriptor _snapToEdgeImage;

        /// <summary>
        /// Shift state; while set, frames are copied and searched for the edge point nearest the
        /// mouse.
        /// </summary>
        private volatile bool _snapToEdgeEnabled;
        private object _snapToEdgeLock = new object();
        /// <summary>
        /// Added to _snapToEdgePoint wherever that point is used; the search leaves it at zero
        /// because the point is already in view coordinates.
        /// </summary>
        private Point _snapToEdgeOffset;
        /// <summary>
        /// Nearest edge point in view coordinates, or a negative X when the last search found no
        /// line.
        /// </summary>
        private PointF _snapToEdgePoint;
        /// <summary>
        /// All lines found by the last search, stored together with the point under the same lock.
        /// </summary>
        private List<Line> _snapToEdgeLines;

        /// <summary>
        /// Temporary line used for calibration; it is removed again when the calibration dialog
        /// closes.
        /// </summary>
        private CalibObject _calibrationObject;
        private CalibrationDialog _calibDialog;
        /// <summary>
        /// Rubber-band rectangle in window pixels while dragging in the Select tool; width and
        /// height may be negative until FixSelectionRectangle runs.
        /// </summary>
        Rectangle SelectionRect = Rectangle.Empty;
        volatile bool SelectionRectEnabled = false;
        /// <summary>
        /// Taken by UpdateObject around each move or reshape of objects.
        /// </summary>
        private object _lockObjects = new object();
        private PluginInterface.IMenuButton _cmdUndo;
        private PluginInterface.IMenuButton _cmdRedo;
        private PluginInterface.IMenuButton _cmdSelect;
        private PluginInterface.IMenuButton _cmdCalibration;
        private PluginInterface.IMenuButton _cmdLine;
        private PluginInterface.IMenuButton _cmdMultiline;
        private PluginInterface.IMenuButton _cmdPolygon;
        private PluginInterface.IMenuButton _cmdCircle;
        private PluginInterface.IMenuButton _cmdAngle;
        private PluginInterface.IMenuButton _cmdArrow;
        private PluginInterface.IMenuButton _cmdAnnotation;
        private PluginInterface.IMenuButton _cmdEraser;

        private PluginInterface.IMenuButton _cmdLoadObjects;
        private PluginInterface.IMenuButton _cmdSaveObjects;
        private PluginInterface.IMenuButton _cmdClearObjects;
        private PluginInterface.IMenuButton _cmdConfigurations;
        private PluginInterface.IMenuButton _cmdAppearance;
        private PluginInterface.IMenuButton _cmdShowDialog;
        private PluginInterface.IMenuButton _cmdExportCSV;
        private PluginInterface.IMenuButton _cmdObjProperties;
        private PluginInterface.IMenuComboBox _cboConfigurations;
        private PluginInterface.IMenuComboBox _cboMeasurementUnit;
        private PluginInterface.IMenuCheckBox _chkScale;
        private PluginInterface.IMenuCheckBox _chkOverlay;
        private PluginInterface.IMenuCheckBox _chkText;
        /// <summary>
        /// Every button made by CreateToolButton, with its ToolType in Tag; the SelectedToolType
        /// setter checks only the one whose Tag matches.
        /// </summary>
        private List<PluginInterface.IMenuButton> _toolButtons = new List<PluginInterface.IMenuButton>();

        /// <summary>
        /// Passes this plugin to Measurement.Init, loads both settings files and subscribes to undo
        /// and selection changes before building the ribbon and the overlay labels.
        /// </summary>
        public PluginMeasurement(PluginInterface.IPluginContext ctx) : base(ctx)
        {
            Measurement.Init(this, 300);
            Measurement.LoadConfiguration(ConfigFileName);
            Measurement.LoadAppearanceSettings(AppearanceFilename);
            Measurement.UndoRedoStackChanged += Measurement_UndoRedoStackChanged;
            Measurement.SelectedObjectsChanged += Measurement_SelectedObjectsChanged;
            InitializeComponent();
            InitializeOverlay();
        }

        /// <summary>
        /// Reuses the properties dialog while it still exists; a closed one is replaced by a new
        /// one built on the current selection.
        /// </summary>
        private void _cmdObjProperties_Click(object sender, EventArgs e)
        {
            if (_objPropertiesDlg == null || !_objPropertiesDlg.Created)
            {
                _objPropertiesDlg = new ObjectPropertiesDialog(Measurement.SelectedObjects);
                _objPropertiesDlg.Show(Context.MainForm);
            }
            _objPropertiesDlg.Focus();
        }

        /// <summary>
        /// Keeps an open properties dialog in step with the selection; nothing happens while it is
        /// closed.
        /// </summary>
        private void Measurement_SelectedObjectsChanged(object sender, EventArgs e)
        {
            if (_objPropertiesDlg != null && _objPropertiesDlg.Created)
            {
                _objPropertiesDlg.SelectedObjects = Measurement.SelectedObjects;
                _objPropertiesDlg.Update();
            }
        }

        /// <summary>
        /// Hooks the host's live-view, device and keyboard events and the plugin's mouse events;
        /// the ribbon stays disabled until Context_DeviceChanged reports a valid device.
        /// </summary>
        public override void OnLoad()
        {
            Context.LiveViewRenderOverlay += LiveView_RenderOverlay;
            Context.LiveViewTransformChanged += LiveView_TransformChanged;
            Context.LiveViewKeyDown += LiveView_KeyDown;
            Context.DeviceChanged += Context_DeviceChanged;
            Context.DeviceChange += Context_DeviceChange;
            Context.LiveViewKeyDown += Context_LiveViewKeyDown;
            Context.LiveViewKeyUp += Context_LiveViewKeyUp;

            LiveViewMouseMove += LiveView_MouseMove;
            LiveViewMouseDown += LiveView_MouseDown;
            LiveViewMouseUp += LiveView_MouseUp;
            LiveViewMouseClick += LiveView_MouseClick;

            // Starts from the host's current transform, so only later changes are replayed on the
            // objects.
            _viewAngle = (int)Context.LiveViewAngle;
            _hFlip = Context.LiveViewHFlip;
            _vFlip = Context.LiveViewVFlip;

            UpdateConfigurationComboBox();

            RibbonUiEnabled = false;
        }

        #region SnapToEdge
        /// <summary>
        /// Copies the frame as Y800 into the reused _snapToEdgeImage, and only while snapping is
        /// on, so no frame is copied otherwise.
        /// </summary>
        private void UpdateSnapToEdgeImage(ImageDescriptor img)
        {
            if(!_snapToEdgeEnabled)
            {
                return;
            }

            lock (_snapToEdgeLock)
            {
                ImageDescriptor.CreateCopy(ImageType.Y800, img, ref _snapToEdgeImage, false);
            }
        }

        /// <summary>
        /// Searches a window of up to 128 pixels each way around the mouse in the latest frame for
        /// straight lines, and stores the point on the nearest line closest to the mouse. Any
        /// exception is logged and the previous result stays.
        /// </summary>
        private void UpdateSnapToEdgeLocation()
        {
            if (!_snapToEdgeEnabled)
            {
                return;
            }

            lock (_snapToEdgeLock)
            {
                try
                {
                    if (_snapToEdgeImage == null)
                    {
                        return;
                    }

                    using (ImageData imageData = _snapToEdgeImage.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadOnly, false))
                    {
                        // Clamps the mouse to the live-view area before mapping it into view and
                        // then unturned frame coordinates, so the search window starts from a
                        // point on the image.
                        var dataPoint = FramePointFromViewPoint(DataPointFromWindowPoint(new Point(Math.Max(0, Math.Min(Context.LiveViewSize.Width, _mousePosition.X)), Math.Max(0, Math.Min(Context.LiveViewSize.Height, _mousePosition.Y)))));

                        // Half-size of the search window; the yellow circle in
                        // LiveView_RenderOverlay uses the same 128.
                        int width = 128;
                        int height = 128;

                        int bufferWidth = width * 2 + 1;
                        int bufferHeight = height * 2 + 1;

                        int offsetX = (int)dataPoint.X;
                        int offsetY = (int)dataPoint.Y;

                        // Clipped to the frame: with the mouse at frame point (50, 300) in a
                        // 1920×1080 frame, startX is 0, startY 172, endX 178 and endY 428.
                        int startX = Math.Max(0, offsetX - width);

                        int startY = Math.Max(0, offsetY - height);

                        int endX = Math.Min(Context.Device.VideoFormatCurrent.Width - 1, offsetX + width);
                        int endY = Math.Min(Context.Device.VideoFormatCurrent.Height - 1, offsetY + height);

                        // The sizes end - start replace the 257-pixel values above; in the example
                        // they are 178 by 256, so the window covers start up to end - 1.
                        bufferWidth = endX - startX;
                        bufferHeight = endY - startY;

                        // A window with no width or no height is skipped and the previous result
                        // stays.
                        if (bufferWidth * bufferHeight > 0)
                        {

                            byte[] buffer = new byte[bufferWidth * bufferHeight];
                            unsafe
                            {
                                byte* source = imageData.BytePtr;
                                // Copies the window row by row into a tightly packed buffer,
                                // stepping through the source by its Stride.
                                for (int y = 0; y < bufferHeight; ++y)
                                {
                                    if (startY + y <= Context.Device.VideoFormatCurrent.Height - 1)
                                    {
                                        for (int x = 0; x < bufferWidth; ++x)
                                        {
                                            if (startX + x <= Context.Device.VideoFormatCurrent.Width - 1)
                                            {
                                                buffer[x + y * bufferWidth] = source[startX + x + (startY + y) * imageData.Stride];
                                            }
                                        }
                                    }
                                }

                                // The buffer is pinned so its address stays valid while
                                // DetectLines reads it through the adapted descriptor.
                                fixed (byte* b = &buffer[0])
                                {
                                    var roi = ImageDescriptor.Adapt((IntPtr)b, bufferWidth, bufferHeight, ImageType.Y800);

                                    var lines = LineDetection.DetectLines(roi);

                                    // Starts far above any distance inside the window so the first
                                    // line always becomes the candidate; (-1, -1) marks no line
                                    // found.
                                    float dist = 100000000f;
                                    PointF nearestPoint = new PointF(-1, -1);
                                    // The buffer-local mouse position, which a window clipped at
                                    // the top or left moves off (width, height).
                                    PointF mouse = new PointF(offsetX - startX, offsetY - startY);
                                    foreach (var line in lines)
                                    {
                                        // Point on this line for the mouse position, from
                                        // linePointIntersection; the smallest distance wins and
                                        // ties keep the earlier line.
                                        PointF linePoint = line.linePointIntersection(mouse.X, mouse.Y);
                                        float pointDist = Extensions.Distance(linePoint, mouse);
                                        if (pointDist < dist)
                                        {
                                            dist = pointDist;
                                            nearestPoint = linePoint;
                                        }
                                    }

                                    bool lockTaken = false;
                                    try
                                    {
                                        // Monitor locks are re-entrant, so entering
                                        // _snapToEdgeLock again on the thread already inside the
                                        // outer lock succeeds at once.
                                        Monitor.Enter(_snapToEdgeLock, ref lockTaken);
                                        _snapToEdgeLines = new List<Line>(lines);
                                        // Buffer coordinates plus the window's start give frame
                                        // coordinates. A found point is mapped from there into the
                                        // view coordinates LiveView_MouseClick and the green cross
                                        // use, so the offset they add back is then zero.
                                        _snapToEdgePoint = nearestPoint.X < 0 ? nearestPoint : ViewPointFromFramePoint(new PointF(startX + nearestPoint.X, startY + nearestPoint.Y));
                                        _snapToEdgeOffset = Point.Empty;
                                    }
                                    finally
                                    {
                                        if (lockTaken)
                                        {
                                            Monitor.Exit(_snapToEdgeLock);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Util.Log.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Gives a clockwise bearing in 0 to 360 degrees with 0 pointing up on screen: dy 0, dx 1
        /// gives (0 + 450) mod 360 = 90, and dy -1, dx 0 gives (-90 + 450) mod 360 = 0.
        /// </summary>
        private float getAngle(float dy, float dx)
        {
            return ((((float)Math.Atan2(dy, dx)) * RAD_TO_DEG) + 450f) % 360f;
        }
        #endregion SnapToEdge

        #region ImageFileInfo
        /// <summary>
        /// Each camera frame first refreshes the snap image and then reruns the search, so the snap
        /// point follows the picture even while the mouse is still.
        /// </summary>
        void Device_ImageReady(object sender, ImageSource.ImageReadyEventArgs e)
        {
            UpdateSnapToEdgeImage(e.ImageDescriptor);
            UpdateSnapToEdgeLocation();
        }

        #endregion ImageFileInfo

        /// <summary>
        /// Mirrors Measurement's undo and redo availability onto the two edit buttons.
        /// </summary>
        void Measurement_UndoRedoStackChanged(object sender, EventArgs e)
        {
            _cmdUndo.Enabled = Measurement.UndoEnabled;
            _cmdRedo.Enabled = Measurement.RedoEnabled;
        }

        /// <summary>
        /// Write-only switch that enables or disables the whole measurement ribbon tab.
        /// </summary>
        private bool RibbonUiEnabled
        {
            set
            {
                Context.SetMenuEnabled(MENU.Tab, value);
            }
        }

        /// <summary>
        /// Places objects back from the positions stored by OnStoreRelativePositions against the
        /// new DataSize, then lets the overlay draw again.
        /// </summary>
        private void OnRestoreFromRelativeLocation()
        {
            Measurement.RestoreFromRelativeLocation(DataSize);
            _overlayEnabled = true;
        }

        /// <summary>
        /// Called before a video format or device change. It hides annotations and stops overlay
        /// drawing, and saves object positions relative to the current data size.
        /// OnRestoreFromRelativeLocation undoes both after the change.
        /// </summary>
        private void OnStoreRelativePositions()
        {
            foreach (var obj in Measurement.Objects)
            {
                obj.Annotation.Visible = false;
            }

            _overlayEnabled = false;
            Measurement.StoreRelativeLocation(DataSize);
            
        }

        /// <summary>
        /// Always true, telling the host that this plugin draws an overlay.
        /// </summary>
        public override bool HasOverlay
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Draws the objects into a bitmap only when the Overlay check box is on, passing the
        /// annotation and scale-bar switches along.
        /// </summary>
        public override void RenderOverlay(Bitmap image)
        {
            if (_showOverlay)
            {
                Measurement.RenderOverlayToBitmap(image, new Rectangle(0, 0, 1, 1), _annotationsVisible, _scalingVisible);
            }
        }

        /// <summary>
        /// Settings are saved before ClearAll empties the objects; a failure is logged, and the
        /// data view is disposed either way.
        /// </summary>
        public override void OnClose()
        {
            try
            {
                Measurement.SaveConfiguration(ConfigFileName);
                Measurement.SaveAppearanceSettings(AppearanceFilename);
                Measurement.ClearAll();
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
            }

            if(_dataView != null && _dataView.Created)
            {
                _dataView.Dispose();
            }
        }

        /// <summary>
        /// Points the localisation manager at this plugin's resources and refreshes its localisable
        /// fields by type name.
        /// </summary>
        public override void SetLanguage(string lang)
        {
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            Util.LocalizationManager.UpdateFields(GetType().Name, this);
        }

        /// <summary>
        /// Gets or sets the selected mouse tool type.
        /// </summary>
        public ToolType SelectedToolType
        {
            get { return _selectedToolType; }
            // Only a real change runs: the matching button is checked, the others are unchecked,
            // and drop points are cleared. Choosing Calib opens the calibration dialog, which sets
            // Select inside this setter, so the tool ends up as Select while the dialog runs.
            set
            {
                if (_selectedToolType != value)
                {
                    _selectedToolType = value;

                    // Finds the button whose Tag holds the new tool; when none matches, every
                    // button ends unchecked.
                    var targetBtn = _toolButtons.OfType<PluginInterface.IMenuButton>().FirstOrDefault(i => i.Tag != null && (ToolType)i.Tag == value);
                    foreach (var button in _toolButtons)
                    {
                        button.Checked = button == targetBtn;
                    }

                    // The ribbon is disabled here and enabled again by the dialog's FormClosed
                    // handler.
                    if (value == ToolType.Calib)
                    {
                        RibbonUiEnabled = false;
                        ShowCalibrationDialog();
                    }
                    
                    if(_dropPoints != null && _dropPoints.Count > 0)
                        _dropPoints.Clear();
                }
            }
        }

        /// <summary>
        /// PropertyChanged fires after the change, so it restores. Device_PropertyChange (before
        /// the change) stores. Both must stay paired for VideoFormat (a new frame size).
        /// </summary>
        void Device_PropertyChanged(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            switch (e.PropertyID)
            {
                case ImageSource.PropertyID.VideoFormat:
                    OnRestoreFromRelativeLocation();
                    break;

                default:
                    break;
            }
        }

        void Device_PropertyChange(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            switch (e.PropertyID)
            {
                case ImageSource.PropertyID.VideoFormat:
                    OnStoreRelativePositions();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Called before the host switches devices; positions are stored only while the old device
        /// is valid.
        /// </summary>
        private void Context_DeviceChange(object sender, EventArgs e)
        {
            if (Context.Device != null && Context.Device.DeviceValid)
            {
                OnStoreRelativePositions();
            }
        }

        /// <summary>
        /// Releasing Ctrl or Shift clears multi-select or snapping, because both flags are copied
        /// from each key event's modifier state.
        /// </summary>
        void Context_LiveViewKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _multiSelectEnabled = e.Control;
            _snapToEdgeEnabled = e.Shift;
        }

        void Context_LiveViewKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _multiSelectEnabled = e.Control;
            _snapToEdgeEnabled = e.Shift;
            // Ctrl+Z is undo and Ctrl+Y is redo (the key code: Mono's KeyValue carries the modifiers).
            if (_multiSelectEnabled && e.KeyCode == Keys.Z)
            {
                Undo();
            }
            else if (_multiSelectEnabled && e.KeyCode == Keys.Y)
            {
                Redo();
            }
        }

        /// <summary>
        /// With a valid device, the ribbon is enabled, the before-change and after-change property
        /// events and the frame event are hooked, and stored positions are restored for the new
        /// frame size. Otherwise the ribbon is disabled.
        /// </summary>
        void Context_DeviceChanged(object sender, EventArgs e)
        {
            if (Context.Device != null && Context.Device.DeviceValid)
            {
                _deviceInitialized = true;

                RibbonUiEnabled = true;
                Context.Device.PropertyBeforeChange += Device_PropertyChange;
                Context.Device.PropertyChanged += Device_PropertyChanged;
                Context.Device.LiveStarted += (s, ee) =>
                {
                    RibbonUiEnabled = true;
                };
                // On DeviceLost, transform replay stops and every object is removed.
                Context.Device.DeviceLost += (s, ee) =>
                {
                    RibbonUiEnabled = false;
                    _deviceInitialized = false;
                    Measurement.ClearAll();
                };
                Context.Device.ImageReady += Device_ImageReady;
                
                // Pairs with the store done in Context_DeviceChange before the switch.
                OnRestoreFromRelativeLocation();
            }
            else
            {
                RibbonUiEnabled = false;
            }
        }

        private void _cmdRedo_Click(object sender, EventArgs e)
        {
            Redo();
        }

        private void _cmdUndo_Click(object sender, EventArgs e)
        {
            Undo();
        }

        private void _cmdAppearance_Click(object sender, EventArgs e)
        {
            ShowAppearanceDialog();
        }

        private void _cmdConfigurations_Click(object sender, EventArgs e)
        {
            ShowConfigurationsDialog();
        }

        private void _cmdClearObjects_Click(object sender, EventArgs e)
        {
            ClearAllObjects();
        }

        private void _chkOverlay_CheckedChanged(object sender, EventArgs e)
        {
            _showOverlay = _chkOverlay.Checked;
        }

        /// <summary>
        /// Converts the current calibration to the chosen unit; the item is cast straight to
        /// LengthUnit because the list holds enum values.
        /// </summary>
        private void _cboMeasurementUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            var unit = (LengthUnit)_cboMeasurementUnit.SelectedItem;
            SetMeasurementUnit(unit);
        }

        /// <summary>
        /// Looks the configuration up by its display name, so with duplicate names the first one
        /// wins, and then shows its unit in the unit list.
        /// </summary>
        private void _cboConfigurations_SelectedIndexChanged(object sender, EventArgs e)
        {
            Measurement.Config.SelectedConfiguration = Measurement.Config.Configurations.FirstOrDefault(config => config.Name == _cboConfigurations.SelectedItem.ToString());

            _cboMeasurementUnit.SelectedIndex = _cboMeasurementUnit.Items.OfType<LengthUnit>().ToList().FindIndex(u => u == Measurement.Config.SelectedConfiguration.Unit);
        }

        private void chkScale_CheckedChanged(object sender, EventArgs e)
        {
            _scalingVisible = _chkScale.Checked;
        }

        private void _chkText_CheckedChanged(object sender, EventArgs e)
        {
            _annotationsVisible = _chkText.Checked;
        }

        /// <summary>
        /// Exports only when objects exist; otherwise shows a localised message.
        /// </summary>
        private void _cmdExportCSV_Click(object sender, EventArgs e)
        {
            if(Measurement.Objects.Count > 0)
            {
                SaveCSV();
            }
            else
            {
                MessageBox.Show(Localization.PluginMeasurement_ExportFailed);
            }
        }

        private void _cmdLoadObjects_Click(object sender, EventArgs e)
        {
            LoadObjects();
        }

        private void _cmdSaveObjects_Click(object sender, EventArgs e)
        {
            SaveObjects();
        }

        private void _cmdShowDialog_Click(object sender, EventArgs e)
        {
            ShowDataViewDialog();
        }

        /// <summary>
        /// Delete and Backspace both remove the selection, or a focused annotation when nothing is
        /// selected.
        /// </summary>
        void LiveView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                case Keys.Back:
                    DeleteSelectedObject();
                    break;
            }
        }

        /// <summary>
        /// Replays host view changes on the objects. A turn difference of 90 degrees, such as 0 to
        /// 90, rotates right: (90 - 0 + 360) mod 360 = 90; going from 90 back to 0 gives 270 and
        /// rotates left.
        /// </summary>
        void LiveView_TransformChanged(object sender, EventArgs e)
        {
            if(_deviceInitialized)
            {
                // Layout is refreshed on every transform change, even when angle and mirrors stay
                // the same.
                Measurement.UpdateLayout();

                int angle = (int)Context.LiveViewAngle;
                if (_viewAngle != angle)
                {
                    if ((angle - _viewAngle + 360) % 360 == 90)
                    {
                        Measurement.RotateRight();
                    }
                    else
                    {
                        Measurement.RotateLeft();
                    }
                    _viewAngle = angle;
                }

                // The flips mirror the picture's own axes (as the live view and the saved image
                // do), which a quarter turn shows the other way round on screen.
                bool turned = angle == 90 || angle == 270;

                bool hFlip = Context.LiveViewHFlip;
                if (_hFlip != hFlip)
                {
                    if (turned)
                    {
                        Measurement.FlipVertical();
                    }
                    else
                    {
                        Measurement.FlipHorizontal();
                    }
                    _hFlip = hFlip;
                }

                bool vFlip = Context.LiveViewVFlip;
                if (_vFlip != vFlip)
                {
                    if (turned)
                    {
                        Measurement.FlipHorizontal();
                    }
                    else
                    {
                        Measurement.FlipVertical();
                    }
                    _vFlip = vFlip;
                }
            }
        }
        
        /// <summary>
        /// In the Select tool, a left press picks with both pick variants. Clicking an unselected
        /// object selects it, keeping the old selection when Ctrl is held; an object that is
        /// already selected keeps the whole selection so it can be dragged with it; empty space
        /// clears the selection unless Ctrl is held.
        /// </summary>
        void LiveView_MouseDown(object sender, MouseEventArgs e)
        {
            if (!_mouseIsDown)
            {
                _mouseIsDown = true;
                _mouseDownPoint = e.Location;

                if (SelectedToolType == ToolType.Select && e.Button == MouseButtons.Left)
                {
                    // The two calls differ only in their last argument; UpdateObject reshapes
                    // _mousePickObj when this one finds something, and otherwise moves the
                    // selection.
                    _mousePickObj = Measurement.pickObject(e.X, e.Y, false);
                    _mouseDownObj = Measurement.pickObject(e.X, e.Y, true);
                    if (_mouseDownObj != null)
                    {
                        if (!Measurement.SelectedObjects.Contains(_mouseDownObj))
                        {
                            List<BaseMeasurementObject> newSelection = new List<BaseMeasurementObject> { _mouseDownObj };
                            if (_multiSelectEnabled && Measurement.SelectedObjects.Count > 0)
                            {
                                newSelection.AddRange(Measurement.SelectedObjects.ToArray());
                            }
                            Measurement.SelectedObjects = newSelection;
                        }
                    }
                    else if (!_multiSelectEnabled)
                    {
                        Measurement.SelectedObjects = new List<BaseMeasurementObject>();
                    }
                }
            }
        }

        /// <summary>
        /// Gives SelectionRect a positive width and height. Dragging from (100, 80) to (40, 20)
        /// gives (100, 80, -60, -60); both corners swap and it becomes (40, 20, 60, 60). Dragging
        /// to (40, 120) gives (100, 80, -60, 40); only X swaps, giving (40, 80, 60, 40).
        /// </summary>
        void FixSelectionRectangle()
        {
            PointF a, b, temp;
            a = new PointF(SelectionRect.Location.X, SelectionRect.Location.Y);
            b = new PointF(SelectionRect.X + SelectionRect.Width, SelectionRect.Y + SelectionRect.Height);

            if (a.X > b.X)
            {
                if (a.Y > b.Y)
                {
                    temp = a;
                    a = b;
                    b = temp;
                }
                else
                {
                    float temp2 = a.X;
                    a.X = b.X;
                    b.X = temp2;
                }
            }
            else
            {
                if (a.Y > b.Y)
                {
                    float temp2 = a.Y;
                    a.Y = b.Y;
                    b.Y = temp2;
                }
            }
            // A rectangle that is already normalised comes out unchanged, so repeated calls change
            // nothing more.
            SelectionRect = new Rectangle((int)a.X, (int)a.Y, (int)b.X - (int)a.X, (int)b.Y - (int)a.Y);
        }

        /// <summary>
        /// A left release after a rubber band selects the objects inside it; a right release with
        /// at least two drop points finishes a multi-point tool. Either way, a drag that changed
        /// objects becomes one undo entry.
        /// </summary>
        void LiveView_MouseUp(object sender, MouseEventArgs e)
        {
            if (_mouseIsDown && e.Button == MouseButtons.Left && SelectionRectEnabled)
            {
                switch (SelectedToolType)
                {
                    case ToolType.Select:
                        List<BaseMeasurementObject> newSelection = new List<BaseMeasurementObject>();
                        foreach (var obj in Measurement.Objects)
                        {
                            // Runs once per object, but after the first call the rectangle is
                            // already normalised.
                            FixSelectionRectangle();
                            var selection = SelectionRect;
                            var vertexObj = obj as VertexListObject;
                            if (vertexObj != null)
                            {
                                // An object is selected if any one of its vertices falls inside
                                // the rectangle. Only VertexListObject instances are tested.
                                if (vertexObj.Vertices.Any(vtx => selection.IntersectsWith(MousePointFromDataPoint(vtx))))
                                {
                                    if (!Measurement.SelectedObjects.Contains(obj))
                                        newSelection.Add(obj);
                                }
                            }
                        }

                        // With Ctrl held, the old selection is appended after the newly found
                        // objects.
                        if (_multiSelectEnabled && Measurement.SelectedObjects.Count > 0)
                        {
                            newSelection.AddRange(Measurement.SelectedObjects.ToArray());
                        }
                        Measurement.SelectedObjects = newSelection;
                        SelectionRectEnabled = false;
                        break;

                    default:
                        break;
                }
            }
            else if (_mouseIsDown && e.Button == MouseButtons.Right && _dropPoints.Count > 1)
            {
                // Only tools flagged IsMultiPointTool are finished this way; the drop points
                // become the vertices in the order they were placed.
                var tool = ToolEnumerator.GetTool(SelectedToolType);
                if (tool != null && tool.IsMultiPointTool)
                {
                    PointF[] vertices = _dropPoints.Select(p => new PointF(p.X, p.Y)).ToArray();
                    var obj = tool.CreateObject(vertices.ToList());
                    if (obj != null)
                    {
                        SelectObj(obj);
                        UpdateDataViewWindow();
                        SelectedToolType = ToolType.Select;
                        _dropPoints.Clear();
                    }
                }
            }

            // Saved with _mouseDownObj before that field is reset below.
            if (_objectsUpdated)
            {
                _objectsUpdated = false;
                Measurement.SaveToStack(_mouseDownObj);
            }

            _mouseIsDown = false;
            _mouseDownObj = null;
        }

        /// <summary>
        /// Opens the calibration dialog, or focuses it when calibration already runs. A new dialog
        /// gets a calibration line from the stored fractions or the defaults. On OK, the line
        /// length divided by the entered length becomes DotsPerUnit, and the line is removed
        /// however the dialog closes.
        /// </summary>
        CalibrationDialog ShowCalibrationDialog()
        {
            if (!_calibrationIsRunning)
            {
                _calibrationIsRunning = true;

                if (_calibrationInfotext != null)
                {
                    _calibrationInfotext.Visible = true;
                }

                if (_calibDialog == null || _calibDialog.IsDisposed)
                {
                    _calibDialog = new CalibrationDialog(_lastCalibLength);
                    _calibDialog.StartPosition = FormStartPosition.CenterParent;

                    if (_calibDefaultsInitialized)
                    {
                        // Fractions back to pixels: _calibPoint0 at (0.1, 0.5) in a 1000×500
                        // DataSize becomes (100, 250).
                        _calibrationObject = Measurement.CreateCalibObject(new PointF(Measurement.DataSize.Width * _calibPoint0.X, Measurement.DataSize.Height * _calibPoint0.Y), new PointF(Measurement.DataSize.Width * _calibPoint1.X, Measurement.DataSize.Height * _calibPoint1.Y));
                    }
                    else
                    {
                        // Default line across 80% of the width: in 1000×500 it runs from (100,
                        // 250) to (900, 250).
                        _calibrationObject = Measurement.CreateCalibObject(new PointF(Measurement.DataSize.Width * 0.1f, Measurement.DataSize.Height * 0.5f), new PointF(Measurement.DataSize.Width * 0.9f, Measurement.DataSize.Height * 0.5f));
                    }
                }

                SelectObj(_calibrationObject);
                SelectedToolType = ToolType.Select;
                _calibDialog.FormClosed += (s, e) =>
                {
                    _calibrationIsRunning = false;
                    _calibrationInfotext.Visible = false;

                    if (_calibrationObject != null)
                    {
                        if (_calibDialog.DialogResult == DialogResult.OK)
                        {
                            // Stores the end points as fractions so they scale with the next
                            // DataSize.
                            _calibPoint0 = new PointF(_calibrationObject.A.X / Measurement.DataSize.Width, _calibrationObject.A.Y / Measurement.DataSize.Height);
                            _calibPoint1 = new PointF(_calibrationObject.B.X / Measurement.DataSize.Width, _calibrationObject.B.Y / Measurement.DataSize.Height);
                            _lastCalibLength = _calibDialog.DefinedLength;
                            _calibDefaultsInitialized = true;

                            Measurement.Config.SelectedConfiguration.Unit = _calibDialog.Unit;
                            // Dots per unit is the line length over the entered length: an
                            // 800-pixel line confirmed as 10 mm gives 80 dots per millimetre.
                            Measurement.Config.SelectedConfiguration.DotsPerUnit = _calibrationObject.Length / _lastCalibLength;

                            _cboMeasurementUnit.SelectedIndex = _cboMeasurementUnit.Items.OfType<LengthUnit>().ToList().FindIndex(u => u == Measurement.Config.SelectedConfiguration.Unit);
                        }

                        // The temporary line never stays among the measured objects.
                        Measurement.RemoveObject(_calibrationObject);
                        _calibrationObject = null;
                    }

                    SelectedToolType = ToolType.Select;
                    RibbonUiEnabled = true;
                };
                _calibDialog.Show(Context.MainForm);
            }
            else
            {
                // A second request while calibration runs only focuses the open dialog.
                SelectedToolType = ToolType.Select;
                _calibDialog.Focus();
            }

            return _calibDialog;
        }

        /// <summary>
        /// A left click in a drawing tool adds a drop point, using the snap point when one was
        /// found. Tools that are not multi-point, or that use custom close, create their object at
        /// once from the points so far; the eraser removes the hovered object. Clicks outside the
        /// image or in Select do nothing.
        /// </summary>
        void LiveView_MouseClick(object sender, MouseEventArgs e)
        {
            if (!_mousePositionValid || SelectedToolType == ToolType.Select)
            {
                return;
            }

            bool objectCreated = false;
            BaseMeasurementObject obj = null;
            if (e.Button == MouseButtons.Left)
            {
                var tool = ToolEnumerator.GetTool(SelectedToolType);
                // The eraser, calibration and custom-close tools place no drop point.
                if (SelectedToolType != ToolType.Eraser && SelectedToolType != ToolType.Calib && !tool.CustomCloseEnabled)
                {
                    if(_snapToEdgeEnabled && _snapToEdgePoint.X >= 0)
                    {
                        // The snap point plus its offset, in view coordinates.
                        Point pt = ((PointF)_snapToEdgeOffset + new SizeF(_snapToEdgePoint.X, _snapToEdgePoint.Y)).Round();
                        _dropPoints.Add(pt);
                    }
                    else
                    {
                        _dropPoints.Add((Context.DataPointFromWindowPoint(new PointF(e.X, e.Y))).Round());
                    }
                }

                if (SelectedToolType == ToolType.Eraser)
                {
                    if (_mouseOverObj != null)
                    {
                        Measurement.RemoveObject(_mouseOverObj);
                        UpdateDataViewWindow();
                        _mouseOverObj = null;
                    }
                }
                else if(tool != null)
                {
                    // Multi-point tools without custom close wait instead for the right-click
                    // handled in LiveView_MouseUp.
                    if(tool.CustomCloseEnabled || !tool.IsMultiPointTool)
                    {
                        var vertices = _dropPoints.Select(p => new PointF(p.X, p.Y)).ToList();
                        obj = tool.CreateObject(vertices);
                        if (obj != null)
                        {
                            objectCreated = true;

                            // An annotation gets its text box on the live view right after it is
                            // created.
                            if (obj is AnnotationObject)
                            {
                                (obj as AnnotationObject).InitTextBox(Context.LiveView);
                            }
                        }
                    }
                }
            }

            // After a new object, the data view refreshes, the object becomes the only selection
            // and the tool returns to Select.
            if (objectCreated)
            {
                UpdateDataViewWindow();
                SelectObj(obj);
                _dropPoints.Clear();
                SelectedToolType = ToolType.Select;
            }
        }

        /// <summary>
        /// Makes newObj the only selection. Objects other than annotations and arrows also get a
        /// double-click handler that opens the appearance dialog on the main form's thread. A null
        /// object leaves the selection as it is.
        /// </summary>
        void SelectObj(BaseMeasurementObject newObj)
        {
            if(newObj != null)
            {
                if(!(newObj is AnnotationObject) && !(newObj is ArrowObject))
                {
                    newObj.AnnotationDoubleClick += (s, args) =>
                    {
                        Context.MainForm.Invoke(new MethodInvoker(() =>
                        {
                            ShowAppearanceDialog();
                        }));
                    };
                }

                Measurement.SelectedObjects = new List<BaseMeasurementObject> { newObj };
            }
        }

        /// <summary>
        /// Drawing tools show No outside the image; in Select the move cursor appears over an
        /// object, and during calibration only over the calibration line.
        /// </summary>
        void UpdateCursor()
        {
            if (SelectedToolType != ToolType.Select)
            {
                if (!_mousePositionValid){Cursor.Current = Cursors.No;}
                else {Cursor.Current = Cursors.Default;}
            }
            else
            {
                bool overCalibObject = _mouseOverObj is CalibObject;
                if ((_calibrationIsRunning && overCalibObject) || !_calibrationIsRunning)
                {
                    if (_mouseOverObj != null)
                    {
                        Cursor.Current = Cursors.SizeAll;
                    }
                }
            }
        }

        /// <summary>
        /// Position and validity are updated first, because the snap search, the cursor and the
        /// drag all read them.
        /// </summary>
        void LiveView_MouseMove(object sender, MouseEventArgs e)
        {
            _mousePosition = e.Location;
            _mousePositionValid = PointIsValid(_mousePosition);
           
            UpdateSnapToEdgeLocation();
            UpdateCursor();

            var tool = ToolEnumerator.GetTool(SelectedToolType);
            if (tool != null)
            {
                if (tool.IsPickTool)
                {
                    if (ToolType.Select == SelectedToolType && _mouseIsDown && e.Button == MouseButtons.Left)
                    {
                        // Dragging from empty space draws a rubber band from the press point; this
                        // is skipped while MyGui reports a drag or calibration runs.
                        if (!MyGui.IsDragging && _mouseDownObj == null && !_calibrationIsRunning)
                        {
                            Point downPoint, movePoint;
                            downPoint = _mouseDownPoint;
                            movePoint = new Point(e.Location.X, e.Location.Y);
                            SelectionRect = new Rectangle(downPoint.X, downPoint.Y, movePoint.X - downPoint.X, movePoint.Y - downPoint.Y);
                            SelectionRectEnabled = true;
                        }
                        else if (_mouseDownObj != null)
                        {
                            UpdateObject();
                        }
                    }
                    else
                    {
                        // Hover tracking runs only when no left-button drag is active in Select.
                        _mouseOverObj = Measurement.pickObject(e.X, e.Y, true);
                    }
                }

                // The tool sees every move together with the current drop points.
                tool.MouseMove(e, _dropPoints);
            }
        }

        /// <summary>
        /// Moves the selection by the step since the last move, or reshapes the picked object at
        /// the mouse, and flags the change for the undo stack.
        /// </summary>
        void UpdateObject()
        {
            bool locked = false;
            try
            {
                Monitor.Enter(_lockObjects, ref locked);

                if (_mousePickObj == null && Measurement.SelectedObjects.Count > 0)
                {
                    var newPos = DataPointFromWindowPoint(_mousePosition);
                    var downPos = DataPointFromWindowPoint(_mouseDownPoint);
                    // True when any selected object is not a CalibObject; during calibration the
                    // selection moves only if all of it is calibration lines.
                    var hasNoCalibObj = Measurement.SelectedObjects.Any(o => !(o is CalibObject));
                    if (!_calibrationIsRunning || (_calibrationIsRunning && !hasNoCalibObj))
                    {
                        // Step in data coordinates: a mouse at data (110, 95) after (100, 100)
                        // moves the objects by (10, -5).
                        Measurement.MoveObjects(Measurement.SelectedObjects, (newPos.X - downPos.X), (newPos.Y - downPos.Y));
                    }

                    // Making the current position the new start keeps the next step incremental.
                    _mouseDownPoint = _mousePosition;
                    _objectsUpdated = true;
                }
                else if (_mousePickObj != null)
                {
                    bool overCalibObject = _mouseOverObj is CalibObject;
                    if ((_calibrationIsRunning && overCalibObject) || !_calibrationIsRunning)
                    {
                        _mousePickObj.Update(Context.DataPointFromWindowPoint(new PointF(_mousePosition.X, _mousePosition.Y)), Point.Empty);
                        _objectsUpdated = true;
                    }
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(_lockObjects);
                }
            }
        }

        /// <summary>
        /// Draws, in order: the active tool, the objects, then either the rubber band or a tool
        /// preview; during calibration only its drop points or the calibration line. It then syncs
        /// annotation visibility, places the calibration hint, draws the snap circle and cross, and
        /// finally the scale bar.
        /// </summary>
        void LiveView_RenderOverlay(object sender, PluginInterface.RenderOverlayEventArgs e)
        {
            var tool = ToolEnumerator.GetTool(SelectedToolType);
            // Nothing at all is drawn while a frame size change is in progress.
            if (!_overlayEnabled)
            {
                return;
            }

            // Configure default rendering settings
            e.Renderer.Filter = Rendering.FilterMode.Linear;
            e.Renderer.Blending = Rendering.BlendMode.Alpha;
            e.Renderer.Color = Color.White;
            e.Renderer.Alpha = 1.0f;
            e.Renderer.Scaling = new SizeF(1, 1);
            e.Renderer.Rotation = 0;
            e.Renderer.Origin = Context.LiveViewOrigin;

            if (_showOverlay && !_calibrationIsRunning)
            {
                if (tool != null)
                {
                    tool.RenderOverlay(e.Renderer, _dropPoints);
                }

                Measurement.RenderOverlay(e.Renderer);

                // The rubber band is in window pixels, so the origin is reset to the window
                // corner.
                if(SelectionRectEnabled)
                {
                    e.Renderer.LineWidth = 1;
                    e.Renderer.Color = Color.White;
                    e.Renderer.Scaling = new SizeF(1, 1);
                    e.Renderer.Origin = new PointF(0, 0);
                    e.Renderer.DrawRectangle(new RectangleF(SelectionRect.X, SelectionRect.Y, SelectionRect.Width, SelectionRect.Height));
                }
                else
                {
                    switch (SelectedToolType)
                    {
                        case ToolType.Eraser:
                            // Drawn red, then given its own colours back; a local, as the mouse may pick another meanwhile.
                            var hovered = _mouseOverObj;
                            if (hovered != null)
                            {
                                Color[] colors = { hovered.EdgeColor, hovered.LineColor, hovered.EdgeOverColor };
                                hovered.EdgeColor = Color.Red;
                                hovered.LineColor = Color.Red;
                                hovered.EdgeOverColor = Color.Red;
                                hovered.RenderOverlay(e.Renderer);
                                hovered.EdgeColor = colors[0];
                                hovered.LineColor = colors[1];
                                hovered.EdgeOverColor = colors[2];
                            }
                            break;

                        default:
                            // Preview from the placed points to the mouse: lines, polygons,
                            // angles, arrows and calibration as an open polygon, circles from the
                            // first point to the mouse.
                            if (_dropPoints.Count > 0)
                            {
                                e.Renderer.LineWidth = 2;
                                e.Renderer.Color = Color.Red;
                                e.Renderer.Rotation = 0;
                                e.Renderer.Scaling = new SizeF(1, 1);
                                // The mouse in window pixels after a round trip through data
                                // coordinates, mapped the same way as the placed points.
                                var itemMouse = WindowPointFromDataPoint(DataPointFromWindowPoint(_mousePosition));

                                switch (SelectedToolType)
                                {
                                    case ToolType.Line:
                                    case ToolType.Polygon:
                                    case ToolType.Angle:
                                    case ToolType.Multiline:
                                    case ToolType.Calib:
                                    case ToolType.Arrow:
                                        var vertices = _dropPoints.Select(p => WindowPointFromDataPoint(p)).ToList();
                                        vertices.Add(itemMouse);

                                        e.Renderer.DrawPolygon(vertices);
                                        break;

                                    case ToolType.Circle:
                                        e.Renderer.DrawCircle(WindowPointFromDataPoint(_dropPoints[0]), itemMouse);
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
            else if(_calibrationIsRunning)
            {
                // During calibration, placed points preview as a red polygon ending at the mouse.
                if (_dropPoints.Count > 0)
                {
                    var itemMouse = WindowPointFromDataPoint(DataPointFromWindowPoint(_mousePosition));
                    var vertices = _dropPoints.Select(p => WindowPointFromDataPoint(p)).ToList();
                    vertices.Add(itemMouse);

                    e.Renderer.LineWidth = 2;
                    e.Renderer.Color = Color.Red;
                    e.Renderer.Rotation = 0;
                    e.Renderer.Scaling = new SizeF(1, 1);
                    e.Renderer.DrawPolygon(vertices);
                }
                else
                {
                    // With no points placed, only CalibObject instances are drawn.
                    Measurement.RenderOverlay<CalibObject>(e.Renderer);
                }
            }

            // Annotation text boxes follow the overlay and text switches and hide during
            // calibration; arrows handle their own.
            foreach (var obj in Measurement.Objects)
            {
                if (!(obj is ArrowObject))//has its own handling
                    obj.Annotation.Visible = _showOverlay && _annotationsVisible && !_calibrationIsRunning;
            }
            
            if(_calibrationInfotext != null && _calibrationInfotext.Visible)
            {
                // Keeps the calibration hint centred, 16 pixels from the top, as the live view
                // resizes.
                _calibrationInfotext.Location = new Point(Context.LiveView.Width / 2 - _calibrationInfotext.Size.Width / 2, 16);
            }

            // The snap helpers show only while Shift is held with a tool that places points,
            // outside calibration and rubber-band selection.
            if(_snapToEdgeEnabled && tool != null && !_calibrationIsRunning && !tool.CustomCloseEnabled && !SelectionRectEnabled)
            {
                lock (_snapToEdgeLock)
                {
                    e.Renderer.LineWidth = 1;
                    e.Renderer.Blending = Rendering.BlendMode.Alpha;
                    e.Renderer.Color = Color.Red;
                    e.Renderer.Alpha = 0.575f;

                    var dp = RenderPointFromDataPoint(DataPointFromWindowPoint(_mousePosition));
                    e.Renderer.LineWidth = 1.5f;
                    e.Renderer.Alpha = 0.175f;
                    e.Renderer.Color = Color.Yellow;
                    float factor = base.Context.LiveViewZoomfactor;
                    // The circle shows the search window: 128 frame pixels each way, times the
                    // zoom.
                    e.Renderer.DrawOval(dp.X - 128 * factor, dp.Y - 128 * factor, 256 * factor, 256 * factor);
                    // A green cross of ±5 data pixels marks the snap point when one was found.
                    if (_snapToEdgePoint.X >= 0 && _snapToEdgePoint.Y >= 0)
                    {
                        e.Renderer.Color = Color.Green;
                        e.Renderer.Alpha = 1;
                        var p0 = RenderPointFromDataPoint(new PointF(_snapToEdgeOffset.X + _snapToEdgePoint.X - 5, _snapToEdgeOffset.Y + _snapToEdgePoint.Y - 5));
                        var p1 = RenderPointFromDataPoint(new PointF(_snapToEdgeOffset.X + _snapToEdgePoint.X + 5, _snapToEdgeOffset.Y + _snapToEdgePoint.Y + 5));
                        e.Renderer.DrawLine(p0, p1);

                        var p2 = RenderPointFromDataPoint(new PointF(_snapToEdgeOffset.X + _snapToEdgePoint.X - 5, _snapToEdgeOffset.Y + _snapToEdgePoint.Y + 5));
                        var p3 = RenderPointFromDataPoint(new PointF(_snapToEdgeOffset.X + _snapToEdgePoint.X + 5, _snapToEdgeOffset.Y + _snapToEdgePoint.Y - 5));
                        e.Renderer.DrawLine(p2, p3);
                    }
                }
            }

            DrawScaling(e.Renderer);
        }

        bool OverlayVisible
        {
            get
            {
                return _showOverlay && _annotationsVisible;
            }

            set
            {
                _showOverlay = value;
                _annotationsVisible = false;
            }
        }

        #region ViewTransform

        /// <summary>
        /// Frame size as shown, with width and height swapped for quarter turns: a 1920×1080 format
        /// at 90 degrees gives 1080×1920. Without a valid device it is 256×256.
        /// </summary>
        public Size DataSize
        {
            get
            {
                if(Context.Device != null && Context.Device.DeviceValid)
                {
                    var size = Context.Device.VideoFormatCurrent;
                    int angle = (int)Context.LiveViewAngle;
                    
                    if(angle == 0 || angle == 180)
                    {
                        return new Size(size.Width, size.Height);
                    }
                    else
                    {
                        return new Size(size.Height, size.Width);
                    }
                }
                else
                {
                    return new Size(256, 256);
                }
            }
        }

        /// <summary>
        /// Render points and window points coincide; both use the local centring map.
        /// </summary>
        public PointF RenderPointFromDataPoint(PointF p)
        {
            return WindowPointFromDataPoint(p);
        }

        /// <summary>
        /// Unlike RenderPointFromDataPoint, this goes through the host's own mapping.
        /// </summary>
        public PointF MousePointFromDataPoint(PointF p)
        {
            return Context.WindowPointFromDataPoint(p);
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            return Context.DataPointFromWindowPoint(p);
        }

        /// <summary>
        /// Image bounds in window pixels, from the mapped corners (0, 0), (width, 0) and (width,
        /// height); empty without a device.
        /// </summary>
        public Rectangle ViewRectangle()
        {
            if(Context.Device == null)
            {
                return Rectangle.Empty;
            }

            var viewSize = DataSize;
            PointF topLeft = Measurement.MousePointFromDataPoint(new PointF(0, 0));
            PointF topRight = Measurement.MousePointFromDataPoint(new PointF(viewSize.Width, 0));
            PointF bottomRight = Measurement.MousePointFromDataPoint(new PointF(viewSize.Width, viewSize.Height));

            return new Rectangle(topLeft.Round(), new Size((int)(topRight.X - topLeft.X), (int)(bottomRight.Y - topRight.Y)));
        }

        /// <summary>
        /// Maps a point of the unturned frame into the view with the turn and mirrors the objects
        /// follow (LiveView_TransformChanged).
        /// </summary>
        private PointF ViewPointFromFramePoint(PointF p)
        {
            int angle = (int)Context.LiveViewAngle;
            bool turned = angle == 90 || angle == 270;
            if (angle == 90)
                p = BaseMeasurementObject.RotateRight(p);
            else if (angle == 270)
                p = BaseMeasurementObject.RotateLeft(p);
            else if (angle == 180)
                p = BaseMeasurementObject.FlipHorizontal(BaseMeasurementObject.FlipVertical(p));
            if (Context.LiveViewHFlip)
                p = turned ? BaseMeasurementObject.FlipVertical(p) : BaseMeasurementObject.FlipHorizontal(p);
            if (Context.LiveViewVFlip)
                p = turned ? BaseMeasurementObject.FlipHorizontal(p) : BaseMeasurementObject.FlipVertical(p);
            return p;
        }

        /// <summary>
        /// The inverse of ViewPointFromFramePoint. That map only swaps and mirrors the axes, so the
        /// inverse is the transpose of its axis vectors.
        /// </summary>
        private PointF FramePointFromViewPoint(PointF v)
        {
            // o, ex and ey are the images of the origin and of the two unit steps; subtracting o
            // leaves the linear part.
            PointF o = ViewPointFromFramePoint(PointF.Empty), ex = ViewPointFromFramePoint(new PointF(1, 0)), ey = ViewPointFromFramePoint(new PointF(0, 1));
            float dx = v.X - o.X, dy = v.Y - o.Y;
            // Projecting onto the mapped axes undoes it. If o were (100, 0), ex (99, 0) and ey
            // (100, 1), a mirror in X, then v at (90, 5) gives dx -10, dy 5 and the frame point
            // (10, 5).
            return new PointF(dx * (ex.X - o.X) + dy * (ex.Y - o.Y), dx * (ey.X - o.X) + dy * (ey.Y - o.Y));
        }

        /// <summary>
        /// Scales data points by the zoom and centres the scaled image in the live view: at zoom 2,
        /// with a 640×480 image in a 1000×800 view, (0, 0) maps to (0 + 500 - 640, 0 + 400 - 480) =
        /// (-140, -80).
        /// </summary>
        private PointF WindowPointFromDataPoint(PointF p)
        {
            float zoom = Context.LiveViewZoomfactor;
            var viewSize = DataSize;
            float width = viewSize.Width;
            float height = viewSize.Height;

            RectangleF clientRect = new RectangleF(0, 0, Context.LiveViewSize.Width, Context.LiveViewSize.Height);

            float px = ((zoom * p.X) + (clientRect.Width / 2.0f)) - ((width * zoom) / 2.0f);
            float py = ((zoom * p.Y) + (clientRect.Height / 2.0f)) - ((height * zoom) / 2.0f);

            return new PointF(px, py);
        }

        #endregion // ViewTransform

        #region DrawScaleBar

        /// <summary>
        /// Draws a scale bar in the lower right whose label is one unit multiplied or divided by a
        /// power of two.
        /// </summary>
        private void DrawScaling(Rendering.IRenderer renderer)
        {
            renderer.LineWidth = 1f;

            if (_showOverlay && _scalingVisible)
            {
                float oneUnitLength = 1f;
                float scalesize = (Measurement.Dpi * Context.LiveViewZoomfactor) * oneUnitLength;

                // Measurement.Dpi times the zoom gives the pixels for one unit; halving and then
                // doubling leaves the bar at 100 up to below 200 pixels. At 300 pixels per unit it
                // goes 150, 75, then back to 150, labelled 0.5.
                while (scalesize > 100)
                {
                    oneUnitLength /= 2;
                    scalesize /= 2;
                }
                while (scalesize < 100)
                {
                    oneUnitLength *= 2;
                    scalesize *= 2;
                }

                int width = Context.LiveViewSize.Width;
                int height = Context.LiveViewSize.Height;

                renderer.Scaling = new SizeF(1, 1);
                renderer.Origin = new PointF(0, 0);
                renderer.Rotation = 0;
                renderer.Color = Color.Black;
                renderer.Alpha = 0.65f;
                // A dark outline and a translucent white box sit behind the two end ticks and the
                // bar, which ends 10 pixels from the right edge.
                renderer.DrawRectangle(new RectangleF(width - 11 - (scalesize + 5), height - 1 - 50, scalesize + 10 + 2 - 1, 41));
                renderer.Color = Color.White;
                renderer.Alpha = 0.65f;
                renderer.DrawFilledRectangle(width - 10 - (scalesize + 5), height - 50, scalesize + 10, 40);
                renderer.Color = Color.Black;
                renderer.Alpha = 1f;
                renderer.DrawFilledRectangle(width - 10 - scalesize, height - 10 - 15, 2, 10);
                renderer.DrawFilledRectangle(width - 10, height - 10 - 15, 2, 10);
                renderer.DrawFilledRectangle(width - 10 - scalesize, height - 10 - 15 + 4, scalesize, 2);
                // The label sits over the box and shows the length with the configured unit's
                // abbreviation.
                _scalingLabel.Location = new Point((int)(width - 11 - (scalesize + 5)), height - 5 - 40);
                _scalingLabel.Size = new Size((int)(scalesize + 10) + 2, 52);
                _scalingLabel.Text = oneUnitLength.ToString() + " " + Length.GetAbbreviation(Measurement.Config.SelectedConfiguration.Unit);
            }
            // The label is hidden whenever the bar is not drawn.
            _scalingLabel.Visible = (_showOverlay && _scalingVisible);
        }
        #endregion DrawScaleBar

        /// <summary>
        /// Right and bottom edges are excluded, as with Rectangle.Contains.
        /// </summary>
        private bool PointIsValid(Point p)
        {
            var viewRect = Measurement.ViewRectangle();
            return p.X >= viewRect.Left && p.X < viewRect.Right &&
                    p.Y >= viewRect.Top && p.Y < viewRect.Bottom;
        }

        /// <summary>
        /// Measurement.Undo's result becomes the button state, and the data view refreshes; Redo
        /// below works the same way.
        /// </summary>
        private void Undo()
        {
            _cmdUndo.Enabled = Measurement.Undo();
            UpdateDataViewWindow();
        }

        private void Redo()
        {
            _cmdRedo.Enabled = Measurement.Redo();
            UpdateDataViewWindow();
        }

        /// <summary>
        /// Creates the data view once. Picking a row selects the objects with that ID, closing it
        /// clears the selection, and its delete and save requests reuse the plugin's own methods.
        /// </summary>
        DataView CreateDataViewDialog()
        {
            if (_dataView == null || _dataView.IsDisposed)
            {
                _dataView = new DataView();
                _dataView.SelectedObjectChanged += (s, e) =>
                {
                    var obj = Measurement.Objects.Where(o => o.ID == _dataView.SelectedObjectID);
                    Measurement.SelectedObjects = obj.ToList();
                };
                _dataView.FormClosed += (s, e) =>
                {
                    Measurement.SelectedObjects = new List<BaseMeasurementObject>();
                };
                _dataView.SelectedObjectRemoved += (s, e) =>
                {
                    DeleteSelectedObject();
                };
                _dataView.SaveObjects += (s, e) =>
                {
                    SaveCSV();
                };
            }

            return _dataView;
        }

        /// <summary>
        /// A hidden window is refreshed before it is shown; a visible one is only focused.
        /// </summary>
        private void ShowDataViewDialog()
        {
            CreateDataViewDialog();

            if (!_dataView.Visible)
            {
                _dataView.UpdateData();
                _dataView.Show(Context.MainForm);
                _dataView.Activate();
            }
            else
            {
                _dataView.Focus();
            }
        }

        /// <summary>
        /// Refills the configuration list. SelectedIndex becomes -1 when the selected configuration
        /// is not in the list, and both lists are disabled when there are no configurations.
        /// </summary>
        private void UpdateConfigurationComboBox()
        {
            _cboConfigurations.Items.Clear();
            _cboConfigurations.Items.AddRange(Measurement.Config.Configurations.Select(cm => cm.Name).ToArray());
            _cboConfigurations.SelectedIndex = Measurement.Config.Configurations.FindIndex(m => m == Measurement.Config.SelectedConfiguration);

            bool hasConfigurations = Measurement.Config.Configurations.Count > 0;
            _cboConfigurations.Enabled = hasConfigurations;
            _cboMeasurementUnit.Enabled = hasConfigurations;
        }

        /// <summary>
        /// Loads objects from a chosen XML file and refreshes the data view; cancelling does
        /// nothing.
        /// </summary>
        private void LoadObjects()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "xml";
            dlg.Filter = "XML (*.xml)|*.xml"; // Filter files by extension
            dlg.AddExtension = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.RestoreDirectory = true;
            dlg.Title = "Load Objects";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Measurement.LoadObjects(dlg.FileName);
                UpdateDataViewWindow();
            }
        }

        /// <summary>
        /// Saves all objects to a chosen XML file; cancelling does nothing.
        /// </summary>
        private void SaveObjects()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = "xml";
            dlg.Filter = "XML (*.xml)|*.xml"; // Filter files by extension
            dlg.AddExtension = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.RestoreDirectory = true;
            dlg.Title = "Save Objects";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Measurement.SaveObjects(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes a CSV from a new, undisplayed DataView filled with the current data: a header row
        /// of column titles, then one line per grid row, with every value in double quotes. A write
        /// failure shows a localised message.
        /// </summary>
        private void SaveCSV()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = "csv";
            dlg.Filter = "Text CSV (*.csv)|*.csv"; // Filter files by extension
            dlg.AddExtension = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.RestoreDirectory = true;
            dlg.Title = "Export To CSV ";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string filename = dlg.FileName;

                using (DataView dataView = new DataView())
                {
                    dataView.UpdateData();
                    StringBuilder sb = new StringBuilder();

                    var columns = dataView.DataGrid.Columns.Cast<DataGridViewColumn>();
                    sb.AppendLine(string.Join(",", columns.Select(column => "\"" + column.HeaderText + "\"").ToArray()));

                    foreach (DataGridViewRow row in dataView.DataGrid.Rows)
                    {
                        var cells = row.Cells.Cast<DataGridViewCell>();
                        sb.AppendLine(string.Join(",", cells.Select(cell => "\"" + cell.Value + "\"").ToArray()));
                    }

                    try
                    {
                        using (StreamWriter file = new StreamWriter(filename))
                        {
                            file.Write(sb.ToString());
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Localization.PluginMeasurement_FailedToSave);
                    }
                }
            }
        }

        /// <summary>
        /// Modal. On OK, the choices become the defaults for new objects and are also applied to
        /// every existing object.
        /// </summary>
        private void ShowAppearanceDialog()
        {
            AppearanceDialog dlg = new AppearanceDialog();
            dlg.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if (dlg.ShowDialog(this.Context.MainForm) == DialogResult.OK)
            {
                Measurement.Appearance.LineColor = dlg.LineColor;
                Measurement.Appearance.EdgeColor = dlg.EdgeColor;
                Measurement.Appearance.LineWidth = dlg.LineWidth;
                Measurement.Appearance.AnnotationFont = dlg.SelectedFont;
                Measurement.Appearance.AnnotationBackColor = dlg.BackgroundColor;
                Measurement.Appearance.AnnotationBorderColor = dlg.BorderColor;
                Measurement.Appearance.AnnotationTextColor = dlg.TextColor;
                

                foreach (var obj in Measurement.Objects)
                {
                    obj.LineColor = dlg.LineColor;
                    obj.EdgeColor = dlg.EdgeColor;
                    obj.LineWidth = dlg.LineWidth;
                    obj.Annotation.Font = dlg.SelectedFont;
                    obj.Annotation.BackColor = dlg.BackgroundColor;
                    obj.AnnotationBorder = dlg.BorderColor;
                    obj.Annotation.BorderColor = dlg.BorderColor;
                    obj.Annotation.Color = dlg.TextColor;
                }
            }
        }

        /// <summary>
        /// Edits the selected configuration modally, then refills the list whatever the dialog
        /// result.
        /// </summary>
        private void ShowConfigurationsDialog()
        {
            ConfigurationDialog dlg = new ConfigurationDialog(true, Measurement.Config.SelectedConfiguration);
            dlg.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            dlg.ShowDialog(this.Context.MainForm);

            UpdateConfigurationComboBox();
        }

        /// <summary>
        /// Keeps the calibration physically the same while changing unit: from 254 dots per inch to
        /// millimetres, 1 inch is 25.4 mm, so 254 × (1 / 25.4) = 10 dots per millimetre.
        /// </summary>
        private void SetMeasurementUnit(LengthUnit unit)
        {
            var sourceUnit = Measurement.Config.SelectedConfiguration.Unit;
            float dpu = Measurement.Config.SelectedConfiguration.DotsPerUnit;
            Measurement.Config.SelectedConfiguration.DotsPerUnit = dpu * (1.0f / (float)Length.From(1, sourceUnit).As(unit));
            Measurement.Config.SelectedConfiguration.Unit = unit;
            UpdateDataViewWindow();
        }

        /// <summary>
        /// Queues the refresh on the data view's thread with BeginInvoke and returns at once;
        /// nothing happens when the view has not been created.
        /// </summary>
        private void UpdateDataViewWindow()
        {
            if(_dataView != null && _dataView.Created)
            {
                _dataView.BeginInvoke(new MethodInvoker(() =>
                {
                    _dataView.UpdateData();
                }));
            }
        }

        /// <summary>
        /// Ignored during calibration. Removes every selected object; with nothing selected, it
        /// removes a focused annotation object whose text is not being edited.
        /// </summary>
        private void DeleteSelectedObject()
        {
            if (!_calibrationIsRunning)
            {
                if (Measurement.SelectedObjects.Count > 0)
                {
                    foreach(var obj in Measurement.SelectedObjects)
                    {
                        Measurement.RemoveObject(obj);
                    }

                    Measurement.SelectedObjects = new List<BaseMeasurementObject>();
                    UpdateDataViewWindow();
                }
                else
                {
                    if (Measurement.Objects.Any(obj => obj.Annotation.Focus))
                    {
                        var outObj = Measurement.Objects.FirstOrDefault(obj => obj.Annotation.Focus);
                        if (outObj != null && (outObj as AnnotationObject) != null && 
                            !(outObj as AnnotationObject).IsEdit)
                        {
                            Measurement.SelectedObjects = new List<BaseMeasurementObject>();
                            Measurement.RemoveObject(outObj);
                        }
                    }
                }
            }
        }

        private void ClearAllObjects()
        {
            Measurement.ClearAll();
            UpdateDataViewWindow();
        }

        /// <summary>
        /// Throws ArgumentNullException for a null list.
        /// </summary>
        private void ClearObjects(List<BaseMeasurementObject> objects)
        {
            if(objects == null)
            {
                throw new ArgumentNullException();
            }

            foreach(var obj in objects)
            {
                if(Measurement.SelectedObjects.Contains(obj))
                {
                    Measurement.RemoveObject(obj);
                }

                Measurement.SelectedObjects = new List<BaseMeasurementObject>();
            }
            UpdateDataViewWindow();
        }

        /// <summary>
        /// Builds the overlay labels on a 5000×5000 panel at layer 0: the scale-bar label,
        /// transparent and ignoring the mouse, and the calibration hint, hidden until calibration
        /// starts.
        /// </summary>
        void InitializeOverlay()
        {
            _infoPanel = new MyPanel();
            _infoPanel.Location = new Point(0, 0);
            _infoPanel.Size = new Size(5000, 5000);
            _infoPanel.Layer = 0;
            _infoPanel.Visible = true;
            _infoPanel.Alpha = 1f;

            _scalingLabel = new MyLabel(string.Empty);
            _scalingLabel.Dragable = false;
            _scalingLabel.MouseEventsEnabled = false;
            _scalingLabel.Visible = true;
            _scalingLabel.Enabled = true;
            _scalingLabel.BorderEnabled = false;
            _scalingLabel.BackColor = Color.FromArgb(0, 0, 0, 0);
            _scalingLabel.Color = Color.Black;
            _scalingLabel.TextAlign = ContentAlignment.TopCenter;
            _scalingLabel.AutoSize = false;
            _scalingLabel.Font = new Font("arial", 12f);
            _scalingLabel.Parent = _infoPanel;

            _calibrationInfotext = new MyLabel(Localization.PluginMeasurement_Calib);
            _calibrationInfotext.Visible = false;
            _calibrationInfotext.BackColor = Color.FromArgb(150, 50, 50, 50);
            _calibrationInfotext.Color = Color.White;
            _calibrationInfotext.BorderEnabled = true;
            _calibrationInfotext.BorderColor = Color.FromArgb(150, 225, 225, 225);
            _calibrationInfotext.BorderWidth = 1.0f;
            _calibrationInfotext.AutoSize = true;
            _calibrationInfotext.Font = new Font("Arial", 14f, FontStyle.Bold);
            _calibrationInfotext.TextAlign = ContentAlignment.MiddleCenter;
            _calibrationInfotext.Alpha = 1f;
            _calibrationInfotext.Padding = new Padding(3);
            _calibrationInfotext.Size = new Size(431, 81);
            _calibrationInfotext.Location = new Point(Context.LiveView.Width / 2 - _calibrationInfotext.Size.Width / 2, 16);
            _calibrationInfotext.Parent = _infoPanel;
        }

        /// <summary>
        /// Adds a ribbon button for a tool. Its image is an embedded resource beside this type, and
        /// Tag carries the ToolType that SelectedToolType matches.
        /// </summary>
        private PluginInterface.IMenuButton CreateToolButton(string name, string image, ToolType tooltype)
        {
            var button = Context.AddMenuButton(MENU.Tab, MENU.GroupTools, name);
            button.Image = new Bitmap(this.GetType(), image);
            button.AutoCheckOnClick = true;
            button.Tag = tooltype;
            button.ButtonImagePosition = PluginInterface.ImagePosition.Bottom;
            _toolButtons.Add(button);

            return button;
        }

        /// <summary>
        /// Builds the ribbon: localised group names, containers for view, configuration, tools and
        /// edit, the buttons, check boxes and combo boxes, and one click handler per tool button
        /// that sets SelectedToolType. Undo and redo start disabled.
        /// </summary>
        void InitializeComponent()
        {
            MENU.Tab = Localization.PluginMeasurement_Tab;
            MENU.GroupConfig = Localization.PluginMeasurement_GroupConfig;
            MENU.GroupTools = Localization.PluginMeasurement_GroupTools;
            MENU.GroupView = Localization.PluginMeasurement_GroupView;
            MENU.GroupEdit = Localization.PluginMeasurement_GroupEdit;

            var toolsContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupTools, "ViewContainer1");
            toolsContainer.VerticalLayout = false;

            var viewContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupView, "ViewContainer0");
            var optionsContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupView, "ViewContainer1");

            var propertiesContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupView, "ViewContainer2");
            var overlayContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupView, "ViewContainer3");

            var editContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupEdit, "EditContainer");
            editContainer.VerticalLayout = false;
            editContainer.CenterAlignmentEnabled = true;

            var configContainer = Context.AddMenuContainer(MENU.Tab, MENU.GroupConfig, "ConfigContainer");
            configContainer.VerticalLayout = true;
            configContainer.CenterAlignmentEnabled = true;

            //--------------------------------------------------------

            _cmdLoadObjects = Context.AddMenuButton(MENU.Tab, MENU.GroupView, "Load Objects");
            _cmdLoadObjects.Image = new Bitmap(this.GetType(), "images.load.png");
            _cmdLoadObjects.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdLoadObjects.Text = "Load Objects";
            _cmdLoadObjects.Click += _cmdLoadObjects_Click;

            _cmdSaveObjects = Context.AddMenuButton(MENU.Tab, MENU.GroupView, "Save Objects");
            _cmdSaveObjects.Image = new Bitmap(this.GetType(), "images.save.png");
            _cmdSaveObjects.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdSaveObjects.Text = "Save Objects";
            _cmdSaveObjects.Click += _cmdSaveObjects_Click;
            
            _cmdClearObjects = Context.AddMenuButton(MENU.Tab, MENU.GroupView, "Delete Objects");
            _cmdClearObjects.Image = new Bitmap(this.GetType(), "images.delete.png");
            _cmdClearObjects.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdClearObjects.Text = "Delete Objects";
            _cmdClearObjects.Click += _cmdClearObjects_Click;

            viewContainer.AddItem(_cmdLoadObjects);
            viewContainer.AddItem(_cmdSaveObjects);
            viewContainer.AddItem(_cmdClearObjects);

            _cmdObjProperties = Context.AddMenuButton(MENU.Tab, MENU.GroupView, "Object Properties");
            _cmdObjProperties.Image = new Bitmap(this.GetType(), "images.properties.png");
            _cmdObjProperties.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdObjProperties.Text = "Object Properties";
            _cmdObjProperties.Click += _cmdObjProperties_Click;

            propertiesContainer.AddItem(_cmdObjProperties);
            
            _cmdAppearance = Context.AddMenuButton(MENU.Tab, MENU.GroupConfig, "Appearance");
            _cmdAppearance.Image = new Bitmap(this.GetType(), "images.appearance2.png");
            _cmdAppearance.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdAppearance.Text = "Appearance";
            _cmdAppearance.Click += _cmdAppearance_Click;

            _cmdShowDialog = Context.AddMenuButton(MENU.Tab, MENU.GroupTools, "Measured Values");
            _cmdShowDialog.Image = new Bitmap(this.GetType(), "images.table2.png");
            _cmdShowDialog.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdShowDialog.Text = "Measured Values";
            _cmdShowDialog.Click += _cmdShowDialog_Click;
            
            _cmdExportCSV = Context.AddMenuButton(MENU.Tab, MENU.GroupTools, "Export .CSV");
            _cmdExportCSV.Image = new Bitmap(this.GetType(), "images.csv.png");
            _cmdExportCSV.ButtonImagePosition = PluginInterface.ImagePosition.Top;
            _cmdExportCSV.Text = "Export .CSV";
            _cmdExportCSV.Click += _cmdExportCSV_Click;

            optionsContainer.AddItem(_cmdAppearance);
            optionsContainer.AddItem(_cmdShowDialog);
            optionsContainer.AddItem(_cmdExportCSV);

            //--------------------------------------------------------
            _chkOverlay = Context.AddMenuCheckBox(MENU.Tab, MENU.GroupView, "Overlay");
            _chkOverlay.Checked = true;
            _chkOverlay.CheckedChanged += _chkOverlay_CheckedChanged;

            _chkScale = Context.AddMenuCheckBox(MENU.Tab, MENU.GroupView, "Scaling");
            _chkScale.Checked = true;
            _chkScale.CheckedChanged += chkScale_CheckedChanged;

            _chkText = Context.AddMenuCheckBox(MENU.Tab, MENU.GroupView, "Text Annotations");
            _chkText.Checked = true;
            _chkText.CheckedChanged += _chkText_CheckedChanged;

            overlayContainer.AddItem(_chkOverlay);
            overlayContainer.AddItem(_chkScale);
            overlayContainer.AddItem(_chkText);

            //--------------------------------------------------------
            _cboConfigurations = Context.AddMenuComboBox(MENU.Tab, MENU.GroupConfig, "Configuration");
            _cboConfigurations.SelectedIndexChanged += _cboConfigurations_SelectedIndexChanged;

            _cboMeasurementUnit = Context.AddMenuComboBox(MENU.Tab, MENU.GroupConfig, "Unit of Measurement");
            _cboMeasurementUnit.Items.AddRange(Enum.GetValues(typeof(LengthUnit)).OfType<object>().ToArray());
            _cboMeasurementUnit.SelectedIndexChanged += _cboMeasurementUnit_SelectedIndexChanged;

            configContainer.AddItem(_cboConfigurations);
            configContainer.AddItem(_cboMeasurementUnit);
            
            _cmdConfigurations = Context.AddMenuButton(MENU.Tab, MENU.GroupConfig, "Configuration");
            _cmdConfigurations.Image = new Bitmap(this.GetType(), "images.settings.png");
            _cmdConfigurations.ButtonImagePosition = PluginInterface.ImagePosition.Bottom;
            _cmdConfigurations.Text = "Configuration";
            _cmdConfigurations.Click += _cmdConfigurations_Click;

            //--------------------------------------------------------
            _cmdSelect = CreateToolButton("Select", "images.select.png", ToolType.Select);
            _cmdCalibration = CreateToolButton("Calibration", "images.calib.png", ToolType.Calib);
            _cmdLine = CreateToolButton("Line", "images.ruler1.png", ToolType.Line);
            _cmdMultiline = CreateToolButton("Multiline", "images.kruler.png", ToolType.Multiline);
            _cmdPolygon = CreateToolButton("Polygon", "images.polygon.png", ToolType.Polygon);
            _cmdCircle = CreateToolButton("Circle", "images.circle.png", ToolType.Circle);
            _cmdAngle = CreateToolButton("Angle", "images.angle.png", ToolType.Angle);
            _cmdArrow = CreateToolButton("Arrow", "images.arrow.png", ToolType.Arrow);
            _cmdAnnotation = CreateToolButton("Annotation", "images.annotation.png", ToolType.Annotation);
            _cmdEraser = CreateToolButton("Eraser", "images.eraser.png", ToolType.Eraser);

            foreach(var button in _toolButtons)
            {
                toolsContainer.AddItem(button);
                button.Click += (s, e) =>
                {
                    foreach(var b in _toolButtons){b.Checked = false;}
                    button.Checked = true;

                    SelectedToolType = (ToolType)button.Tag;
                };
            }

            toolsContainer.AddItem(_cmdConfigurations);
            toolsContainer.CenterAlignmentEnabled = true;

            //--------------------------------------------------------
            _cmdUndo = Context.AddMenuButton(MENU.Tab, MENU.GroupEdit, "Undo");
            _cmdUndo.Image = new Bitmap(this.GetType(), "images.undo.png");
            _cmdUndo.Click += _cmdUndo_Click;
            _cmdUndo.Enabled = false;

            _cmdRedo = Context.AddMenuButton(MENU.Tab, MENU.GroupEdit, "Redo");
            _cmdRedo.Image = new Bitmap(this.GetType(), "images.redo.png");
            _cmdRedo.Click += _cmdRedo_Click;
            _cmdRedo.Enabled = false;

            editContainer.AddItem(_cmdUndo);
            editContainer.AddItem(_cmdRedo);
        }
        
        /// <summary>
        /// Static, so the resolved paths are shared by every instance and resolved at most once.
        /// </summary>
        static string CONFIG_FILE = string.Empty;
        static string APPEARANCE_FILE = string.Empty;

        /// <summary>
        /// Ribbon tab and group names; InitializeComponent replaces these defaults with localised
        /// text before it adds any menu item.
        /// </summary>
        static class MENU
        {
            public static string Tab = "Measurement";
            public static string GroupConfig = "Configuration";
            public static string GroupTools = "Tools";
            public static string GroupView = "View";
            public static string GroupEdit = "Edit";
        }
    }
}
