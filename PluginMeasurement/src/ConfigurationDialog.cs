using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PluginMeasurement.Configuration;
using UnitsNet.Units;
using Util;

namespace PluginMeasurement
{
    /// <summary>
    /// Dialog for configuring the measurement tool
    /// </summary>
    public partial class ConfigurationDialog : Form
    {
        /// <summary>
        /// Constructor taking the edit mode of the configuration and optinally a configuration object
        /// </summary>
        /// <param name="edit">If true, configuration editing is possible, else it is only for viewing</param>
        /// <param name="c">Configuration that is shown by default</param>
        public ConfigurationDialog(bool edit, Config c = null)
        {
            InitializeComponent();
            LocalizationManager.Resource = Localization.ResourceManager;
            LocalizationManager.UpdateControl(this);
            // The handler is attached after DataSource is set, so filling the combo box does not
            // run the unit conversion before a configuration is selected.
            cboUnit.DataSource = Enum.GetValues(typeof(UnitsNet.Units.LengthUnit));
            cboUnit.SelectedIndexChanged += cboUnit_SelectedIndexChanged;

            // The stored value is clamped to the spinner range of 1 to 6, because setting Value
            // outside Minimum and Maximum throws.
            spDecimal.Value = Math.Min(spDecimal.Maximum, Math.Max(spDecimal.Minimum, Measurement.Config.DecimalPlaces));

            UpdateConfigList();
        }

        private void UpdateConfigList()
        {
            // Read first: refilling the list selects its first entry on the way, which SetConfig
            // would make active.
            int active = Measurement.Config.Configurations.IndexOf(Measurement.Config.SelectedConfiguration);
            bindingSource1.Clear();
            foreach (var config in Measurement.Config.Configurations)
            {
                bindingSource1.Add(config);
            }
            lstConfigurations.DataSource = bindingSource1;

            bool hasConfigs = Measurement.Config.Configurations.Count > 0;
            cmdRemove.Enabled = hasConfigs;
            txtName.Enabled = hasConfigs;
            cboUnit.Enabled = hasConfigs;
            txtPixelPerUnit.Enabled = hasConfigs;
            lstConfigurations.SelectedIndex = -1;
            // Resetting to -1 first makes sure SelectedIndexChanged fires even when the entry is
            // already selected, so SetConfig reloads the fields. The active configuration's entry
            // is selected, or the last one when none is active. With an empty list both
            // assignments leave nothing selected.
            lstConfigurations.SelectedIndex = active >= 0 ? active : lstConfigurations.Items.Count - 1;
        }

        private void SetConfig(Config c)
        {
            if (c != null)
            {
                Measurement.Config.SelectedConfiguration = c;
                txtName.Text = c.Name;
                txtPixelPerUnit.Text = c.DotsPerUnit.ToString();
                cboUnit.SelectedItem = c.Unit;
            }
        }

        private string MeasurementUnitToString(UnitsNet.Units.LengthUnit unit)
        {
            return unit.ToFriendlyString();
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void txtPixelPerUnit_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The parse follows the current culture. Any text that fails to parse marks the
                // box red and disables closing until it is corrected.
                float val = float.Parse(txtPixelPerUnit.Text);
                Measurement.Config.SelectedConfiguration.DotsPerUnit = val;
                txtPixelPerUnit.BackColor = System.Drawing.Color.White;
                cmdClose.Enabled = true;
            }
            catch
            {
                txtPixelPerUnit.BackColor = System.Drawing.Color.Red;
                cmdClose.Enabled = false;
            }
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // A name that matches another configuration is rejected and is not written back, so
            // names stay unique within Configurations.
            if (Measurement.Config.Configurations.Any(config => config != Measurement.Config.SelectedConfiguration && config.Name == txtName.Text))
            {
                txtName.BackColor = Color.Red;
                cmdClose.Enabled = false;
            }
            else
            {
                txtName.BackColor = Color.White;
                cmdClose.Enabled = true;
                Measurement.Config.SelectedConfiguration.Name = txtName.Text;
            }
        }

        private void cboUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            UnitsNet.Units.LengthUnit sel_unit = (UnitsNet.Units.LengthUnit)cboUnit.SelectedItem;
            if (sel_unit != Measurement.Config.SelectedConfiguration.Unit)
            {
                float old = 0;
                // The typed text takes precedence over the stored factor, so an edit that has not
                // yet parsed falls back to the value already stored.
                try { old = float.Parse(txtPixelPerUnit.Text); }
                catch { old = Measurement.Config.SelectedConfiguration.DotsPerUnit; }
                // OldDPI = newDPI * OldUnit / NewUnit
                // newDPI = OldDPI * NewUnit / OldUnit
                float val = old / (float)UnitsNet.Length.From(1, Measurement.Config.SelectedConfiguration.Unit).As(sel_unit);
                txtPixelPerUnit.Text = val.ToString();
                // The unit is assigned only after the text is set. The TextChanged handler writes
                // the factor back in the old unit, and the DotsPerUnit line below then overwrites it with the
                // converted value.
                Measurement.Config.SelectedConfiguration.Unit = sel_unit;
                Measurement.Config.SelectedConfiguration.DotsPerUnit = val;
            }
            else
            {
                txtPixelPerUnit.Text = Measurement.Config.SelectedConfiguration.DotsPerUnit.ToString();
            }
        }

        private void ConfigurationDialog_Load(object sender, EventArgs e)
        {
        }

        private void cmdNew_Click(object sender, EventArgs e)
        {
            int n = 0;
            var prefix = "New Configuration";
            var newName = prefix + " " + n;
            // The loop increments after assigning, so the first free name is tested one pass late.
            // When "New Configuration 0" is taken, "... 0" is tested again before "... 1".
            while (Measurement.Config.Configurations.Any(c => c.Name == newName))
            {
                newName = prefix + " " + n;
                ++n;
            }
            Config newConfig = new Config();
            newConfig.Name = newName;
            newConfig.Unit = UnitsNet.Units.LengthUnit.Micrometer; // UnitsNet 5 has no unit 0 (default)
            newConfig.DotsPerUnit = 100;
            Measurement.Config.SelectedConfiguration = Measurement.Config.AddConfiguration(newConfig);
            UpdateConfigList();
        }

        private void cmdRemove_Click(object sender, EventArgs e)
        {
            // Removal is refused while only one configuration exists, so at least one always
            // remains. SelectedConfiguration is cleared before removal and reset through
            // UpdateConfigList.
            if (Measurement.Config.Configurations.Count > 1 && Measurement.Config.SelectedConfiguration != null)
            {
                Config sel = Measurement.Config.SelectedConfiguration;
                Measurement.Config.SelectedConfiguration = null;
                Measurement.Config.RemoveConfiguration(sel);
                UpdateConfigList();
            }
        }

        private void lstConfigurations_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetConfig(lstConfigurations.SelectedItem as Config);
        }

        private void spDecimal_ValueChanged(object sender, EventArgs e)
        {
            Measurement.Config.DecimalPlaces = (int)spDecimal.Value;
        }
    }
}
