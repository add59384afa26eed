/*
 * Edits one drawing object's position, size, colour, alpha, filter and two flags through a fixed
 * grid of controls. Assigning SelectedObject copies the object's values into the controls with
 * _updating set, so the change handlers those writes trigger are dropped by Raise. Listeners then
 * read the new values back through the Image* and flag properties, because the dialog never writes
 * to the object itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace PluginDrawing {
    /// <summary>
    /// Shows and changes the selected drawing object. Each field raises its own change event,
    /// and none is raised while nothing is selected or while the fields are being filled.
    /// </summary>
    class PropertiesDialog : Form {
        public event EventHandler PositionChanged;
        public event EventHandler ScalingChanged;
        public event EventHandler ColorChanged;
        public event EventHandler AlphaChanged;
        public event EventHandler FilterChanged;
        public event EventHandler LockPositionChanged;
        public event EventHandler AutoReloadChanged;

        DrawingObject _selectedObject;
        bool _updating;

        NumericUpDown _numX = NewNumber(0, 100000, 0);
        NumericUpDown _numY = NewNumber(0, 100000, 0);
        NumericUpDown _numWidth = NewNumber(2, 4096, 0);
        NumericUpDown _numHeight = NewNumber(2, 4096, 0);
        /// <summary>
        /// Alpha runs from 0 to 1 with two decimals, so NewNumber gives it a step of 0.05 instead
        /// of 1.
        /// </summary>
        NumericUpDown _numAlpha = NewNumber(0, 1, 2);
        Button _cmdColor = new Button { Width = 80 };
        ComboBox _cboFilter = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        CheckBox _chkLockPosition = new CheckBox { Text = "Lock position", AutoSize = true };
        CheckBox _chkAutoReload = new CheckBox { Text = "Auto reload", AutoSize = true };

        public PropertiesDialog() {
            InitializeComponent();
            // A null selection disables every control and leaves the fields at their defaults
            // until an object is assigned.
            SelectedObject = null;
        }

        public DrawingObject SelectedObject {
            get { return _selectedObject; }
            set {
                _selectedObject = value;
                // The flag stays set across all the writes below, since each one can raise
                // ValueChanged or CheckedChanged.
                _updating = true;
                if (value != null) {
                    // Clamping keeps NumericUpDown.Value from throwing on out-of-range input: a
                    // width of 5000 shows as 4096, and an X of -3 shows as 0.
                    _numX.Value = Clamp(_numX, value.Location.X);
                    _numY.Value = Clamp(_numY, value.Location.Y);
                    _numWidth.Value = Clamp(_numWidth, value.Size.Width);
                    _numHeight.Value = Clamp(_numHeight, value.Size.Height);
                    _numAlpha.Value = Clamp(_numAlpha, value.Alpha);
                    _cmdColor.BackColor = value.Color;
                    _cboFilter.SelectedItem = value.Filter;
                    _chkLockPosition.Checked = value.LockLocation;
                    _chkAutoReload.Checked = value.AutoReload;
                }
                // Labels live in Controls too, so they grey out with the inputs.
                foreach (Control c in Controls) {
                    c.Enabled = value != null;
                }
                _updating = false;
            }
        }

        public PointF ImageLocation { get { return new PointF((float)_numX.Value, (float)_numY.Value); } }
        public SizeF ImageScaling { get { return new SizeF((float)_numWidth.Value, (float)_numHeight.Value); } }
        public Color ImageColor { get { return _cmdColor.BackColor; } }
        public float ImageAlpha { get { return (float)_numAlpha.Value; } }
        public FilterMode ImageFilter { get { return (FilterMode)_cboFilter.SelectedItem; } }
        public bool LockPosition { get { return _chkLockPosition.Checked; } }
        public bool AutoReload { get { return _chkAutoReload.Checked; } }

        static NumericUpDown NewNumber(int min, int max, int decimals) {
            // Whole-number fields step by 1 and decimal fields step by 0.05.
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals > 0 ? 0.05m : 1m, Width = 80 };
        }

        static decimal Clamp(NumericUpDown n, float value) {
            return Math.Max(n.Minimum, Math.Min(n.Maximum, (decimal)value));
        }

        void Raise(EventHandler handler) {
            // Drops events raised while fields are being filled, while nothing is selected, and
            // when no one listens.
            if (!_updating && _selectedObject != null && handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        void _cmdColor_Click(object sender, EventArgs e) {
            using (var dlg = new ColorDialog { Color = _cmdColor.BackColor }) {
                // Cancel leaves the button colour unchanged and raises nothing.
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    _cmdColor.BackColor = dlg.Color;
                    Raise(ColorChanged);
                }
            }
        }

        /// <summary>
        /// Each row sits 32 pixels below the one before it, starting at y = 10. The label goes at x
        /// = 10 and the two controls at x = 80 and x = 168, so the Alpha row (row 3) lands at y =
        /// 106. Null cells get no control or label.
        /// </summary>
        void InitializeComponent() {
            Text = "Properties";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(260, 250);

            _cboFilter.Items.AddRange(new object[] { FilterMode.None, FilterMode.Point, FilterMode.Linear });
            _numX.ValueChanged += (s, e) => Raise(PositionChanged);
            _numY.ValueChanged += (s, e) => Raise(PositionChanged);
            _numWidth.ValueChanged += (s, e) => Raise(ScalingChanged);
            _numHeight.ValueChanged += (s, e) => Raise(ScalingChanged);
            _numAlpha.ValueChanged += (s, e) => Raise(AlphaChanged);
            _cmdColor.Click += new EventHandler(_cmdColor_Click);
            _cboFilter.SelectedIndexChanged += (s, e) => Raise(FilterChanged);
            _chkLockPosition.CheckedChanged += (s, e) => Raise(LockPositionChanged);
            _chkAutoReload.CheckedChanged += (s, e) => Raise(AutoReloadChanged);

            var rows = new object[,] {
                { "Position", _numX, _numY }, { "Size", _numWidth, _numHeight }, { "Colour", _cmdColor, null },
                { "Alpha", _numAlpha, null }, { "Filter", _cboFilter, null }, { null, _chkLockPosition, null }, { null, _chkAutoReload, null } };
            for (int i = 0; i < rows.GetLength(0); i++) {
                int y = 10 + i * 32;
                if (rows[i, 0] != null) {
                    Controls.Add(new Label { Text = (string)rows[i, 0], Location = new Point(10, y + 3), AutoSize = true });
                }
                for (int j = 1; j < 3; j++) {
                    var c = rows[i, j] as Control;
                    if (c != null) {
                        c.Location = new Point(80 + (j - 1) * 88, y);
                        Controls.Add(c);
                    }
                }
            }
        }
    }
}
