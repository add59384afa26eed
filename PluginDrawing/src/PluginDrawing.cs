/*
 * Integrates drawing objects and Lua scripts into the live view as a plugin. The constructor
 * publishes the context statically and builds the ribbon; OnLoad subscribes to live view, mouse,
 * key and device events and loads scripts from the plugin directory, and OnClose saves them. Mouse
 * handlers only record positions and button state, in volatile fields and in BaseScriptModule
 * statics. The overlay handler turns that state into selection and dragging once per frame, then
 * renders drawing objects and scripts under a lock shared with RenderOverlay. Around a video
 * format change, object positions are stored as relative values and restored afterwards, with the
 * overlay paused in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using NLua;
using NLua.Exceptions;
using System.Reflection;
using BRARERIX.Image;
using System.ComponentModel;

namespace PluginDrawing {
    public class PluginDrawing : PluginInterface.Plugin {
        /// <summary>
        /// Empty means not yet resolved; PluginPath fills it on first access.
        /// </summary>
        static string CONFIG_PATH = string.Empty;
        static class MENU {
            /// <summary>
            /// Replaced by the localized tab name in InitializeComponent.
            /// </summary>
            public static string Tab = "Drawing";
            public static string GroupConfig = "Configuration";
            public static string GroupTools = "Tools";
            public static string GroupView = "View";
            public static string GroupEdit = "Edit";
        }

        // Mouse
        volatile int mouseX;
        volatile int mouseY;
        volatile bool mouseDown;
        /// <summary>
        /// Starting true means that if the button is already down on the first overlay frame, that
        /// frame is not treated as a new press and no pick happens.
        /// </summary>
        volatile bool mouseWasDown = true;
        /// <summary>
        /// Position seen by the previous overlay frame; the drag delta is measured against it.
        /// </summary>
        volatile int mouseLastX;
        volatile int mouseLastY;
        /// <summary>
        /// False between a video format's before-change and changed events; the overlay handler
        /// then returns without picking, dragging or rendering.
        /// </summary>
        volatile bool _isReady = true;
        ScriptEditor _editor;
        /// <summary>
        /// Current frame size, used as the upper bound when clamping a dragged object.
        /// </summary>
        volatile int _deviceWidth;
        volatile int _deviceHeight;
        PropertiesDialog _propertiesDialog;
        public static string PluginPath {
            get {
                // Resolved once to ProgramPath\Drawing, creating the directory if needed. This
                // relies on UnsafeContext, which the constructor sets before anything else.
                if (CONFIG_PATH == string.Empty) {
                    CONFIG_PATH = Path.Combine(UnsafeContext.ProgramPath, "Drawing");
                    if (!System.IO.Directory.Exists(CONFIG_PATH)) {
                        System.IO.Directory.CreateDirectory(CONFIG_PATH);
                    }
                }
                return CONFIG_PATH;
            }
        }

        /// <summary>
        /// Static copy of the context for static members such as PluginPath; refreshed on each
        /// UpdateContext.
        /// </summary>
        public static PluginInterface.IPluginContext UnsafeContext {
            get;
            private set;
        }

        PluginInterface.IMenuButton _cmdEditScrits;
        PluginInterface.IMenuListButton _cboScripts;
        
        /// <summary>
        /// Taken by both RenderOverlay and the live view overlay handler, so the two paths never
        /// render the managers at the same time.
        /// </summary>
        private object _overlayRenderLock = new Object();
        public PluginDrawing(PluginInterface.IPluginContext ctx)
            : base(ctx) {
            // Must come before InitializeComponent, which may reach PluginPath through the static
            // context.
            UnsafeContext = ctx;
            InitializeComponent();
        }

        public override void UpdateContext(PluginInterface.IPluginContext context) {
            base.UpdateContext(context);
            UnsafeContext = context;
        }

        private void UpdateRibbonScriptItemsList() {
            // Checks are applied by index, which matches because the names were just added in the
            // manager's item order.
            _cboScripts.Items.Clear();
            _cboScripts.Items.AddRange(LuaScriptManager.Items.Select(i => i.ToString()).ToArray());
            for (int j = 0; j < LuaScriptManager.Items.Count; j++) {
                _cboScripts.SetItemChecked(j, LuaScriptManager.Items[j].Enabled);
            }
        }

        public override void OnLoad() {
            Context.LiveViewRenderOverlay += new EventHandler<PluginInterface.RenderOverlayEventArgs>(Context_LiveViewRenderOverlay);
            Context.DeviceChange += new EventHandler(Context_DeviceChange);
            Context.DeviceChanged += new EventHandler(Context_DeviceChanged);
            
            LiveViewMouseDown += new EventHandler<MouseEventArgs>(Context_LiveViewMouseDown);
            LiveViewMouseUp += new EventHandler<MouseEventArgs>(Context_LiveViewMouseUp);
            LiveViewMouseMove += new EventHandler<MouseEventArgs>(Context_LiveViewMouseMove);
            Context.LiveViewKeyDown += new EventHandler<KeyEventArgs>(Context_LiveViewKeyDown);

            // A failure while loading is logged, and the plugin stays loaded without a script
            // list.
            try {
                LuaScriptManager.LoadScripts(PluginPath);
                UpdateRibbonScriptItemsList();
            } catch (Exception ex) {
                Util.Log.WriteException(ex);
            }

        }

        void Context_LiveViewKeyDown(object sender, KeyEventArgs e) {
            // Delete or Backspace removes the selected drawing object; with nothing selected the
            // key is ignored.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) {
                if (DrawingManager.SelectedObject != null) {
                    DrawingManager.DeleteObject(DrawingManager.SelectedObject);
                }
            }
        }

        private void Device_PropertyChanged(object sender, ImageSource.PropertyUpdateEventArgs e) {
            // After the format change, positions are rebuilt from relative values, the new size is
            // cached for drag clamping, and overlay handling resumes.
            switch (e.PropertyID) {
                case ImageSource.PropertyID.VideoFormat:
                    DrawingManager.OnRestoreFromRelativeLocation();
                    _deviceWidth = Context.Device.VideoFormatCurrent.Width;
                    _deviceHeight = Context.Device.VideoFormatCurrent.Height;

                    _isReady = true;
                    break;
            }
        }

        private void Device_PropertyChange(object sender, ImageSource.PropertyUpdateEventArgs e) {
            // Before the format change, positions are saved as relative values and overlay
            // handling pauses until the changed event.
            switch (e.PropertyID) {
                case ImageSource.PropertyID.VideoFormat:
                    DrawingManager.OnStoreRelativePositions();
                    _isReady = false;
                    break;
            }
        }

        private void Context_DeviceChange(object sender, EventArgs e) {
            // Stores positions from the outgoing device, only while it is still valid.
            if (Context.Device != null && Context.Device.DeviceValid) {
                DrawingManager.OnStoreRelativePositions();
            }

        }

        private void _cboScripts_ItemClick(object sender, EventArgs e) {
            var menuItem = (PluginInterface.IMenuListItem)sender;
            // The menu item's text is matched against FileName, which ScriptItem.ToString returns.
            // An unmatched item changes nothing.
            var item = LuaScriptManager.Items.FirstOrDefault(i => i.FileName == menuItem.ToString());

            if (item != null) {
                item.Enabled = menuItem.Checked;
                LuaScriptManager.Update(item);
                // The editor's list is refreshed only if its window exists.
                if (_editor != null && _editor.Created) {
                    _editor.UpdateScriptList();
                }
            }
        }

        public override void OnClose() {
            try {
                // Scripts are saved before the manager closes them; any exception is logged.
                LuaScriptManager.SaveScripts(PluginPath);
                LuaScriptManager.OnClose();
            } catch (Exception ex) {
                Util.Log.WriteException(ex);
            }
        }

        public override void SetLanguage(string lang) {
            Util.LocalizationManager.Resource = Localization.ResourceManager;

            Util.LocalizationManager.UpdateFields(this.GetType().Name, this);
        }

        public override bool HasOverlay {
            get { return true; }
        }

        public override void RenderOverlay(Bitmap image) {
            // Drawing objects are rendered first, so script output appears on top of them.
            lock (_overlayRenderLock) {
                using (PluginInterface.GDIRenderer r = PluginInterface.GDIRenderer.FromImage(image)) {
                    DrawingManager.Render(r);
                    LuaScriptManager.Render(r, Context);
                }
            }

        }

        private ScriptEditor ScriptEditor {
            get {
                // A new editor is created when none exists or the previous one was disposed, and
                // its handlers are attached once per instance. Every list-changing handler ends by
                // rebuilding the ribbon list, even when the action throws.
                if (_editor == null || _editor.IsDisposed) {
                    _editor = new ScriptEditor(Context, LuaScriptManager.Items);
                    _editor.Visible = false;
                    _editor.ScriptFilesChanged += new EventHandler<ScriptEditor.ScriptItemEventArgs>((s, e) => {
                        try {
                            LuaScriptManager.Update(e.Item);
                            UpdateRibbonScriptItemsList();
                        } finally {
                            UpdateRibbonScriptItemsList();
                        }
                    });
                    _editor.ScriptFileSaved += new EventHandler<ScriptEditor.ScriptItemEventArgs>((s, e) => {
                        try {
                            // The source is written to the plugin directory under the item's file
                            // name; an error is shown in a message box.
                            string fileName = Path.Combine(PluginPath, e.Item.FileName);
                            System.IO.File.WriteAllText(fileName, e.Item.Source);
                        } catch (Exception ex) {
                            MessageBox.Show(ex.ToString());
                        }
                    });
                    _editor.ScriptItemDelete += new EventHandler<ScriptEditor.ScriptItemEventArgs>((s, e) => {
                        try {
                            LuaScriptManager.Remove(e.Item);
                            // The editor receives the manager's list again after each removal or
                            // move, so its view follows the new order.
                            _editor.Items = LuaScriptManager.Items;
                        } finally {
                            UpdateRibbonScriptItemsList();
                        }
                    });
                    _editor.ScriptItemUp += new EventHandler<ScriptEditor.ScriptItemEventArgs>((s, e) => {
                        try {
                            LuaScriptManager.MoveUp(e.Item);
                            _editor.Items = LuaScriptManager.Items;
                        } finally {
                            UpdateRibbonScriptItemsList();
                        }
                    });
                    _editor.ScriptItemDown += new EventHandler<ScriptEditor.ScriptItemEventArgs>((s, e) => {
                        try {
                            LuaScriptManager.MoveDown(e.Item);
                            _editor.Items = LuaScriptManager.Items;
                        } finally {
                            UpdateRibbonScriptItemsList();
                        }
                    });
                    _editor.NewScriptItem += new EventHandler<ScriptEditor.NewItemEventArgs>((s, e) => {
                        try {
                            try {
                                string filename = e.Filename;
                                // A name without an extension gets ".lua", e.g. "clock" becomes
                                // "clock.lua". The script is registered under the file name of the
                                // path returned by UpdateFilename, and an empty file is created
                                // there.
                                if (!Path.HasExtension(filename)) {
                                    filename += ".lua";
                                }
                                string fullpath = Path.Combine(PluginPath, filename);
                                fullpath = Util.Serialization.UpdateFilename(fullpath);
                                LuaScriptManager.CreateScript(Path.GetFileName(fullpath));
                                var fs = System.IO.File.CreateText(fullpath);
                                fs.Close();
                                _editor.Items = LuaScriptManager.Items;
                            } catch (System.IO.IOException ex) {
                                MessageBox.Show(ex.ToString());
                            } catch (Exception ex) {
                                MessageBox.Show(ex.ToString());
                            }
                        } finally {
                            UpdateRibbonScriptItemsList();
                        }
                    });
                }
                return _editor;
            }
        }

        void Context_DeviceChanged(object sender, EventArgs e) {
            // A new valid device gets the image and property handlers, its size is cached, every
            // script is updated, and drawing positions are restored from relative values.
            if (Context.Device != null && Context.Device.DeviceValid) {
                Context.Device.ImageReady += new EventHandler<ImageSource.ImageReadyEventArgs>(Device_ImageReady);
                Context.Device.PropertyBeforeChange += new EventHandler<ImageSource.PropertyUpdateEventArgs>(Device_PropertyChange);
                Context.Device.PropertyChanged += new EventHandler<ImageSource.PropertyUpdateEventArgs>(Device_PropertyChanged);
                _deviceWidth = Context.Device.VideoFormatCurrent.Width;
                _deviceHeight = Context.Device.VideoFormatCurrent.Height;

                foreach (var s in LuaScriptManager.Items) {
                    LuaScriptManager.Update(s);
                }
                DrawingManager.OnRestoreFromRelativeLocation();
            }
        }

        void Device_ImageReady(object sender, ImageSource.ImageReadyEventArgs e) {
            // Each image from the device is passed on to the scripts.
            LuaScriptManager.ImageReady(e.ImageDescriptor);
        }

        private void Context_LiveViewMouseMove(object sender, MouseEventArgs e) {
            mouseX = e.X;
            mouseY = e.Y;
            // The statics let script modules read the cursor position.
            BaseScriptModule._MouseX = mouseX;
            BaseScriptModule._MouseY = mouseY;
        }

        private void Context_LiveViewMouseUp(object sender, MouseEventArgs e) {
            // Capture is released only if this plugin holds it.
            if (Context.CapturedPlugin == this) {
                Context.SetCapture(null);
            }

            mouseDown = false;
            // _MouseDown is a bit mask: left 1, right 2, middle 4 (what MouseDown(3) reads).
            if (MouseButtons.Left == e.Button) BaseScriptModule._MouseDown &= ~1;
            else if (MouseButtons.Right == e.Button) BaseScriptModule._MouseDown &= ~2;
            else if (MouseButtons.Middle == e.Button) BaseScriptModule._MouseDown &= ~4;
        }

        private void Context_LiveViewMouseDown(object sender, MouseEventArgs e) {
            // Only the left button drives selection and dragging. Capture is taken only when an
            // object lies under the cursor.
            if (MouseButtons.Left == e.Button) {
                if (DrawingManager.Pick(new Point(e.X, e.Y)) != null) {
                    Context.SetCapture(this);
                }
                mouseDown = true;
            }

            // Sets the script-visible button bit; the release handler clears the same bit.
            if (MouseButtons.Left == e.Button) BaseScriptModule._MouseDown |= 1;
            else if (MouseButtons.Right == e.Button) BaseScriptModule._MouseDown |= 2;
            else if (MouseButtons.Middle == e.Button) BaseScriptModule._MouseDown |= 4;
        }

        private void Context_LiveViewRenderOverlay(object sender, PluginInterface.RenderOverlayEventArgs e) {
            if (!_isReady) return;

            // Compared with the previous frame, so a drag moves by what happened since the last
            // overlay render.
            bool mouseMoved = mouseLastX != mouseX || mouseLastY != mouseY;
            if (mouseDown) {
                // A press that began since the last frame selects whatever Pick returns; a null
                // result leaves nothing selected.
                if (!mouseWasDown) {
                    DrawingManager.SelectedObject = DrawingManager.Pick(new Point(mouseX, mouseY));

                    if (_propertiesDialog != null && _propertiesDialog.Created) {
                        _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
                    }
                }
                else if (mouseMoved && DrawingManager.SelectedObject != null && !DrawingManager.SelectedObject.LockLocation) {
                    var obj = DrawingManager.SelectedObject;
                    // Both points are converted to data coordinates, so the delta is independent
                    // of the window's scaling. A delta of 12 moves an object at X 100 to 112
                    // before clamping.
                    var ptNow = Context.DataPointFromWindowPoint(new PointF(mouseX, mouseY));
                    var ptLast = Context.DataPointFromWindowPoint(new PointF(mouseLastX, mouseLastY));
                    
                    // The location is clamped to keep the object inside the frame by its drawn
                    // size, e.g. width 640, object drawn 200 wide allows x from 0 to 440. If the
                    // object is larger than the frame, Max puts it at 0.
                    float x = Math.Max(0, Math.Min((obj.Location.X + (ptNow.X - ptLast.X)), _deviceWidth - obj.Size.Width));
                    float y = Math.Max(0, Math.Min((obj.Location.Y + (ptNow.Y - ptLast.Y)), _deviceHeight - obj.Size.Height));
                    DrawingManager.SelectedObject.Location = new PointF(x, y);

                    if (_propertiesDialog != null && _propertiesDialog.Created) {
                        _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
                    }
                }
            }

            // Saved for the next frame's press and move tests.
            mouseLastX = mouseX;
            mouseLastY = mouseY;
            mouseWasDown = mouseDown;

            var dpi = (float)Context.GetExternalValue("PluginMeasurement.CurrentDPI");

            lock (_overlayRenderLock) {
                DrawingManager.Render(e.Renderer);
                LuaScriptManager.Render(e.Renderer, Context);
            }

            // Read here, then set on the editor through BeginInvoke so the assignment runs on the
            // editor's UI thread.
            string error = LuaScriptManager.RuntimeError;

            if (_editor != null && _editor.Created) {
                _editor.BeginInvoke(new MethodInvoker(() => {
                    _editor.RuntimeError = error;
                }));
            }
        }

        private void _cmdShowEditor_Click(object sender, EventArgs e) {
            // Shown as a window owned by the main form only when hidden; focus is given in either
            // case.
            if (!ScriptEditor.Visible) {
                ScriptEditor.StartPosition = FormStartPosition.CenterParent;
                ScriptEditor.Show(Context.MainForm);
            }
            ScriptEditor.Focus();
        }

        private void _cmdProperties_Click(object sender, EventArgs e) {
            // A dialog is created when none exists or the previous one was closed. Each change
            // handler writes the dialog value straight into the currently selected object.
            if (_propertiesDialog == null || !_propertiesDialog.Created) {
                _propertiesDialog = new PropertiesDialog();
                _propertiesDialog.PositionChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.Location = _propertiesDialog.ImageLocation;
                }
                );
                _propertiesDialog.ScalingChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.Size = _propertiesDialog.ImageScaling;
                });

                _propertiesDialog.ColorChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.Color = _propertiesDialog.ImageColor;
                });
                _propertiesDialog.AlphaChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.Alpha = _propertiesDialog.ImageAlpha;
                });
                _propertiesDialog.FilterChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.Filter = _propertiesDialog.ImageFilter;
                });
                _propertiesDialog.LockPositionChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.LockLocation = _propertiesDialog.LockPosition;
                });
                _propertiesDialog.AutoReloadChanged += new EventHandler((s, args) => {
                    DrawingManager.SelectedObject.AutoReload = _propertiesDialog.AutoReload;
                });


                _propertiesDialog.Show(Context.MainForm);
                // The selection is assigned after Show, once the dialog is created.
                _propertiesDialog.SelectedObject = DrawingManager.SelectedObject;
            }
            _propertiesDialog.Focus();
        }

        private void _cmdImportImage_Click(object sender, EventArgs e) {
            using (var fd = new OpenFileDialog()) {
                fd.Multiselect = true;
                fd.DefaultExt = "jpg";
                fd.Filter = ImageFormatsFilter;
                fd.FilterIndex = 0;
                fd.AddExtension = true;
                fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fd.RestoreDirectory = true;
                fd.Title = "Import Image";
                // Every chosen file that still exists becomes an image drawing object.
                if (fd.ShowDialog() == DialogResult.OK) {
                    foreach (var fileName in fd.FileNames) {
                        if (System.IO.File.Exists(fileName)) {
                            DrawingManager.CreateImageDrawingObj(fileName);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the open-file filter from the installed GDI+ encoders: one "Name (exts)|exts"
        /// pair per codec, the first with no leading separator and later ones after "|", then an
        /// "All Documents" pair whose pattern joins every codec's extensions with ";".
        /// </summary>
        private string ImageFormatsFilter {
            get {

                string filter = String.Empty;
                System.Drawing.Imaging.ImageCodecInfo[] codecs;
                codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                string sep= string.Empty;

                string ext ="";
                foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs) {
                    string codecName
                        = codec.CodecName.Substring(8).Replace("Codec", "Files").Trim();

                    filter = String.Format("{0}{1}{2} ({3})|{3}", filter, sep, codecName, codec.FilenameExtension);
                    sep = "|";
                    ext +=codec.FilenameExtension + ";";
                    
                }
                filter = String.Format("{0}{1}{2} ({3})|{3}", filter, sep, "All Documents", ext);
                return filter;
            }
        }

        #region Initialize Component

        /// <summary>
        /// Initializes the plugin's components and ribbon bar
        /// </summary>
        public void InitializeComponent() {
            MENU.Tab = Localization.PluginDrawing__tab;
            _cmdEditScrits = Context.AddMenuButton(MENU.Tab, MENU.GroupEdit, "Edit Scripts");
            _cmdEditScrits.ButtonImagePosition = PluginInterface.ImagePosition.Right;
            _cmdEditScrits.Image = new System.Drawing.Bitmap(GetType(), "images.lua.png");
            _cmdEditScrits.Click += new EventHandler(_cmdShowEditor_Click);

            _cboScripts = Context.AddMenuButtonList(MENU.Tab, MENU.GroupEdit, "Scripts");
            _cboScripts.Image = new System.Drawing.Bitmap(GetType(), "images.enabled_scripts.png");
            _cboScripts.ItemClick += new EventHandler(_cboScripts_ItemClick);
            _cboScripts.AutoCheckOnClick = true;
            _cboScripts.MultiSelectEnabled = true;

            Context.AddMenuButton(MENU.Tab, MENU.GroupTools, "Import Image").Click += new EventHandler(_cmdImportImage_Click);
            Context.AddMenuButton(MENU.Tab, MENU.GroupConfig, "Properties").Click += new EventHandler(_cmdProperties_Click);

        }

        #endregion
    }


}
