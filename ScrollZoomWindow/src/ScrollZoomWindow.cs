/*
 * Shows camera frames in a control through a hardware renderer that runs on its own render thread,
 * with zoom, pan, flip and rotation. Frames arrive through UpdateImage, which copies them under
 * _lock into a reused bitmap and raises a volatile flag. The render thread consumes that flag and
 * the init and resize flags in OnRender: it recreates the renderer, resizes it, uploads the
 * texture, then draws the frame, the overlay event and the GUI layer. A one-shot timer re-arms
 * itself every 16 ms to fade the zoom label and request a redraw. Pan, zoom, angle and coordinate
 * conversion go through ScrollZoomController.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

using Rendering;
using GraphicsGui;
using BRARERIX.Graphics;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Start and End switch the State between live frames and the waiting indicator, and the State
    /// decides what Render draws.
    /// </summary>
    public class ScrollZoomWindow : UserControl
    {
        /// <summary>
        /// Raised after every mouse-wheel step and every ZoomFactor assignment, including the
        /// near-zero zoom set when a frame of a new size arrives.
        /// </summary>
        public event System.EventHandler ZoomChanged;
        /// <summary>
        /// When true, the right-button drag handlers return at once; wheel zoom is not blocked by
        /// it.
        /// </summary>
        public bool LockMouseEvents { get; set; }
        /// <summary>
        /// Raised once per drawn live frame, from OnRender on the render thread while _lock is
        /// held.
        /// </summary>
        public event EventHandler<OverlayUpdateEventArgs> OverlayUpdate;
        /// <summary>
        /// Raised by the VFlip and HFlip setters and whenever the controller raises
        /// DisplayParamsChanged.
        /// </summary>
        public event EventHandler DisplayParamsChanged;

        /// <summary>
        /// Renderer is set only inside this assembly, so handlers receive the renderer already set
        /// to blending, point filtering, unit scaling, no rotation, white and full alpha, with the
        /// origin still at the drawing origin.
        /// </summary>
        public class OverlayUpdateEventArgs : EventArgs
        {
            public IRenderer Renderer { get; internal set; }

            public OverlayUpdateEventArgs()
            {
            }
        }

        protected virtual void OnOverlayUpdate(OverlayUpdateEventArgs e)
        {
            if (OverlayUpdate != null)
            {
                OverlayUpdate(this, e);
            }
        }

        protected virtual void OnDisplayParamsChanged()
        {
            if (DisplayParamsChanged != null)
            {
                DisplayParamsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs OnRender through its OnRender event and disposes the renderer through OnClose; it
        /// is stopped when the control is disposed.
        /// </summary>
        private RenderThread _renderThread = new RenderThread();
        private IntPtr _windowHandle;
        private IRenderer _renderer;
        /// <summary>
        /// Texture holder for the current image size; it is built against a particular renderer, so
        /// it is rebuilt whenever the renderer or the image size changes.
        /// </summary>
        private ImageFrame _currentFrame;
        /// <summary>
        /// The three volatile flags are raised from UI or caller threads and cleared only by
        /// OnRender on the render thread, which reads them under _lock.
        /// </summary>
        private volatile bool _updateTexture;
        private volatile bool _initRenderer;
        private volatile bool _resizeGraphics;
        private ScrollZoomController _controller;
        /// <summary>
        /// Last right-button mouse position; null until the first right press, after which every
        /// right-drag move replaces it so panning is incremental.
        /// </summary>
        private Point? _dragOrigin;
        /// <summary>
        /// Guards _newImage between UpdateImage on the caller's thread and the texture upload in
        /// OnRender.
        /// </summary>
        private object _lock = new object();
        private System.Threading.Timer _timer;
        private MyLabel _lblStateInfo;
        private MyLabel _lblZoomInfo;
        private MyProgressBar _progressAutoFocus;
        private LoadingInfo _loadingInfo;
        private volatile bool _isWaiting;
        private System.Threading.Timer _waittimer;
        /// <summary>
        /// Private copy of the latest frame; null means no frame since the last State change, which
        /// makes Live show the loading indicator.
        /// </summary>
        private Bitmap _newImage;
        private ViewState _state = ViewState.None;
        private bool _controlEnable;
        private volatile bool _vFlip;
        private volatile bool _hFlip;

        private MyPanel _scrollZoomPanel;
        private System.ComponentModel.IContainer components;

        public ScrollZoomWindow()
        {
            InitializeComponent();
            MyGui.Init(this);
            InitializeOverlay();

            State = ViewState.None;

            RegionEnabled = true;

            // Events and Event Handlers.
            Disposed += new EventHandler(ScrollZoomWindow_Disposed);
            MouseDown += new MouseEventHandler(control_MouseDown);
            MouseMove += new MouseEventHandler(control_MouseMove);
            MouseDoubleClick += new MouseEventHandler(control_MouseDoubleClick);
            this.ParentChanged += new EventHandler(control_ParentChanged);
            Paint += new PaintEventHandler(control_Paint);
            Resize += new EventHandler(control_Resize);

            _controller = new ScrollZoomController(this);
            _controller.ImageSize = new Size(256, 256);
            _controller.DisplayParamsChanged += new EventHandler(_controller_DisplayParamsChanged);

            VFlip = false;
            HFlip = false;

            // Reading Handle creates the window handle if needed; keeping it in a field lets the
            // render thread initialise the renderer without touching the control.
            _windowHandle = Handle;

            if (DesignMode == false)
            {
                SetStyle(ControlStyles.Opaque, true);

                // One-shot timer: each tick re-arms itself for 16 ms after its own work, so ticks
                // cannot overlap and run at most about 60 times a second.
                _timer = new System.Threading.Timer((object o) =>
                {
                    try
                    {
                        OnUpdateZoomInfo();
                        Redraw();
                        _timer.Change(16, Timeout.Infinite);
                    }
                    catch (Exception ex)
                    {
                        Util.Log.WriteException(ex);
                    }
                });
                _renderThread.OnRender += (object s, EventArgs e) =>
                {
                    OnRender();
                };
                // When the render thread closes, the renderer is disposed and the init flag is set
                // so a later OnRender builds a fresh one.
                _renderThread.OnClose += (object s, EventArgs e) =>
                {
                    _renderer.Dispose();
                    _initRenderer = true;
                };

                // Setting the flag before the thread starts makes the first OnRender create the
                // renderer on the render thread.
                _initRenderer = true;
                _renderThread.Start();
                _timer.Change(16, Timeout.Infinite);
            }
        }

        void _controller_DisplayParamsChanged(object sender, EventArgs e)
        {
            OnDisplayParamsChanged();
        }

        void ScrollZoomWindow_Disposed(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
            if (_renderThread != null)
            {
                _renderThread.Stop();
            }
        }

        void control_ParentChanged(object sender, EventArgs e)
        {
            MouseWheel -= new MouseEventHandler(control_MouseWheel);
            MouseWheel += new MouseEventHandler(control_MouseWheel);
        }

        /// <summary>
        /// Zooms around the pointer: the data point under the pointer is taken before zooming and
        /// the cursor is moved afterwards to where that data point now sits. A positive delta zooms
        /// by 1.2, a negative one by 1/1.2; a zero delta leaves the zoom unchanged but still raises
        /// ZoomChanged.
        /// </summary>
        void control_MouseWheel(object sender, MouseEventArgs e)
        {
            Point containerPoint = e.Location;

            System.Drawing.PointF dataPoint = _controller.DataPointFromWindowPoint(
                containerPoint.ToPointF());
            if (e.Delta < 0)
            {
                _controller.Zoom(containerPoint, 1.0f / 1.2f);
            }
            else if (e.Delta > 0)
            {
                _controller.Zoom(containerPoint, 1.2f);
            }
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new EventArgs());
            }
            Cursor.Position = PointToScreen(_controller.WindowPointFromDataPoint(dataPoint).Round());
            // Restores the zoom label to full alpha so the timer shows the new percentage and
            // fades it out.
            ShowZoomInfo();
        }

        void control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Only the right button starts a pan; other buttons are ignored.
        /// </summary>
        void control_MouseDown(object sender, MouseEventArgs e)
        {
            if (LockMouseEvents) return;
            if (e.Button == MouseButtons.Right)
            {
                _dragOrigin = e.Location;
                Cursor.Current = Cursors.Hand;
            }
        }

        void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (LockMouseEvents) return;
            if (e.Button == MouseButtons.Right)
            {
                if (_dragOrigin != null)
                {
                    // Translation is the previous position minus the current one, so dragging from
                    // (100,100) to (110,105) passes (-10,-5) to the controller.
                    Point translation = _dragOrigin.Value - ExtensionMethods.ToSize(e.Location);
                    _controller.Move(translation);
                }
                _dragOrigin = e.Location;
                Cursor.Current = Cursors.Hand;
            }
        }

        /// <summary>
        /// The controller learns the new size at once; the renderer is resized later on the render
        /// thread through the flag. Any exception here is swallowed.
        /// </summary>
        void control_Resize(object sender, EventArgs e)
        {
            try
            {
                _controller.NotifyResize(ClientRectangle.Size);
                _resizeGraphics = true;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Outside design mode the control is opaque and the renderer paints it, so this handler
        /// only fills the background in the designer.
        /// </summary>
        void control_Paint(object sender, PaintEventArgs pe)
        {
            if (DesignMode)
            {
                Brush solidBrush = new SolidBrush(Color.FromArgb(22, 81, 156));
                pe.Graphics.FillRectangle(solidBrush, pe.ClipRectangle);
            }
        }

        /// <summary>
        /// Replaces any existing renderer and rebuilds the frame against the new one, since the old
        /// frame belongs to the disposed renderer. Any failure while creating it is rethrown as a
        /// single generic exception, which OnRender logs; because OnRender clears _initRenderer
        /// only after Init returns, the next render retries.
        /// </summary>
        private void CreateRenderer()
        {
            // Disposes the renderer if already exists.
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }

            // Creates a renderer.
            try
            {
                DoubleBuffered = false;
                _renderer = new CalberioRenderer();
                _renderer.Init(_windowHandle);

                // Clears the current frame.
                if (_currentFrame != null)
                {
                    _currentFrame.Dispose();
                    _currentFrame = null;
                }

                // If it overflows the limitation, then uses multiple textures.
                _currentFrame =
                    new SplittedImageFrame(
                        _renderer,
                        _controller.ImageSize.Width,
                        _controller.ImageSize.Height);

                Renderer calberio =
                    ((CalberioRenderer)_renderer).CalbeRio;
                string driverName =
                    calberio.GetDriverName();
                if (String.IsNullOrEmpty(driverName) == true)
                {
                    Util.Log.WriteLine("Internal CalbeRio driver is not valid.");
                }
                else
                {
                    Util.Log.WriteLine("Internal CalbeRio driver: " + driverName);
                }
            }
            catch
            {
                throw new Exception("Failed to create CalbeRio renderer.");
            }

            // Clear colour and origin are set after the try block, so they are applied only to a
            // renderer that was created without error.
            _renderer.ClearColor = Color.FromArgb(22, 81, 156);
            _renderer.Origin = new PointF(0, 0);

            MyGui.Reset(_renderer);
        }

        /// <summary>
        /// Runs each frame under _lock. The order matters: creating the renderer forces a resize,
        /// and both a new renderer and a resize force a texture upload, so one pass after
        /// initialisation does all three before drawing. If Flip throws, the renderer is reset and,
        /// when the reset succeeds, the texture is uploaded again on the next pass.
        /// </summary>
        private void OnRender(PaintEventArgs pe = null)
        {
            try
            {
                lock (_lock)
                {
                    if (_initRenderer)
                    {
                        Init();
                        _initRenderer = false;
                        _updateTexture = true;
                        _resizeGraphics = true;
                    }
                    if (_resizeGraphics)
                    {
                        _renderer.NotifyResize(ClientRectangle.Size);
                        _resizeGraphics = false;
                        _updateTexture = true;
                    }
                    if (_updateTexture)
                    {
                        UpdateImageInternal();
                        _updateTexture = false;
                    }

                    Render(pe);
                    try
                    {
                        _renderer.Flip(pe);
                    }
                    catch
                    {
                        if (_renderer.Reset())
                        {
                            _updateTexture = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Util.Log.WriteLine("Exception in ScrollAndZoomWindow::OnRender().");
                Util.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Setting any state drops the held frame, so entering Live shows the loading indicator
        /// until the next UpdateImage.
        /// </summary>
        public ViewState State
        {
            get { return _state; }
            set
            {
                _state = value;
                _newImage = null;
            }
        }
        /// <summary>
        /// Picks one of three layouts: None shows the control's Name centred, Wait or Live without
        /// a frame shows the loading indicator, and Live with a frame draws the image, the overlay
        /// and the GUI layer.
        /// </summary>
        private void Render(PaintEventArgs pe = null)
        {
            try
            {
                _renderer.ClearColor = Color.White;
                _renderer.Cls();

                if (State == ViewState.None)
                {
                    _lblZoomInfo.Visible = false;
                    _loadingInfo.Visible = false;
                    _lblStateInfo.Visible = true;
                    _lblStateInfo.Text = this.Name;
                    // Centres the label: for a 400x300 control and a 100x30 label it is placed at
                    // (150,135).
                    _lblStateInfo.Location = new Point(Size.Width / 2 - _lblStateInfo.Size.Width / 2, Size.Height / 2 - _lblStateInfo.Size.Height / 2);
                    _lblStateInfo.Alpha = 1;

                    MyGui.Render();
                }
                else if (State == ViewState.Wait || (State == ViewState.Live && _newImage == null))
                {
                    _lblZoomInfo.Visible = false;
                    _loadingInfo.Visible = true;
                    _lblStateInfo.Visible = false;
                    _loadingInfo.Location = new Point(this.Size.Width / 2, this.Size.Height / 2);

                    MyGui.Render();
                }
                else if (State == ViewState.Live && _newImage != null)
                {
                    _loadingInfo.Visible = false;
                    _lblStateInfo.Visible = false;

                    PointF center = new PointF((float)Size.Width / 2, (float)Size.Height / 2);
                    // Flips are drawn by negating the zoom on one axis; HFlip with zoom 1.5 draws
                    // with -1.5 horizontally and 1.5 vertically.
                    float zoomFactorX = HFlip ? ZoomFactor * -1 : ZoomFactor;
                    float zoomFactorY = VFlip ? ZoomFactor * -1 : ZoomFactor;
                    _renderer.Blending = Rendering.BlendMode.Overwrite;
                    // Below 2x zoom pixels are sampled nearest-neighbour, and from 2x up they are
                    // smoothed linearly.
                    _renderer.Filter = ZoomFactor < 2 ? Rendering.FilterMode.Point : Rendering.FilterMode.Linear;
                    _renderer.Alpha = 1.0f;

                    _renderer.Color = Color.White;
                    _renderer.Origin = Origin;

                    // The frame is centred on the middle of the control, while the controller's
                    // drawing origin set just above carries the pan offset.
                    _currentFrame.Render(_renderer, center.X, center.Y, Angle, zoomFactorX, zoomFactorY);

                    // call overlay event.
                    _renderer.Filter = Rendering.FilterMode.Point;
                    _renderer.Blending = Rendering.BlendMode.Alpha;

                    _renderer.Color = Color.White;
                    _renderer.Alpha = 1.0f;
                    _renderer.Scaling = new SizeF(1, 1);
                    _renderer.Rotation = 0;
                    OverlayUpdateEventArgs overlayUpdateEventArgs = new OverlayUpdateEventArgs();
                    overlayUpdateEventArgs.Renderer = _renderer;
                    OnOverlayUpdate(overlayUpdateEventArgs);

                    MyGui.Render();

                    // Leaves the renderer with zero origin and unit scaling for the next pass.
                    _renderer.Color = Color.FromArgb(211,211,211);
                    _renderer.Origin = new PointF(0, 0);
                    _renderer.Scaling = new SizeF(1, 1);
                    _renderer.Rotation = 0;
                    _renderer.Alpha = 1;
                }
            }
            catch (Exception ex)
            {
                Util.Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Draws a 19-pixel ruler strip along the top and left edges with ticks every 10 pixels;
        /// ticks at multiples of 100 span the full strip, so x=100 draws from 0 to 19 while x=10
        /// draws only from 15 to 19.
        /// </summary>
        private void RenderRulers()
        {
            _renderer.Blending = Rendering.BlendMode.Overwrite;
            _renderer.Filter = Rendering.FilterMode.Point;
            _renderer.Alpha = 1.0f;

            _renderer.Color = Color.FromArgb(241, 243, 248);
            _renderer.Origin = new PointF(0, 0);
            _renderer.Scaling = new SizeF(1, 1);
            _renderer.Rotation = 0;
            _renderer.DrawFilledRectangle(0, 0, ClientRectangle.Width, 19);
            _renderer.DrawFilledRectangle(0, 0, 19, ClientRectangle.Height);

            _renderer.Color = Color.FromArgb(142, 156, 175);
            _renderer.DrawLine(19, 19, ClientRectangle.Width, 19);
            _renderer.DrawLine(19, 19, 19, ClientRectangle.Height);

            int GRID = 10;
            int SCALING = 100;
            for (int x = 0; x < ClientRectangle.Width; x += GRID)
            {
                if (x % SCALING == 0)
                {
                    _renderer.DrawLine(19 + x, 0, 19 + x, 19);
                }
                else
                {
                    _renderer.DrawLine(19 + x, 15, 19 + x, 19);
                }
            }
            for (int y = 0; y < ClientRectangle.Height; y += GRID)
            {
                if (y % SCALING == 0)
                {
                    _renderer.DrawLine(0, 19 + y, 19, 19 + y);
                }
                else
                {
                    _renderer.DrawLine(15, 19 + y, 19, 19 + y);
                }
            }
        }

        /// <summary>
        /// Uploads the held frame to the texture; it runs on the render thread under _lock. A frame
        /// of a new size updates the controller's image size, rebuilds the split frame and sets a
        /// near-zero zoom through the ZoomFactor setter, which also shows the zoom label and raises
        /// ZoomChanged. A MaxTextureSizeException sets the init flag so the renderer is rebuilt;
        /// any other exception from the upload is swallowed.
        /// </summary>
        private void UpdateImageInternal()
        {
            if (_newImage != null)
            {
                try
                {
                    bool reset = false;
                    if (_controller.ImageSize != _newImage.Size)
                    {
                        _controller.ImageSize = _newImage.Size;
                        {
                            _controller.NotifyResize(ClientRectangle.Size);
                        }

                        // Clears the current frame.
                        if (_currentFrame != null)
                        {
                            _currentFrame.Dispose();
                            _currentFrame = null;
                        }

                        // If it overflows the limitation, then uses multiple textures.
                        _currentFrame =
                            new SplittedImageFrame(
                                _renderer,
                                _controller.ImageSize.Width,
                                _controller.ImageSize.Height);

                        ZoomFactor = 0.00000001f;
                    }
                    if (reset == true)
                    {
                        throw new System.InvalidOperationException();
                    }
                    _currentFrame.UpdateContent(_newImage);
                }
                catch (InvalidOperationException)
                {
                    _initRenderer = true;
                }
                catch (MaxTextureSizeException)
                {
                    // 최대 해상도를 초과하는 영상이 입력되었기 때문에 예외가 발생했습니다.
                    _initRenderer = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Called from OnRender on the render thread whenever the init flag is set.
        /// </summary>
        public void Init()
        {
            CreateRenderer();
            ShowZoomInfo();
        }

        /// <summary>
        /// Reads a colour table from an image laid out as 16 tiles of 16x16 pixels, four tiles per
        /// row. Each tile becomes a 1024-byte slice of 16 rows of 64 bytes with 4 bytes per cell,
        /// written as B, G, R; the fourth byte stays zero. Tile 5, for example, is read from pixel
        /// (16,16) and written from byte 5120.
        /// </summary>
        private byte[] GetLutData(String filename)
        {
            Bitmap lutImg = new Bitmap(filename);
            byte[] lutData = new byte[16384];
            int sliceSize = 1024;
            int lineSize = 64;

            int xOffset = 0;
            int yOffset = 0;

            for (int slice = 0; slice < 16; ++slice)
            {
                for (int row = 0; row < 16; ++row)
                {
                    for (int col = 0; col < 16; ++col)
                    {
                        Color c = lutImg.GetPixel(xOffset + col, yOffset + row);
                        lutData[(col * 4) + (row * lineSize) + (slice * sliceSize)] = c.B;
                        lutData[(col * 4) + (row * lineSize) + (slice * sliceSize) + 1] = c.G;
                        lutData[(col * 4) + (row * lineSize) + (slice * sliceSize) + 2] = c.R;
                    }
                }

                xOffset += 16;

                // After four tiles the reading position wraps to the next row of tiles, 16 pixels
                // lower.
                if (xOffset >= 64)
                {
                    xOffset = 0;
                    yOffset += 16;
                }
            }
            return lutData;
        }

        public Point[] PerspectiveRoi
        {
            get;
            set;
        }

        public bool PerspectiveRoiEnabled
        {
            get;
            set;
        }

        public Size DataSize
        {
            get { return _controller.DataSize; }
        }

        /// <summary>
        /// Read by Render on the render thread, hence the volatile backing field.
        /// </summary>
        public bool VFlip
        {
            get { return _vFlip; }
            set
            {
                _vFlip = value;
                OnDisplayParamsChanged();
            }
        }

        public bool HFlip
        {
            get { return _hFlip; }
            set
            {
                _hFlip = value;
                OnDisplayParamsChanged();
            }
        }

        public Size SnapSize
        {
            get;
            set;
        }

        public bool RegionEnabled
        {
            get;
            set;
        }

        public bool ControlEnable
        {
            get { return _controlEnable; }
            set { _controlEnable = value; }
        }

        /// <summary>
        /// The timer calls this on every tick, so frames are requested continuously even without
        /// new images.
        /// </summary>
        public void Redraw(bool invoke = false)
        {
            _renderThread.Update();
        }

		/// <summary>
		/// Switches to waiting and drops the held frame so the loading indicator is shown.
		/// </summary>
		public void End()
		{
            _newImage = null;
            _loadingInfo.Location = new Point(this.Size.Width / 2, this.Size.Height / 2);
            _loadingInfo.Visible = true;
            State = ViewState.Wait;
		}

		/// <summary>
		/// Drops any old frame, so the Live view shows the loading indicator until the first new
		/// UpdateImage.
		/// </summary>
		public void Start()
		{
            _newImage = null;
            _loadingInfo.Visible = false;
            State = ViewState.Live;
		}

		/// <summary>
		/// Copies the caller's bitmap into _newImage, so the caller keeps ownership of img and may
		/// reuse it after the call. The buffer is reused while the size and pixel format stay the
		/// same and reallocated on a change; copy errors are written to the console and the flag is
		/// still raised.
		/// </summary>
		public void UpdateImage(Bitmap img, bool redraw=true)
		{
            int lastWidth, lastHeight;
            lock (_lock)
            {
                lastWidth = img.Width;
                lastHeight = img.Height;
                try
                {
                    if (_newImage != null)
                    {
                        if (_newImage.Width != img.Width || _newImage.Height != img.Height || _newImage.PixelFormat != img.PixelFormat)
                        {
                            _newImage.Dispose();
                            _newImage = null;
                        }
                    }
                    if (_newImage == null)
                    {
                        _newImage = new Bitmap(lastWidth, lastHeight, img.PixelFormat);
                    }
                    FillBuffer(img, _newImage);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            // Set outside the lock; the volatile write is enough for OnRender to see it on its
            // next pass.
            _updateTexture = true;
		}

		public PointF Origin
		{
			get
			{
                PointF p = _controller.DrawingOrigin;
                return new PointF(p.X, _controller.DrawingOrigin.Y);
			}
		}

        public int Angle
		{
			get{ return _controller.Angle; }
            set { _controller.Angle = value; }
        }

        /// <summary>
        /// Assigning the zoom also restarts the zoom label fade and raises ZoomChanged.
        /// </summary>
        public float ZoomFactor
        {
            get { return _controller.ZoomFactor; }
            set
            {
                _controller.ZoomFactor = value;

                ShowZoomInfo();

                if (ZoomChanged != null)
                {
                    ZoomChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Only the change from false to true starts the progress timer, so setting true twice does
        /// not start a second one; setting false hides the bar and disposes the timer.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            set
            {
                if (!_isWaiting && value)
                {
                    _isWaiting = value;
                    _progressAutoFocus.Value = 0;
                    _progressAutoFocus.Visible = true;

                    _waittimer = new System.Threading.Timer((object o) =>
                    {
                        OnUpdateAutofocusProgress();
                    });

                    // Fires immediately and then every 30 ms, each tick moving the bar one step.
                    _waittimer.Change(0, 30);
                }else if (!value)
                {
                    _isWaiting = value;
                    _progressAutoFocus.Visible = false;
                    if (_waittimer != null)
                    {
                        _waittimer.Dispose();
                        _waittimer = null;
                    }
                }
            }
        }

		/// <summary>
		/// Runs on a timer thread; keeps the bar centred horizontally and 75 pixels above the
		/// middle of the control.
		/// </summary>
		private void OnUpdateAutofocusProgress()
		{
			_progressAutoFocus.Value += 1;
            _progressAutoFocus.Location = new Point((int)((float)Size.Width / 2 - (float)_progressAutoFocus.Size.Width / 2), Size.Height / 2 - 75);
		}

		/// <summary>
		/// Maps a window rectangle to fractions of the displayed image, assuming the image is
		/// centred. Angles other than 0 and 180 swap width and height. With a 803x603 control, a
		/// 400x300 image, zoom 1 and angle 0, the image starts at (200,150), so (300,225,100,75)
		/// becomes (0.25,0.25,0.25,0.25). A zero zoom or an empty image gives infinite or NaN
		/// values.
		/// </summary>
		public RectangleF RectAbsoluteToRelative(RectangleF pixelRect)
		{
		    float angle = Angle;
		    float zoomFactor = this.ZoomFactor;
            RectangleF contentRect = new RectangleF(0, 0, this.Size.Width, this.Size.Height);
			float frameWidth, frameHeight;
			if (angle == 0 || angle == 180)
			{
                frameWidth = _controller.ImageSize.Width;
			}
			else
			{
                frameWidth = _controller.ImageSize.Height;
			}
            if (angle == 0 || angle == 180)
            {
                frameHeight = _controller.ImageSize.Height;
            }
            else
            {
                frameHeight = _controller.ImageSize.Width;
            }
			frameWidth *= zoomFactor;
			frameHeight *= zoomFactor;
			// The 3 pixels are subtracted from the control size before centring, matching the same
			// offset in PointAbsoluteToRelative.
			float x = (contentRect.Width - 3) / 2 - frameWidth / 2;
			float y = (contentRect.Height - 3) / 2 - frameHeight / 2;

			float realX = (pixelRect.Left - x) / frameWidth;
			float realY = (pixelRect.Top - y) / frameHeight;
			float dx = realX + pixelRect.Size.Width / frameWidth;
			float dy = realY + pixelRect.Size.Height / frameHeight;

            return new RectangleF(realX, realY, dx - realX, dy - realY);
		}

        public PointF DrawingOrigin
        {
            get
            {
                return _controller.DrawingOrigin;
            }
        }

        public Size ImageSize
        {
            get { return _controller.ImageSize; }
        }

		/// <summary>
		/// Same mapping as RectAbsoluteToRelative but for one point, clamped to 0..1 on each axis;
		/// with the image starting at x=200 and 400 pixels wide, x=100 gives -0.25, which becomes
		/// 0.
		/// </summary>
		public PointF PointAbsoluteToRelative(PointF p)
		{
            float angle = _controller.Angle;
            float zoomFactor = _controller.ZoomFactor;
            RectangleF contentRect = new RectangleF(0, 0, this.Size.Width, this.Size.Height);

            float frameWidth,frameHeight;
            if (angle == 0 || angle == 180)
            {
                frameWidth = _controller.ImageSize.Width;
            }
            else
            {
                frameWidth = _controller.ImageSize.Height;
            }
            if (angle == 0 || angle == 180)
            {
                frameHeight = _controller.ImageSize.Height;
            }
            else
            {
                frameHeight = _controller.ImageSize.Width;
            }
            frameWidth *= zoomFactor;
            frameHeight *= zoomFactor;

            float x = (contentRect.Width - 3) / 2 - frameWidth / 2;
            float y = (contentRect.Height - 3) / 2 - frameHeight / 2;

            float realX = (p.X - x) / frameWidth;

            if (realX < 0)
            {
                realX = 0;
            }
            else if (realX > 1)
            {
                realX = 1;
            }
            float realY = (p.Y - y) / frameHeight;

            if (realY < 0)
            {
                realY = 0;
            }
            else if (realY > 1)
            {
                realY = 1;
            }

            return new PointF(realX, realY);
		}

		public PointF WindowPointFromDataPoint(PointF p)
		{
            return _controller.WindowPointFromDataPoint(p);
		}

		public PointF DataPointFromWindowPoint(PointF windowPoint)
		{
            return _controller.DataPointFromWindowPoint(windowPoint);
		}

        /// <summary>
        /// Called on every timer tick: the label loses 0.05 alpha per tick, so a full fade from 1
        /// takes 20 ticks. The text is the zoom truncated to a whole percent, so 1.234 shows 123%.
        /// </summary>
        private void OnUpdateZoomInfo()
        {
            _lblZoomInfo.Alpha = Math.Max(0, _lblZoomInfo.Alpha-0.05f);

            if (_lblZoomInfo.Alpha > 0)
            {
                _lblZoomInfo.Text = ((int)(ZoomFactor * 100)).ToString() + "%";
                SizeF t = _lblZoomInfo.TextSize;
                // The label is 42 pixels wider and 12 taller than its text, and the offsets of 21
                // and 6 centre that padded box on the control.
                _lblZoomInfo.Location = new Point(this.Size.Width / 2 - (int)(t.Width) / 2 - 21, this.Size.Height / 2 - (int)t.Height / 2 - 6);
                _lblZoomInfo.Size = new Size((int)t.Width + 42, (int)t.Height + 12);
                _lblZoomInfo.Visible = true;
            }else if (_lblZoomInfo.Visible)
            {
                _lblZoomInfo.Visible = false;
            }
        }
        /// <summary>
        /// Builds the GUI layer once: a large panel on layer 10000 that holds the zoom label, the
        /// autofocus bar, the loading indicator and the state label. None of them take mouse
        /// events, so the control's own mouse handlers still receive them.
        /// </summary>
        private void InitializeOverlay()
        {
            _scrollZoomPanel = new MyPanel();
            _scrollZoomPanel.Location = new Point(0, 0);
            _scrollZoomPanel.Size = new Size(2500, 2500);
            _scrollZoomPanel.Name = "ScrollZoomLayer";
            _scrollZoomPanel.Layer = 10000;

            _lblZoomInfo = new MyLabel("dassdfsdfsdfsdf");
            _lblZoomInfo.Visible = true;
            _lblZoomInfo.BackColor = Color.FromArgb(150, 50, 50, 50);
            _lblZoomInfo.Color = Color.FromArgb(255, 255, 255, 255);
            _lblZoomInfo.BorderEnabled = true;
            _lblZoomInfo.BorderColor = Color.FromArgb(150, 255, 255, 255);
            _lblZoomInfo.BorderWidth = 1f;
            _lblZoomInfo.AutoSize = false;
            _lblZoomInfo.Font = new Font("Arial", 14, FontStyle.Regular);
            _lblZoomInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblZoomInfo.Size = new Size(250, 50);
            // Starts fully transparent, so the zoom label stays hidden until the first zoom
            // change.
            _lblZoomInfo.Alpha = 0;
            _lblZoomInfo.MouseEventsEnabled = false;
            _lblZoomInfo.Parent = _scrollZoomPanel;

            _progressAutoFocus = new MyProgressBar("Autofocus");
            _progressAutoFocus.Location = new Point(20, 20);
            _progressAutoFocus.Visible = false;
            _progressAutoFocus.BackColor = Color.FromArgb(120, 50, 50, 50);
            _progressAutoFocus.Color = Color.FromArgb(255, 255, 255);
            _progressAutoFocus.BorderEnabled = true;
            _progressAutoFocus.BorderColor = Color.FromArgb(180, 255, 255, 255);
            _progressAutoFocus.BorderWidth = 2;
            _progressAutoFocus.Size = new Size(150, 25);
            _progressAutoFocus.Value = 50;
            _progressAutoFocus.MouseEventsEnabled = false;
            _progressAutoFocus.Parent = _scrollZoomPanel;

            _loadingInfo = new LoadingInfo();
            _loadingInfo.Location = new Point(20, 20);
            _loadingInfo.Visible = false;
            _loadingInfo.Size = new Size(100, 100);
            _loadingInfo.MouseEventsEnabled = false;
            _loadingInfo.Parent = _scrollZoomPanel;

            _lblStateInfo = new MyLabel(string.Empty);
            _lblStateInfo.Visible = true;
            _lblStateInfo.Padding = new Padding(10);
            _lblStateInfo.BackColor = Color.FromArgb(255, 64, 64, 64);
            _lblStateInfo.Color = Color.White;
            _lblStateInfo.BorderEnabled = true;
            _lblStateInfo.BorderColor = Color.FromArgb(255, 255, 255, 255);
            _lblStateInfo.BorderWidth = 1f;
            _lblStateInfo.AutoSize = true;
            _lblStateInfo.Font = new Font("Arial", 12, FontStyle.Regular);
            _lblStateInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblStateInfo.Alpha = 1f;
            _lblStateInfo.MouseEventsEnabled = false;
            _lblStateInfo.Parent = _scrollZoomPanel;
        }

        /// <summary>
        /// Setting alpha to 1 restarts the fade that the timer drives.
        /// </summary>
        private void ShowZoomInfo()
        {
            _lblZoomInfo.Alpha = 1;
        }

        /// <summary>
        /// Copies raw pixel rows with one memcpy of stride times height bytes; a 640x480 24-bit
        /// image with stride 1920 copies 921600 bytes. Both bitmaps are locked with dst's size, so
        /// they must share size and pixel format for their strides to match.
        /// </summary>
        private unsafe void FillBuffer(Bitmap src, Bitmap dst)
        {
            int width = dst.Width;
            int height = dst.Height;
            BitmapData srcData = src.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, src.PixelFormat);
            BitmapData dstData = dst.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, dst.PixelFormat);

            byte* pSource, pDest;

            pSource = (byte*)srcData.Scan0.ToPointer();
            pDest = (byte*)dstData.Scan0.ToPointer();

            NativeMethods.MemCpy(pDest, pSource, Math.Abs(dstData.Stride) * height);
            dst.UnlockBits(dstData);
            src.UnlockBits(srcData);
        }

        /// <summary>
        /// The render thread is stopped separately through the Disposed handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // ScrollZoomWindow
            //
            this.DoubleBuffered = true;
            this.Name = "ScrollZoomWindow";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Binds the C runtime memcpy with the cdecl calling convention for the pixel copy in
        /// FillBuffer.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public unsafe static extern void* MemCpy(
                    void* dest,
                    void* src,
                    Int32 count
            );
        }
    }

}
