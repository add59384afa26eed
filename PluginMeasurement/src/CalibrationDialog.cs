/*
 * Modal dialog that collects a reference length and a length unit. The constructor preloads the
 * given length and the configured unit. OK stays disabled until the text parses as a positive
 * number, and callers read DefinedLength and Unit after an OK result.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Util;
using UnitsNet.Units;

namespace PluginMeasurement
{
    public partial class CalibrationDialog : Form
    {
       
        public CalibrationDialog( float length )
        {
            InitializeComponent();
            LocalizationManager.Resource = Localization.ResourceManager;
            LocalizationManager.UpdateControl(this);

            cboUnit.DataSource = Enum.GetValues(typeof(LengthUnit));
            cboUnit.SelectedIndexChanged += (s, e) =>
            {
                lblUnit.Text = ((LengthUnit)cboUnit.SelectedItem).ToFriendlyString();
            };
            // Preselects the unit whose friendly text matches the configured unit, comparing the
            // text rather than the enum values.
            cboUnit.SelectedIndex = cboUnit.Items.OfType<LengthUnit>().ToList()
                .FindIndex(i => i.ToFriendlyString() == Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString() ) ;
            // Set directly because the handler fires only when the index actually changes, for
            // example when the match is the item the binding already selected.
            lblUnit.Text = ((LengthUnit)cboUnit.SelectedItem).ToFriendlyString();

            // Assigning Text raises TextChanged, so the initial length is validated at once.
            txtLength.Text = length.ToString();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
        public float DefinedLength
        {
            get { return Convert.ToSingle(txtLength.Text); }
        }
        public LengthUnit Unit
        {
            get { return (LengthUnit)cboUnit.SelectedItem; }
        }
        private void txtLength_TextChanged(object sender, EventArgs e)
        {
            try
            {
                float value = float.Parse(txtLength.Text);
                // Zero and negative values fall into the same catch branch as text that does not
                // parse.
                if (value <= 0) throw new Exception();
                txtLength.BackColor = System.Drawing.Color.White;
                cmdOK.Enabled = true;
            }
            catch
            {
                txtLength.BackColor = System.Drawing.Color.Red;
                cmdOK.Enabled = false;
            }
        }
    }
}
