namespace PluginMeasurement
{
    partial class ConfigurationDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmdClose = new System.Windows.Forms.Button();
            this.lblConfigName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.cboUnit = new System.Windows.Forms.ComboBox();
            this.txtPixelPerUnit = new System.Windows.Forms.MaskedTextBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.lblPixelPerUnit = new System.Windows.Forms.Label();
            this.lstConfigurations = new System.Windows.Forms.ListBox();
            this.cmdNew = new System.Windows.Forms.Button();
            this.cmdRemove = new System.Windows.Forms.Button();
            this.lblDecimal = new System.Windows.Forms.Label();
            this.spDecimal = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.spDecimal)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdClose
            // 
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Location = new System.Drawing.Point(373, 278);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(75, 23);
            this.cmdClose.TabIndex = 2;
            this.cmdClose.Text = "Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // lblConfigName
            // 
            this.lblConfigName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigName.Location = new System.Drawing.Point(2, 13);
            this.lblConfigName.Name = "lblConfigName";
            this.lblConfigName.Size = new System.Drawing.Size(132, 16);
            this.lblConfigName.TabIndex = 5;
            this.lblConfigName.Text = "Configuration Name: ";
            this.lblConfigName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(140, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(224, 20);
            this.txtName.TabIndex = 6;
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // cboUnit
            // 
            this.cboUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnit.FormattingEnabled = true;
            this.cboUnit.Location = new System.Drawing.Point(140, 176);
            this.cboUnit.Name = "cboUnit";
            this.cboUnit.Size = new System.Drawing.Size(224, 21);
            this.cboUnit.TabIndex = 11;
            // 
            // txtPixelPerUnit
            // 
            this.txtPixelPerUnit.Location = new System.Drawing.Point(140, 144);
            this.txtPixelPerUnit.Name = "txtPixelPerUnit";
            this.txtPixelPerUnit.Size = new System.Drawing.Size(224, 20);
            this.txtPixelPerUnit.TabIndex = 9;
            this.txtPixelPerUnit.TextChanged += new System.EventHandler(this.txtPixelPerUnit_TextChanged);
            // 
            // lblUnit
            // 
            this.lblUnit.Location = new System.Drawing.Point(45, 179);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(86, 13);
            this.lblUnit.TabIndex = 8;
            this.lblUnit.Text = "Unit:";
            this.lblUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblPixelPerUnit
            // 
            this.lblPixelPerUnit.Location = new System.Drawing.Point(12, 147);
            this.lblPixelPerUnit.Name = "lblPixelPerUnit";
            this.lblPixelPerUnit.Size = new System.Drawing.Size(119, 13);
            this.lblPixelPerUnit.TabIndex = 7;
            this.lblPixelPerUnit.Text = "Pixel per unit:";
            this.lblPixelPerUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lstConfigurations
            // 
            this.lstConfigurations.FormattingEnabled = true;
            this.lstConfigurations.Location = new System.Drawing.Point(140, 38);
            this.lstConfigurations.Name = "lstConfigurations";
            this.lstConfigurations.Size = new System.Drawing.Size(224, 95);
            this.lstConfigurations.TabIndex = 12;
            this.lstConfigurations.SelectedIndexChanged += new System.EventHandler(this.lstConfigurations_SelectedIndexChanged);
            // 
            // cmdNew
            // 
            this.cmdNew.Location = new System.Drawing.Point(373, 38);
            this.cmdNew.Name = "cmdNew";
            this.cmdNew.Size = new System.Drawing.Size(75, 23);
            this.cmdNew.TabIndex = 13;
            this.cmdNew.Text = "New";
            this.cmdNew.UseVisualStyleBackColor = true;
            this.cmdNew.Click += new System.EventHandler(this.cmdNew_Click);
            // 
            // cmdRemove
            // 
            this.cmdRemove.Location = new System.Drawing.Point(373, 67);
            this.cmdRemove.Name = "cmdRemove";
            this.cmdRemove.Size = new System.Drawing.Size(75, 23);
            this.cmdRemove.TabIndex = 14;
            this.cmdRemove.Text = "Remove";
            this.cmdRemove.UseVisualStyleBackColor = true;
            this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
            // 
            // lblDecimal
            // 
            this.lblDecimal.Location = new System.Drawing.Point(12, 223);
            this.lblDecimal.Name = "lblDecimal";
            this.lblDecimal.Size = new System.Drawing.Size(122, 13);
            this.lblDecimal.TabIndex = 15;
            this.lblDecimal.Text = "Decimal places";
            this.lblDecimal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // spDecimal
            // 
            this.spDecimal.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.spDecimal.Location = new System.Drawing.Point(140, 218);
            this.spDecimal.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.spDecimal.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spDecimal.Name = "spDecimal";
            this.spDecimal.Size = new System.Drawing.Size(71, 22);
            this.spDecimal.TabIndex = 16;
            this.spDecimal.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spDecimal.ValueChanged += new System.EventHandler(this.spDecimal_ValueChanged);
            // 
            // ConfigurationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(454, 313);
            this.Controls.Add(this.spDecimal);
            this.Controls.Add(this.lblDecimal);
            this.Controls.Add(this.cmdRemove);
            this.Controls.Add(this.cmdNew);
            this.Controls.Add(this.lstConfigurations);
            this.Controls.Add(this.cboUnit);
            this.Controls.Add(this.txtPixelPerUnit);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.lblPixelPerUnit);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblConfigName);
            this.Controls.Add(this.cmdClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationDialog";
            this.Text = "Configuration";
            this.Load += new System.EventHandler(this.ConfigurationDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.spDecimal)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.Label lblConfigName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.ComboBox cboUnit;
        private System.Windows.Forms.MaskedTextBox txtPixelPerUnit;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.Label lblPixelPerUnit;
        private System.Windows.Forms.ListBox lstConfigurations;
        private System.Windows.Forms.Button cmdNew;
        private System.Windows.Forms.Button cmdRemove;
        private System.Windows.Forms.Label lblDecimal;
        private System.Windows.Forms.NumericUpDown spDecimal;
        private System.Windows.Forms.BindingSource bindingSource1 = new System.Windows.Forms.BindingSource();
    }
}
