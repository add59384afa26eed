// The FontDialog controls the dialogs' Designer files use (colour box, line width box, font list):
// written here, only the members the dialogs call.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FontDialog
{
    /// <summary>A drop-down of colour swatches; a colour not in the list is added when set.</summary>
    public class ColorComboBox : ComboBox
    {
        /// <summary>
        /// Raised on every selected index change, whether the user picks an entry or the
        /// SelectedColor setter selects one.
        /// </summary>
        public event EventHandler SelectedColorChanged;

        public ColorComboBox()
        {
            // Typed text is not allowed, so a selection is always one of the added Color items.
            DropDownStyle = ComboBoxStyle.DropDownList;
            // Owner drawing makes OnDrawItem paint every entry as a swatch plus its name.
            DrawMode = DrawMode.OwnerDrawFixed;
            foreach (var c in new[] { Color.Black, Color.White, Color.Red, Color.Lime, Color.Blue, Color.Yellow,
                Color.Cyan, Color.Magenta, Color.Orange, Color.Gray, Color.Transparent })
                Items.Add(c);
        }

        public Color SelectedColor
        {
            // Gives Color.Empty while nothing is selected.
            get { return SelectedItem is Color c ? c : Color.Empty; }
            set
            {
                // Matches by ARGB value, so Color.FromArgb(255, 0, 0) finds the named Red entry
                // rather than adding a duplicate.
                int i = Items.Cast<Color>().ToList().FindIndex(c => c.ToArgb() == value.ToArgb());
                // Items.Add returns the new item's index, so an unseen colour is appended and
                // selected in one step.
                SelectedIndex = i >= 0 ? i : Items.Add(value);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedColorChanged?.Invoke(this, e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // An index of -1 means there is no item to paint, so only the background is drawn.
            if (e.Index >= 0)
            {
                Color c = (Color)Items[e.Index];
                Rectangle r = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, 20, e.Bounds.Height - 5);
                using (var b = new SolidBrush(c)) e.Graphics.FillRectangle(b, r);
                e.Graphics.DrawRectangle(Pens.Black, r);
                // Unnamed colours show as eight hex digits of ARGB, so Color.FromArgb(255, 16, 32,
                // 48) reads "#FF102030".
                TextRenderer.DrawText(e.Graphics, c.IsNamedColor ? c.Name : "#" + c.ToArgb().ToString("X8"), Font,
                    new Point(r.Right + 4, e.Bounds.Y + 1), e.ForeColor);
            }
        }
    }

    /// <summary>A drop-down of line widths from MinimumLineWidth to MaximumLineWidth.</summary>
    public class LineWidthComboBox : UserControl
    {
        public event EventHandler LineWidthChanged;
        private readonly ComboBox _box = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private int _min = 1, _max = 5, _width = 1;

        public LineWidthComboBox()
        {
            Controls.Add(_box);
            Fill();
            _box.SelectedIndexChanged += (s, e) =>
            {
                // An index of -1 carries no width, so it leaves _width unchanged and raises no
                // event.
                if (_box.SelectedIndex < 0) return;
                // Entries start at the minimum, so index 2 with a minimum of 1 means 3 px.
                _width = _min + _box.SelectedIndex;
                LineWidthChanged?.Invoke(this, e);
            };
        }

        private void Fill()
        {
            _box.Items.Clear();
            for (int i = _min; i <= _max; i++) _box.Items.Add(i + " px");
            // Reapplying the stored width clamps it into the new range and reselects it. A width
            // of 5 with the maximum lowered to 3 becomes 3 at index 2.
            LineWidth = _width;
        }

        /// <summary>
        /// Either bound rebuilds the list. A minimum above the maximum leaves it empty.
        /// </summary>
        public int MinimumLineWidth { get { return _min; } set { _min = value; Fill(); } }
        public int MaximumLineWidth { get { return _max; } set { _max = value; Fill(); } }

        public int LineWidth
        {
            get { return _width; }
            set
            {
                _width = Math.Max(_min, Math.Min(_max, value));
                // With an empty list there is nothing to select, and the width falls back to the
                // minimum.
                if (_box.Items.Count > 0) _box.SelectedIndex = _width - _min;
            }
        }
    }

    /// <summary>A list of the installed font families.</summary>
    public class FontList : ListBox
    {
        public event EventHandler SelectedFontFamilyChanged;

        public FontList()
        {
            foreach (var f in FontFamily.Families) Items.Add(f.Name);
        }

        public FontFamily SelectedFontFamily
        {
            // A new FontFamily is built from the stored name on each read.
            get { return SelectedItem == null ? null : new FontFamily((string)SelectedItem); }
            // A family whose name is not listed gives index -1, which clears the selection.
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value.Name); }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedFontFamilyChanged?.Invoke(this, e);
        }
    }
}
