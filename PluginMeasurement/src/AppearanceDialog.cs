/*
 * A form that edits annotation and measurement-line appearance, starting from the current values
 * in Measurement.Appearance, which are copied into private fields when the dialog is constructed.
 * On load the property setters push those fields into the controls. From then on each control's
 * change handler writes its value back into the matching field, and the font handlers also rebuild
 * the cached font. Text-related changes invalidate lblSampleText, whose Paint handler redraws the
 * preview from the fields. After OK, the caller reads the public properties.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PluginMeasurement
{
    public partial class AppearanceDialog : Form
    {
        /// <summary>
        /// Cached font built by UpdateFont from the family, size and style fields; it stays null
        /// until first built, so SelectedFont builds it lazily.
        /// </summary>
        private Font _font;
        /// <summary>
        /// These initial values are only the starting point; Load copies them into the controls,
        /// and the change handlers then overwrite them.
        /// </summary>
        private FontFamily _fontFamily = Measurement.Appearance.AnnotationFont.FontFamily;
        private float _fontSize = Measurement.Appearance.AnnotationFont.Size;
        private bool _bold = Measurement.Appearance.AnnotationFont.Bold;
        private bool _italic = Measurement.Appearance.AnnotationFont.Italic;
        private Color _borderColor = Measurement.Appearance.AnnotationBorderColor;
        private Color _backColor = Measurement.Appearance.AnnotationBackColor;
        private Color _textColor = Measurement.Appearance.AnnotationTextColor;
        private Color _lineColor = Measurement.Appearance.LineColor;
        private Color _edgeColor = Measurement.Appearance.EdgeColor;
        private int _lineWidth = Measurement.Appearance.LineWidth;

        public AppearanceDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that the controls UpdateControl receives already
            // exist.
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            Util.LocalizationManager.UpdateControl(this);
        }

        /// <summary>
        /// Line width is not pushed here; cboLineWidth_Load does that when the combo box loads.
        /// </summary>
        private void AppearanceDialog_Load(object sender, EventArgs e)
        {
            BorderColor = _borderColor;
            BackgroundColor = _backColor;
            TextColor = _textColor;
            LineColor = _lineColor;
            EdgeColor = _edgeColor;
            SelectedFont = new Font(_fontFamily, _fontSize, GetFontStyle());
        }

        /// <summary>
        /// Folds the two flags into one style, e.g. bold true and italic false gives Bold, and both
        /// true gives Bold | Italic.
        /// </summary>
        FontStyle GetFontStyle()
        {
            FontStyle style = FontStyle.Regular;
            if (_bold && _italic)
            {
                style = FontStyle.Bold | FontStyle.Italic;
            }
            else if (_bold)
            {
                style = FontStyle.Bold;
            }
            else if (_italic)
            {
                style = FontStyle.Italic;
            }
            return style;
        }

        /// <summary>
        /// Uses the same flag mapping as GetFontStyle, but stores a new Font, so SelectedFont and
        /// the next paint see the latest choice.
        /// </summary>
        void UpdateFont()
        {
            FontStyle style = FontStyle.Regular;
            if (_bold && _italic)
            {
                style = FontStyle.Bold | FontStyle.Italic;
            }
            else if (_bold)
            {
                style = FontStyle.Bold;
            }
            else if (_italic)
            {
                style = FontStyle.Italic;
            }
            _font?.Dispose();
            _font = new Font(_fontFamily, _fontSize, style);
        }

        private void fontList1_SelectedFontFamilyChanged(object sender, EventArgs e)
        {
            _fontFamily = fontList1.SelectedFontFamily;
            UpdateFont();
            lblSampleText.Invalidate();
        }

        private void lstSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list items are strings such as "14", which become a _fontSize of 14; txtSize
            // only mirrors the value.
            _fontSize = Convert.ToInt32(lstSize.SelectedItem.ToString());
            txtSize.Text = _fontSize.ToString();
            UpdateFont();
            lblSampleText.Invalidate();
        }

        private void chbBold_CheckedChanged(object sender, EventArgs e)
        {
            _bold = chbBold.Checked;
            UpdateFont();
            lblSampleText.Invalidate();
        }

        private void chbItalic_CheckedChanged(object sender, EventArgs e)
        {
            _italic = chbItalic.Checked;
            UpdateFont();
            lblSampleText.Invalidate();
        }

        public Font SelectedFont
        {
            get
            {
                if (_font == null)
                    UpdateFont();
                return _font;
            }
            // The setter drives the controls, and their change handlers copy the values back into
            // the fields.
            set
            {
                fontList1.SelectedFontFamily = value.FontFamily;
                // Matches on whole numbers, so a 10.5-point font truncates to 10 and selects "10"
                // at index 2.
                lstSize.SelectedIndex = lstSize.Items.OfType<string>().ToList().FindIndex(item => Convert.ToInt32(item) == (int)value.Size);
                // CheckedChanged fires only when the value actually changes, so these lines alone
                // may leave the fields untouched.
                chbItalic.Checked = value.Italic;
                chbBold.Checked = value.Bold;
                // Rebuilds from the fields, covering the case where no handler fired.
                UpdateFont();
            }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                cboLineColor.SelectedColor = _lineColor;
            }
        }
        public Color EdgeColor
        {
            get { return _edgeColor; }
            set
            {
                _edgeColor = value;
                cboEdgeColor.SelectedColor = _edgeColor;
            }
        }

        public int LineWidth
        {
            get { return _lineWidth; }
            set
            {
                _lineWidth = value;
                cboLineWidth.LineWidth = _lineWidth;
            }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                cboBorderColor.SelectedColor = _borderColor;
            }
        }

        public Color BackgroundColor
        {
            get { return _backColor; }
            set
            {
                _backColor = value;
                cboBackColor.SelectedColor = _backColor;
            }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                cboTextColor.SelectedColor = _textColor;
            }
        }

        private void cboBorderColor_SelectedColorChanged(object sender, EventArgs e)
        {
            _borderColor = cboBorderColor.SelectedColor;
            lblSampleText.Invalidate();
        }

        private void cboBackColor_SelectedColorChanged(object sender, EventArgs e)
        {
            _backColor = cboBackColor.SelectedColor;
            lblSampleText.Invalidate();
        }

        private void cboTextColor_SelectedColorChanged(object sender, EventArgs e)
        {
            _textColor = cboTextColor.SelectedColor;
            lblSampleText.Invalidate();
        }

        /// <summary>
        /// Text, background and border colours plus the font are previewed here; line colour, edge
        /// colour and width are not drawn.
        /// </summary>
        private void lblSampleText_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            string sampleText = "AaBbCcXxYyZz";
            Font font = SelectedFont;
            SizeF sampleTextSize = g.MeasureString(sampleText, font);

            // draw object
            Point point = new Point(lblSampleText.Size.Width / 2 - (int)(sampleTextSize.Width / 2), lblSampleText.Size.Height / 2 - (int)(sampleTextSize.Height / 2));
            // Adds 2 pixels of padding on each side, so that example gives a rectangle of (163,
            // 27, 124, 20).
            Rectangle rectangle = new Rectangle(point.X - 2, point.Y - 2, (int)sampleTextSize.Width + 4, (int)sampleTextSize.Height + 4);
            using (Brush back = new SolidBrush(_backColor), fore = new SolidBrush(_textColor))
            using (Pen border = new Pen(_borderColor))
            {
                g.FillRectangle(back, rectangle);
                g.DrawRectangle(border, rectangle);
                g.DrawString(sampleText, SelectedFont, fore, point);
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            // The caller sees OK and then reads the properties, which already hold the edited
            // values.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Edge colour and line colour are only stored, with no repaint, because the preview does
        /// not show them.
        /// </summary>
        private void cboEdgeColor_SelectedColorChanged(object sender, EventArgs e)
        {
            _edgeColor = cboEdgeColor.SelectedColor;
        }

        private void cboLineColor_SelectedColorChanged(object sender, EventArgs e)
        {
            _lineColor = cboLineColor.SelectedColor;
        }

        /// <summary>
        /// Pushes the field into the combo box once it has loaded, so it shows the starting width.
        /// </summary>
        private void cboLineWidth_Load(object sender, EventArgs e)
        {
            cboLineWidth.LineWidth = _lineWidth;
        }

        /// <summary>
        /// Copies the chosen width back, and the LineWidth property then returns it.
        /// </summary>
        private void cboLineWidth_LineWidthChanged(object sender, EventArgs e)
        {
            _lineWidth = cboLineWidth.LineWidth;
        }
    }
}
