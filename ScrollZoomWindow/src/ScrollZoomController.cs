using System;
using System.Drawing;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Zoom, pan and angle of the live view. Data points are pixels of the picture as shown
    /// (turned and mirrored), so only DataSize depends on the angle: the picture's centre sits at
    /// the client centre plus DrawingOrigin, and one data pixel is ZoomFactor window pixels wide.
    /// The zoom never goes below the zoom that fits the picture into the window, and the pan
    /// never moves a picture edge inside the window while the picture is larger than it.
    /// </summary>
    internal class ScrollZoomController
    {
        public const float MaxZoom = 32f;

        public event EventHandler DisplayParamsChanged;

        private Size _imageSize;
        private Size _clientSize = new Size(1, 1);
        private float _zoom = 1f;
        private PointF _origin;
        private int _angle;

        public ScrollZoomController(ScrollZoomWindow owner)
        {
        }

        public Size ImageSize
        {
            get { return _imageSize; }
            set { _imageSize = value; Update(); }
        }

        public Size DataSize
        {
            get { return _angle == 90 || _angle == 270 ? new Size(_imageSize.Height, _imageSize.Width) : _imageSize; }
        }

        /// <summary>
        /// A view at the fitting zoom stays fitted to the new size.
        /// </summary>
        public void NotifyResize(Size size)
        {
            bool fitted = _zoom <= FitZoom;
            _clientSize = size;
            if (fitted)
            {
                _zoom = FitZoom;
            }
            Update();
        }

        private float FitZoom
        {
            get
            {
                Size data = DataSize;
                if (data.Width <= 0 || data.Height <= 0 || _clientSize.Width <= 0 || _clientSize.Height <= 0)
                {
                    return 1f;
                }
                return Math.Min((float)_clientSize.Width / data.Width, (float)_clientSize.Height / data.Height);
            }
        }

        public float ZoomFactor
        {
            get { return _zoom; }
            set { _zoom = value; Update(); }
        }

        /// <summary>
        /// The data point under anchor stays under it, unless the pan limit moves it.
        /// </summary>
        public void Zoom(Point anchor, float factor)
        {
            PointF data = DataPointFromWindowPoint(new PointF(anchor.X, anchor.Y));
            _zoom *= factor;
            Update();
            PointF moved = WindowPointFromDataPoint(data);
            _origin = new PointF(_origin.X + anchor.X - moved.X, _origin.Y + anchor.Y - moved.Y);
            Update();
        }

        /// <summary>
        /// delta is the previous pointer position minus the current one.
        /// </summary>
        public void Move(Point delta)
        {
            _origin = new PointF(_origin.X - delta.X, _origin.Y - delta.Y);
            Update();
        }

        public PointF DrawingOrigin
        {
            get { return _origin; }
        }

        /// <summary>
        /// Degrees clockwise, kept within 0..359.
        /// </summary>
        public int Angle
        {
            get { return _angle; }
            set
            {
                bool fitted = _zoom <= FitZoom;
                _angle = (value % 360 + 360) % 360;
                if (fitted)
                {
                    _zoom = FitZoom;
                }
                Update();
            }
        }

        public PointF WindowPointFromDataPoint(PointF p)
        {
            Size data = DataSize;
            return new PointF(
                _zoom * p.X + _clientSize.Width / 2f - data.Width * _zoom / 2f + _origin.X,
                _zoom * p.Y + _clientSize.Height / 2f - data.Height * _zoom / 2f + _origin.Y);
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            Size data = DataSize;
            return new PointF(
                (p.X - _origin.X - _clientSize.Width / 2f) / _zoom + data.Width / 2f,
                (p.Y - _origin.Y - _clientSize.Height / 2f) / _zoom + data.Height / 2f);
        }

        /// <summary>
        /// Applies the zoom and pan limits and tells the owner.
        /// </summary>
        private void Update()
        {
            _zoom = Math.Max(FitZoom, Math.Min(MaxZoom, _zoom));
            Size data = DataSize;
            float maxX = Math.Max(0f, (data.Width * _zoom - _clientSize.Width) / 2f);
            float maxY = Math.Max(0f, (data.Height * _zoom - _clientSize.Height) / 2f);
            _origin = new PointF(Math.Max(-maxX, Math.Min(maxX, _origin.X)), Math.Max(-maxY, Math.Min(maxY, _origin.Y)));
            DisplayParamsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
