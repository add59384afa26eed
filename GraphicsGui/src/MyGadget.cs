using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// Base of the GUI elements. Location is relative to the parent panel; ClientRectangle is in
    /// host-window coordinates and covers Size plus Padding, the area the background fills.
    /// Colours are drawn with their own alpha times the gadget's Alpha.
    /// </summary>
    public class MyGadget : IDisposable
    {
        private Point _location;
        private Size _size;

        public event MouseEventHandler MouseDoubleClick;
        public event MouseEventHandler MouseUp;
        /// <summary>
        /// Raised while the gadget is dragged, after each change of Location.
        /// </summary>
        public event EventHandler Move;
        /// <summary>
        /// Raised when a drag that moved the gadget ends.
        /// </summary>
        public event EventHandler Moved;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;

        public string Name { get; set; }
        public string Text { get; set; } = string.Empty;
        public Padding Padding { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public Color Color { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;
        public Color BorderColor { get; set; } = Color.Black;
        public bool BorderEnabled { get; set; }
        public float BorderWidth { get; set; } = 1f;
        public Font Font { get; set; } = Control.DefaultFont;
        public bool MouseEventsEnabled { get; set; } = true;
        public bool Dragable { get; set; }

        internal MyPanel ParentPanel { get; set; }

        public Point Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    LocationChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Size Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    SizeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Rectangle ClientRectangle
        {
            get
            {
                Point p = Location;
                if (ParentPanel != null)
                {
                    p.Offset(ParentPanel.ClientRectangle.Location);
                }
                return new Rectangle(p, new Size(Size.Width + Padding.Horizontal, Size.Height + Padding.Vertical));
            }
        }

        /// <summary>
        /// Setting null detaches the gadget: it is then neither drawn nor hit.
        /// </summary>
        public MyPanel Parent
        {
            get { return ParentPanel; }
            set { MyGui.SetParent(this, value); }
        }

        public bool Focus
        {
            get { return MyGui.IsFocused(this); }
            set
            {
                if (value != Focus)
                {
                    MyGui.SetFocus(value ? this : null);
                }
            }
        }

        public void Dispose()
        {
            MyGui.Remove(this);
        }

        /// <summary>
        /// Draws with the renderer's Origin at the top-left of ClientRectangle.
        /// </summary>
        internal virtual void Draw(IRenderer renderer)
        {
            DrawBackground(renderer);
        }

        internal void DrawBackground(IRenderer renderer)
        {
            Size clientSize = ClientRectangle.Size;
            if (BackColor.A > 0)
            {
                SetColor(renderer, BackColor);
                renderer.DrawFilledRectangle(0f, 0f, clientSize.Width, clientSize.Height);
            }
            if (BorderEnabled)
            {
                SetColor(renderer, BorderColor);
                renderer.LineWidth = BorderWidth;
                renderer.DrawRectangle(new RectangleF(-BorderWidth / 2, -BorderWidth / 2, clientSize.Width + BorderWidth, clientSize.Height + BorderWidth));
                renderer.LineWidth = 1f;
            }
        }

        /// <summary>
        /// Alpha before Color: a renderer may take the colour's alpha from its Alpha.
        /// </summary>
        internal void SetColor(IRenderer renderer, Color color)
        {
            renderer.Alpha = color.A / 255f * Alpha;
            renderer.Color = color;
        }

        internal void OnMouseDoubleClick(MouseEventArgs e) => MouseDoubleClick?.Invoke(this, e);
        internal void OnMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        internal void OnMove() => Move?.Invoke(this, EventArgs.Empty);
        internal void OnMoved() => Moved?.Invoke(this, EventArgs.Empty);
        internal void OnGotFocus() => GotFocus?.Invoke(this, EventArgs.Empty);
        internal void OnLostFocus() => LostFocus?.Invoke(this, EventArgs.Empty);
    }
}
