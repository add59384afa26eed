using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginAviCapture
{
	/// <summary>
	/// Shows the recording settings it is handed in a property grid. The grid edits a copy, which
	/// is written back into the settings when OK closes the dialog.
	/// </summary>
	public class RecordingSettingsDialog : Form
	{
		private RecordingSettings _settings;
		private RecordingSettings _edited = new RecordingSettings();

		public RecordingSettingsDialog(PluginAviCapture plugin, RecordingSettings settings)
		{
			_settings = settings;
			_edited.Override(settings);

			PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = _edited };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			buttons.Controls.Add(ok);
			buttons.Controls.Add(cancel);

			this.Text = Localization.Strings_Tab;
			this.ClientSize = new Size(400, 480);
			this.Controls.Add(grid);
			this.Controls.Add(buttons);
			this.AcceptButton = ok;
			this.CancelButton = cancel;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if(this.DialogResult == DialogResult.OK)
			{
				_settings.Override(_edited);
			}
			base.OnFormClosed(e);
		}
	}
}
