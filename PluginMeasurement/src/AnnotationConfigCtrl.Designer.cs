namespace PluginMeasurement
{
    partial class AnnotationConfigCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.fontList1 = new FontDialog.FontList();
            this.grpEffects = new System.Windows.Forms.GroupBox();
            this.cboTextColor = new FontDialog.ColorComboBox();
            this.cboBackColor = new FontDialog.ColorComboBox();
            this.cboBorderColor = new FontDialog.ColorComboBox();
            this.lblTextColor = new System.Windows.Forms.Label();
            this.lblBackColor = new System.Windows.Forms.Label();
            this.lblBorderColor = new System.Windows.Forms.Label();
            this.grpFontStyle = new System.Windows.Forms.GroupBox();
            this.chbBold = new System.Windows.Forms.CheckBox();
            this.chbItalic = new System.Windows.Forms.CheckBox();
            this.txtSize = new System.Windows.Forms.TextBox();
            this.lstSize = new System.Windows.Forms.ListBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblFont = new System.Windows.Forms.Label();
            this.grpPreview = new System.Windows.Forms.GroupBox();
            this.lblSampleText = new System.Windows.Forms.Label();
            this.grpEffects.SuspendLayout();
            this.grpFontStyle.SuspendLayout();
            this.grpPreview.SuspendLayout();
            this.SuspendLayout();
            // 
            // fontList1
            // 
            this.fontList1.Location = new System.Drawing.Point(3, 21);
            this.fontList1.Name = "fontList1";
            this.fontList1.SelectedFontFamily = null;
            this.fontList1.Size = new System.Drawing.Size(168, 156);
            this.fontList1.TabIndex = 26;
            this.fontList1.SelectedFontFamilyChanged += new System.EventHandler(this.fontList1_SelectedFontFamilyChanged);
            // 
            // grpEffects
            // 
            this.grpEffects.Controls.Add(this.cboTextColor);
            this.grpEffects.Controls.Add(this.cboBackColor);
            this.grpEffects.Controls.Add(this.cboBorderColor);
            this.grpEffects.Controls.Add(this.lblTextColor);
            this.grpEffects.Controls.Add(this.lblBackColor);
            this.grpEffects.Controls.Add(this.lblBorderColor);
            this.grpEffects.Location = new System.Drawing.Point(3, 180);
            this.grpEffects.Name = "grpEffects";
            this.grpEffects.Size = new System.Drawing.Size(178, 155);
            this.grpEffects.TabIndex = 25;
            this.grpEffects.TabStop = false;
            this.grpEffects.Text = "Effects";
            // 
            // cboTextColor
            // 
            this.cboTextColor.Location = new System.Drawing.Point(6, 124);
            this.cboTextColor.Name = "cboTextColor";
            this.cboTextColor.SelectedColor = System.Drawing.Color.Red;
            this.cboTextColor.Size = new System.Drawing.Size(164, 21);
            this.cboTextColor.TabIndex = 24;
            this.cboTextColor.SelectedColorChanged += new System.EventHandler(this.cboTextColor_SelectedColorChanged);
            // 
            // cboBackColor
            // 
            this.cboBackColor.Location = new System.Drawing.Point(6, 80);
            this.cboBackColor.Name = "cboBackColor";
            this.cboBackColor.SelectedColor = System.Drawing.Color.Red;
            this.cboBackColor.Size = new System.Drawing.Size(164, 21);
            this.cboBackColor.TabIndex = 23;
            this.cboBackColor.SelectedColorChanged += new System.EventHandler(this.cboBackColor_SelectedColorChanged);
            // 
            // cboBorderColor
            // 
            this.cboBorderColor.Location = new System.Drawing.Point(6, 36);
            this.cboBorderColor.Name = "cboBorderColor";
            this.cboBorderColor.SelectedColor = System.Drawing.Color.Red;
            this.cboBorderColor.Size = new System.Drawing.Size(164, 21);
            this.cboBorderColor.TabIndex = 22;
            this.cboBorderColor.SelectedColorChanged += new System.EventHandler(this.cboBorderColor_SelectedColorChanged);
            // 
            // lblTextColor
            // 
            this.lblTextColor.AutoSize = true;
            this.lblTextColor.Location = new System.Drawing.Point(6, 108);
            this.lblTextColor.Name = "lblTextColor";
            this.lblTextColor.Size = new System.Drawing.Size(58, 13);
            this.lblTextColor.TabIndex = 21;
            this.lblTextColor.Text = "Text Color:";
            // 
            // lblBackColor
            // 
            this.lblBackColor.AutoSize = true;
            this.lblBackColor.Location = new System.Drawing.Point(6, 64);
            this.lblBackColor.Name = "lblBackColor";
            this.lblBackColor.Size = new System.Drawing.Size(95, 13);
            this.lblBackColor.TabIndex = 20;
            this.lblBackColor.Text = "Background Color:";
            // 
            // lblBorderColor
            // 
            this.lblBorderColor.AutoSize = true;
            this.lblBorderColor.Location = new System.Drawing.Point(6, 20);
            this.lblBorderColor.Name = "lblBorderColor";
            this.lblBorderColor.Size = new System.Drawing.Size(68, 13);
            this.lblBorderColor.TabIndex = 19;
            this.lblBorderColor.Text = "Border Color:";
            // 
            // grpFontStyle
            // 
            this.grpFontStyle.Controls.Add(this.chbBold);
            this.grpFontStyle.Controls.Add(this.chbItalic);
            this.grpFontStyle.Location = new System.Drawing.Point(283, 5);
            this.grpFontStyle.Name = "grpFontStyle";
            this.grpFontStyle.Size = new System.Drawing.Size(178, 70);
            this.grpFontStyle.TabIndex = 24;
            this.grpFontStyle.TabStop = false;
            this.grpFontStyle.Text = "Font Style";
            // 
            // chbBold
            // 
            this.chbBold.AutoSize = true;
            this.chbBold.Location = new System.Drawing.Point(6, 20);
            this.chbBold.Name = "chbBold";
            this.chbBold.Size = new System.Drawing.Size(47, 17);
            this.chbBold.TabIndex = 6;
            this.chbBold.Text = "Bold";
            this.chbBold.UseVisualStyleBackColor = true;
            this.chbBold.CheckedChanged += new System.EventHandler(this.chbBold_CheckedChanged);
            // 
            // chbItalic
            // 
            this.chbItalic.AutoSize = true;
            this.chbItalic.Location = new System.Drawing.Point(6, 43);
            this.chbItalic.Name = "chbItalic";
            this.chbItalic.Size = new System.Drawing.Size(48, 17);
            this.chbItalic.TabIndex = 7;
            this.chbItalic.Text = "Italic";
            this.chbItalic.UseVisualStyleBackColor = true;
            this.chbItalic.CheckedChanged += new System.EventHandler(this.chbItalic_CheckedChanged);
            // 
            // txtSize
            // 
            this.txtSize.Location = new System.Drawing.Point(177, 21);
            this.txtSize.Name = "txtSize";
            this.txtSize.Size = new System.Drawing.Size(100, 20);
            this.txtSize.TabIndex = 23;
            // 
            // lstSize
            // 
            this.lstSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstSize.FormattingEnabled = true;
            this.lstSize.Items.AddRange(new object[] {
            "8",
            "9",
            "10",
            "11",
            "12",
            "14",
            "16",
            "18",
            "20",
            "22",
            "24",
            "26",
            "28",
            "36",
            "48",
            "72"});
            this.lstSize.Location = new System.Drawing.Point(177, 42);
            this.lstSize.Name = "lstSize";
            this.lstSize.Size = new System.Drawing.Size(100, 119);
            this.lstSize.TabIndex = 22;
            this.lstSize.SelectedIndexChanged += new System.EventHandler(this.lstSize_SelectedIndexChanged);
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(174, 5);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(30, 13);
            this.lblSize.TabIndex = 21;
            this.lblSize.Text = "Size:";
            // 
            // lblFont
            // 
            this.lblFont.AutoSize = true;
            this.lblFont.Location = new System.Drawing.Point(0, 5);
            this.lblFont.Name = "lblFont";
            this.lblFont.Size = new System.Drawing.Size(31, 13);
            this.lblFont.TabIndex = 20;
            this.lblFont.Text = "Font:";
            // 
            // grpPreview
            // 
            this.grpPreview.Controls.Add(this.lblSampleText);
            this.grpPreview.Location = new System.Drawing.Point(187, 180);
            this.grpPreview.Name = "grpPreview";
            this.grpPreview.Size = new System.Drawing.Size(274, 155);
            this.grpPreview.TabIndex = 27;
            this.grpPreview.TabStop = false;
            this.grpPreview.Text = "Preview";
            // 
            // lblSampleText
            // 
            this.lblSampleText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSampleText.Location = new System.Drawing.Point(6, 16);
            this.lblSampleText.Name = "lblSampleText";
            this.lblSampleText.Size = new System.Drawing.Size(262, 136);
            this.lblSampleText.TabIndex = 0;
            this.lblSampleText.Text = "AaBbCcXxYyZz";
            this.lblSampleText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblSampleText.Paint += new System.Windows.Forms.PaintEventHandler(this.lblSampleText_Paint);
            // 
            // AnnotationConfigCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpPreview);
            this.Controls.Add(this.fontList1);
            this.Controls.Add(this.grpEffects);
            this.Controls.Add(this.grpFontStyle);
            this.Controls.Add(this.txtSize);
            this.Controls.Add(this.lstSize);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblFont);
            this.Name = "AnnotationConfigCtrl";
            this.Size = new System.Drawing.Size(464, 338);
            this.Load += new System.EventHandler(this.AnnotationConfigCtrl_Load);
            this.grpEffects.ResumeLayout(false);
            this.grpEffects.PerformLayout();
            this.grpFontStyle.ResumeLayout(false);
            this.grpFontStyle.PerformLayout();
            this.grpPreview.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private FontDialog.FontList fontList1;
        private System.Windows.Forms.GroupBox grpEffects;
        private FontDialog.ColorComboBox cboTextColor;
        private FontDialog.ColorComboBox cboBackColor;
        private FontDialog.ColorComboBox cboBorderColor;
        private System.Windows.Forms.Label lblTextColor;
        private System.Windows.Forms.Label lblBackColor;
        private System.Windows.Forms.Label lblBorderColor;
        private System.Windows.Forms.GroupBox grpFontStyle;
        private System.Windows.Forms.CheckBox chbBold;
        private System.Windows.Forms.CheckBox chbItalic;
        private System.Windows.Forms.TextBox txtSize;
        private System.Windows.Forms.ListBox lstSize;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Label lblFont;
        private System.Windows.Forms.GroupBox grpPreview;
        private System.Windows.Forms.Label lblSampleText;
    }
}
