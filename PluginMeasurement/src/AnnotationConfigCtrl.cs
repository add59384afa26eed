/*
 * Keeps the label style in private fields and keeps a live preview in step with the pickers. Each
 * picker's change handler copies its value into a field. Style changes also rebuild the cached
 * Font through UpdateFont. Every handler then invalidates the sample label, so its Paint handler
 * redraws with the current values. The public properties work the other way: their setters move
 * the matching pickers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Util;

namespace PluginMeasurement
{
    public partial class AnnotationConfigCtrl : UserControl
    {
        /// <summary>
        /// Defaults are Arial 12 regular with black text and border on white; they stay in force
        /// until a picker or setter changes them.
        /// </summary>
        private FontFamily _fontFamily = new FontFamily("Arial");
        private int _fontSize = 12;
        private bool _bold = false;
        private bool _italic = false;
        private Color _borderColor = Color.Black;
        private Color _backColor = Color.White;
        private Color _textColor = Color.Black;
        /// <summary>
        /// Built by UpdateFont and null until the first rebuild or the first read of SelectedFont.
        /// </summary>
        private Font _font;

        public AnnotationConfigCtrl()
        {
            InitializeComponent();
            LocalizationManager.Resource = Localization.ResourceManager;
            LocalizationManager.UpdateControl(this);
        }

        /// <summary>
        /// The designer starts every colour picker at red, so this pushes the field defaults into
        /// the pickers to make them match the colours the preview paints.
        /// </summary>
        private void AnnotationConfigCtrl_Load(object sender, EventArgs e)
        {
            BorderColor = _borderColor;
            BackgroundColor = _backColor;
            TextColor = _textColor;
        }

        /// <summary>
        /// Turns the two flags into one style: both set gives Bold | Italic and neither gives
        /// Regular. It then builds a new Font from the current family and size.
        /// </summary>
        private void UpdateFont()
        {
            var st = FontStyle.Regular;
            if (_bold && _italic)
            {
                st = FontStyle.Bold | FontStyle.Italic;
            }
            else if (_bold)
            {
                st = FontStyle.Bold;
            }
            else if (_italic)
            {
                st = FontStyle.Italic;
            }
            _font = new Font(_fontFamily , _fontSize, st);
        }

        private void fontList1_SelectedFontFamilyChanged(object sender, EventArgs e)
        {
            _fontFamily = fontList1.SelectedFontFamily;
            UpdateFont();
            lblSampleText.Invalidate();
        }

        private void lstSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is cleared when the SelectedFont setter assigns -1. In that case
            // _fontSize keeps its last value.
            if (lstSize.SelectedItem == null)
            {
                return;
            }
            // Items are numeric strings, so "14" gives 14. txtSize only displays the result;
            // nothing reads it back.
            _fontSize =Convert.ToInt32( lstSize.SelectedItem.ToString());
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
                // On a first read before any change, such as the first preview paint, this yields
                // Arial 12 regular.
                if (_font == null)
                {
                    UpdateFont();
                }
                return _font;
            }
            set
            {
                fontList1.SelectedFontFamily = value.FontFamily;
                // Matches the size truncated to an int, so 10.5 selects "10". A size not in the
                // list gives -1, which clears the selection.
                lstSize.SelectedIndex =
                    lstSize.Items.OfType<string>().ToList().FindIndex(item => Convert.ToInt32(item) == (int)value.Size);
                chbItalic.Checked = value.Italic;
                chbBold.Checked = value.Bold;
                // Rebuilt here because the checkbox handlers run only when a checked state
                // actually changes.
                UpdateFont();
            }
        }


        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                // Keeps the picker showing the same colour as the field.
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

        private void lblSampleText_Paint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            String text = "AaBbCcXxYyZz";
            Font font = SelectedFont;
            SizeF textSize = graphics.MeasureString(text, font);
            Point textLocation;
            Rectangle textFrame;
            

            // Centres the text. For a 262×136 label and 100×20 text, the origin is (131-50, 68-10)
            // = (81, 58), and the box becomes 104×24 at (79, 56).
            textLocation = new Point(lblSampleText.Size.Width / 2 - (int)(textSize.Width / 2), lblSampleText.Size.Height / 2 - (int)(textSize.Height / 2));
            textFrame = new Rectangle(textLocation.X - 2, textLocation.Y - 2, (int)textSize.Width + 4, (int)textSize.Height + 4);
            // Clears to the control's BackColor, so only the padded box shows the chosen
            // background.
            graphics.Clear(BackColor);
            using (Brush back = new SolidBrush(_backColor), fore = new SolidBrush(_textColor))
            using (Pen border = new Pen(_borderColor))
            {
                graphics.FillRectangle(back, textFrame);
                graphics.DrawRectangle(border, textFrame);
                graphics.DrawString("AaBbCcXxYyZz", SelectedFont, fore, textLocation);
            }
        }

        
    }
}
