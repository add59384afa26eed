using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// The retained-mode GUI drawn over the live view: root panels are drawn by ascending Layer
    /// through the renderer given to Reset, and the host control's mouse events are routed to the
    /// topmost gadget under the pointer. Render runs on the render thread and the mouse events on
    /// the UI thread, so the lists are copied under a lock and no event is raised inside it.
    /// </summary>
    public static class MyGui
    {
        private static readonly object _lock = new object();
        private static readonly List<MyPanel> _panels = new List<MyPanel>();
        private static readonly Dictionary<Font, IFont> _fonts = new Dictionary<Font, IFont>();
        private static IRenderer _renderer;
        private static MyGadget _focused;
        private static MyGadget _pressed;
        private static Point _dragOffset;
        private static bool _moved;

        /// <summary>
        /// True from a left press on a Dragable gadget until the button is released.
        /// </summary>
        public static bool IsDragging { get; private set; }

        public static void Init(Control host)
        {
            host.MouseDown += Host_MouseDown;
            host.MouseMove += Host_MouseMove;
            host.MouseUp += Host_MouseUp;
            host.MouseDoubleClick += Host_MouseDoubleClick;
            // Leave, not LostFocus: focus passing to a child of the host (the annotation editor)
            // keeps the gadget focused.
            host.Leave += (s, e) => SetFocus(null);
        }

        /// <summary>
        /// Fonts belong to the renderer that loaded them, so they are dropped with the old one.
        /// </summary>
        public static void Reset(IRenderer renderer)
        {
            lock (_lock)
            {
                _renderer = renderer;
                _fonts.Clear();
            }
        }

        public static void Render()
        {
            IRenderer renderer = _renderer;
            if (renderer == null)
            {
                return;
            }

            renderer.Blending = BlendMode.Alpha;
            renderer.Alpha = 1f;
            renderer.Scaling = new SizeF(1f, 1f);
            renderer.Rotation = 0f;
            foreach (MyPanel panel in Panels())
            {
                if (panel.Visible)
                {
                    renderer.Origin = panel.ClientRectangle.Location;
                    panel.Draw(renderer);
                }
            }
        }

        internal static IFont GetFont(Font font)
        {
            lock (_lock)
            {
                IFont f;
                if (!_fonts.TryGetValue(font, out f))
                {
                    f = _renderer.LoadFont(font.FontFamily.Name, font.Size, font.Style);
                    _fonts[font] = f;
                }
                return f;
            }
        }

        internal static MyGadget[] Snapshot(List<MyGadget> list)
        {
            lock (_lock)
            {
                return list.ToArray();
            }
        }

        /// <summary>
        /// A panel without a parent is a root panel; any other gadget without one is drawn nowhere.
        /// </summary>
        internal static void SetParent(MyGadget g, MyPanel parent)
        {
            lock (_lock)
            {
                Detach(g);
                g.ParentPanel = parent;
                if (parent != null)
                {
                    parent.Children.Add(g);
                }
                else if (g is MyPanel)
                {
                    _panels.Add((MyPanel)g);
                }
            }
        }

        /// <summary>
        /// Takes a disposed gadget out of the tree and out of focus and drag, raising no event.
        /// </summary>
        internal static void Remove(MyGadget g)
        {
            lock (_lock)
            {
                Detach(g);
                g.ParentPanel = null;
                if (_focused == g)
                {
                    _focused = null;
                }
                if (_pressed == g)
                {
                    _pressed = null;
                    IsDragging = false;
                }
            }
        }

        private static void Detach(MyGadget g)
        {
            if (g.ParentPanel != null)
            {
                g.ParentPanel.Children.Remove(g);
            }
            else if (g is MyPanel)
            {
                _panels.Remove((MyPanel)g);
            }
        }

        internal static bool IsFocused(MyGadget g)
        {
            return _focused == g;
        }

        internal static void SetFocus(MyGadget g)
        {
            MyGadget old = _focused;
            if (old == g)
            {
                return;
            }
            _focused = g;
            old?.OnLostFocus();
            g?.OnGotFocus();
        }

        private static List<MyPanel> Panels()
        {
            lock (_lock)
            {
                return _panels.OrderBy(p => p.Layer).ToList();
            }
        }

        /// <summary>
        /// The last hit in drawing order wins, so the gadget drawn on top gets the event.
        /// </summary>
        private static MyGadget HitTest(Point p)
        {
            MyGadget hit = null;
            foreach (MyPanel panel in Panels())
            {
                if (!panel.Visible)
                {
                    continue;
                }
                foreach (MyGadget g in Snapshot(panel.Children))
                {
                    if (g.Visible && g.Enabled && g.MouseEventsEnabled && g.ClientRectangle.Contains(p))
                    {
                        hit = g;
                    }
                }
            }
            return hit;
        }

        private static void Host_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            MyGadget g = HitTest(e.Location);
            SetFocus(g);
            _pressed = g;
            _moved = false;
            if (g != null && g.Dragable)
            {
                _dragOffset = new Point(e.X - g.Location.X, e.Y - g.Location.Y);
                IsDragging = true;
            }
        }

        /// <summary>
        /// Move is raised only when the location really changes; its handlers may set Location
        /// again (to keep the gadget in view).
        /// </summary>
        private static void Host_MouseMove(object sender, MouseEventArgs e)
        {
            MyGadget g = _pressed;
            if (!IsDragging || g == null)
            {
                return;
            }

            Point location = new Point(e.X - _dragOffset.X, e.Y - _dragOffset.Y);
            if (location != g.Location)
            {
                g.Location = location;
                _moved = true;
                g.OnMove();
            }
        }

        /// <summary>
        /// The pressed gadget gets the release; Moved comes first, and only after a real move.
        /// </summary>
        private static void Host_MouseUp(object sender, MouseEventArgs e)
        {
            MyGadget g = _pressed;
            if (g == null)
            {
                return;
            }

            bool moved = IsDragging && _moved;
            _pressed = null;
            IsDragging = false;
            if (moved)
            {
                g.OnMoved();
            }
            g.OnMouseUp(e);
        }

        private static void Host_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            HitTest(e.Location)?.OnMouseDoubleClick(e);
        }
    }
}
