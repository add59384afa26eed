namespace PluginMeasurement
{
    partial class AppearanceDialog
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
            this.grpMeasuredObjects = new System.Windows.Forms.GroupBox();
            this.cboLineColor = new FontDialog.ColorComboBox();
            this.cboEdgeColor = new FontDialog.ColorComboBox();
            this.cboLineWidth = new FontDialog.LineWidthComboBox();
            this.lblLineWidth = new System.Windows.Forms.Label();
            this.lblEdgeColor = new System.Windows.Forms.Label();
            this.lblLineColor = new System.Windows.Forms.Label();
            this.grpPreview = new System.Windows.Forms.GroupBox();
            this.lblSampleText = new System.Windows.Forms.Label();
            this.grpFontStyle = new System.Windows.Forms.GroupBox();
            this.chbBold = new System.Windows.Forms.CheckBox();
            this.chbItalic = new System.Windows.Forms.CheckBox();
            this.txtSize = new System.Windows.Forms.TextBox();
            this.lstSize = new System.Windows.Forms.ListBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblFont = new System.Windows.Forms.Label();
            this.grpEffects = new System.Windows.Forms.GroupBox();
            this.cboTextColor = new FontDialog.ColorComboBox();
            this.cboBackColor = new FontDialog.ColorComboBox();
            this.cboBorderColor = new FontDialog.ColorComboBox();
            this.lblTextColor = new System.Windows.Forms.Label();
            this.lblBackgroundColor = new System.Windows.Forms.Label();
            this.lblBorderColor = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.fontList1 = new FontDialog.FontList();
            this.button3 = new System.Windows.Forms.Button();
            this.grpMeasuredObjects.SuspendLayout();
            this.grpPreview.SuspendLayout();
            this.grpFontStyle.SuspendLayout();
            this.grpEffects.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpMeasuredObjects
            // 
            this.grpMeasuredObjects.Controls.Add(this.cboLineColor);
            this.grpMeasuredObjects.Controls.Add(this.cboEdgeColor);
            this.grpMeasuredObjects.Controls.Add(this.cboLineWidth);
            this.grpMeasuredObjects.Controls.Add(this.lblLineWidth);
            this.grpMeasuredObjects.Controls.Add(this.lblEdgeColor);
            this.grpMeasuredObjects.Controls.Add(this.lblLineColor);
            this.grpMeasuredObjects.Location = new System.Drawing.Point(12, 367);
            this.grpMeasuredObjects.Name = "grpMeasuredObjects";
            this.grpMeasuredObjects.Size = new System.Drawing.Size(465, 166);
            this.grpMeasuredObjects.TabIndex = 1;
            this.grpMeasuredObjects.TabStop = false;
            this.grpMeasuredObjects.Text = "Measurement Objects";
            // 
            // cboLineColor
            // 
            this.cboLineColor.Location = new System.Drawing.Point(292, 60);
            this.cboLineColor.Margin = new System.Windows.Forms.Padding(4);
            this.cboLineColor.Name = "cboLineColor";
            this.cboLineColor.SelectedColor = System.Drawing.Color.Red;
            this.cboLineColor.Size = new System.Drawing.Size(164, 21);
            this.cboLineColor.TabIndex = 24;
            this.cboLineColor.SelectedColorChanged += new System.EventHandler(this.cboLineColor_SelectedColorChanged);
            // 
            // cboEdgeColor
            // 
            this.cboEdgeColor.Location = new System.Drawing.Point(292, 19);
            this.cboEdgeColor.Margin = new System.Windows.Forms.Padding(4);
            this.cboEdgeColor.Name = "cboEdgeColor";
            this.cboEdgeColor.SelectedColor = System.Drawing.Color.Red;
            this.cboEdgeColor.Size = new System.Drawing.Size(164, 21);
            this.cboEdgeColor.TabIndex = 23;
            this.cboEdgeColor.SelectedColorChanged += new System.EventHandler(this.cboEdgeColor_SelectedColorChanged);
            // 
            // cboLineWidth
            // 
            this.cboLineWidth.LineWidth = 1;
            this.cboLineWidth.Location = new System.Drawing.Point(292, 100);
            this.cboLineWidth.Margin = new System.Windows.Forms.Padding(4);
            this.cboLineWidth.MaximumLineWidth = 5;
            this.cboLineWidth.MinimumLineWidth = 1;
            this.cboLineWidth.Name = "cboLineWidth";
            this.cboLineWidth.Size = new System.Drawing.Size(164, 30);
            this.cboLineWidth.TabIndex = 3;
            this.cboLineWidth.LineWidthChanged += new System.EventHandler(this.cboLineWidth_LineWidthChanged);
            this.cboLineWidth.Load += new System.EventHandler(this.cboLineWidth_Load);
            // 
            // lblLineWidth
            // 
            this.lblLineWidth.AutoSize = true;
            this.lblLineWidth.Location = new System.Drawing.Point(6, 109);
            this.lblLineWidth.Name = "lblLineWidth";
            this.lblLineWidth.Size = new System.Drawing.Size(61, 13);
            this.lblLineWidth.TabIndex = 2;
            this.lblLineWidth.Text = "Line Width:";
            // 
            // lblEdgeColor
            // 
            this.lblEdgeColor.AutoSize = true;
            this.lblEdgeColor.Location = new System.Drawing.Point(6, 27);
            this.lblEdgeColor.Name = "lblEdgeColor";
            this.lblEdgeColor.Size = new System.Drawing.Size(59, 13);
            this.lblEdgeColor.TabIndex = 1;
            this.lblEdgeColor.Text = "Edge Color";
            // 
            // lblLineColor
            // 
            this.lblLineColor.AutoSize = true;
            this.lblLineColor.Location = new System.Drawing.Point(6, 68);
            this.lblLineColor.Name = "lblLineColor";
            this.lblLineColor.Size = new System.Drawing.Size(57, 13);
            this.lblLineColor.TabIndex = 0;
            this.lblLineColor.Text = "Line Color:";
            // 
            // grpPreview
            // 
            this.grpPreview.Controls.Add(this.lblSampleText);
            this.grpPreview.Location = new System.Drawing.Point(21, 268);
            this.grpPreview.Name = "grpPreview";
            this.grpPreview.Size = new System.Drawing.Size(456, 93);
            this.grpPreview.TabIndex = 15;
            this.grpPreview.TabStop = false;
            this.grpPreview.Text = "Preview";
            // 
            // lblSampleText
            // 
            this.lblSampleText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSampleText.Location = new System.Drawing.Point(6, 16);
            this.lblSampleText.Name = "lblSampleText";
            this.lblSampleText.Size = new System.Drawing.Size(450, 74);
            this.lblSampleText.TabIndex = 0;
            this.lblSampleText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblSampleText.Paint += new System.Windows.Forms.PaintEventHandler(this.lblSampleText_Paint);
            // 
            // grpFontStyle
            // 
            this.grpFontStyle.Controls.Add(this.chbBold);
            this.grpFontStyle.Controls.Add(this.chbItalic);
            this.grpFontStyle.Location = new System.Drawing.Point(298, 31);
            this.grpFontStyle.Name = "grpFontStyle";
            this.grpFontStyle.Size = new System.Drawing.Size(179, 70);
            this.grpFontStyle.TabIndex = 14;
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
            this.txtSize.Location = new System.Drawing.Point(192, 30);
            this.txtSize.Name = "txtSize";
            this.txtSize.Size = new System.Drawing.Size(100, 20);
            this.txtSize.TabIndex = 13;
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
            this.lstSize.Location = new System.Drawing.Point(192, 51);
            this.lstSize.Name = "lstSize";
            this.lstSize.Size = new System.Drawing.Size(100, 210);
            this.lstSize.TabIndex = 12;
            this.lstSize.SelectedIndexChanged += new System.EventHandler(this.lstSize_SelectedIndexChanged);
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(189, 14);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(30, 13);
            this.lblSize.TabIndex = 11;
            this.lblSize.Text = "Size:";
            // 
            // lblFont
            // 
            this.lblFont.AutoSize = true;
            this.lblFont.Location = new System.Drawing.Point(15, 14);
            this.lblFont.Name = "lblFont";
            this.lblFont.Size = new System.Drawing.Size(31, 13);
            this.lblFont.TabIndex = 10;
            this.lblFont.Text = "Font:";
            // 
            // grpEffects
            // 
            this.grpEffects.Controls.Add(this.cboTextColor);
            this.grpEffects.Controls.Add(this.cboBackColor);
            this.grpEffects.Controls.Add(this.cboBorderColor);
            this.grpEffects.Controls.Add(this.lblTextColor);
            this.grpEffects.Controls.Add(this.lblBackgroundColor);
            this.grpEffects.Controls.Add(this.lblBorderColor);
            this.grpEffects.Location = new System.Drawing.Point(298, 107);
            this.grpEffects.Name = "grpEffects";
            this.grpEffects.Size = new System.Drawing.Size(179, 155);
            this.grpEffects.TabIndex = 16;
            this.grpEffects.TabStop = false;
            this.grpEffects.Text = "Effects";
            // 
            // cboTextColor
            // 
            this.cboTextColor.Location = new System.Drawing.Point(6, 124);
            this.cboTextColor.Margin = new System.Windows.Forms.Padding(4);
            this.cboTextColor.Name = "cboTextColor";
            this.cboTextColor.SelectedColor = System.Drawing.Color.Red;
            this.cboTextColor.Size = new System.Drawing.Size(164, 21);
            this.cboTextColor.TabIndex = 24;
            this.cboTextColor.SelectedColorChanged += new System.EventHandler(this.cboTextColor_SelectedColorChanged);
            // 
            // cboBackColor
            // 
            this.cboBackColor.Location = new System.Drawing.Point(6, 80);
            this.cboBackColor.Margin = new System.Windows.Forms.Padding(4);
            this.cboBackColor.Name = "cboBackColor";
            this.cboBackColor.SelectedColor = System.Drawing.Color.Red;
            this.cboBackColor.Size = new System.Drawing.Size(164, 21);
            this.cboBackColor.TabIndex = 23;
            this.cboBackColor.SelectedColorChanged += new System.EventHandler(this.cboBackColor_SelectedColorChanged);
            // 
            // cboBorderColor
            // 
            this.cboBorderColor.Location = new System.Drawing.Point(6, 36);
            this.cboBorderColor.Margin = new System.Windows.Forms.Padding(4);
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
            // lblBackgroundColor
            // 
            this.lblBackgroundColor.AutoSize = true;
            this.lblBackgroundColor.Location = new System.Drawing.Point(6, 64);
            this.lblBackgroundColor.Name = "lblBackgroundColor";
            this.lblBackgroundColor.Size = new System.Drawing.Size(95, 13);
            this.lblBackgroundColor.TabIndex = 20;
            this.lblBackgroundColor.Text = "Background Color:";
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
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(402, 539);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 17;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(321, 539);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 18;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // fontList1
            // 
            this.fontList1.Location = new System.Drawing.Point(18, 30);
            this.fontList1.Margin = new System.Windows.Forms.Padding(4);
            this.fontList1.Name = "fontList1";
            this.fontList1.SelectedFontFamily = null;
            this.fontList1.Size = new System.Drawing.Size(168, 232);
            this.fontList1.TabIndex = 19;
            this.fontList1.SelectedFontFamilyChanged += new System.EventHandler(this.fontList1_SelectedFontFamilyChanged);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(402, 539);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 17;
            this.button3.Text = "Cancel";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // AppearanceDialog
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(486, 574);
            this.Controls.Add(this.fontList1);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.grpEffects);
            this.Controls.Add(this.grpPreview);
            this.Controls.Add(this.grpFontStyle);
            this.Controls.Add(this.txtSize);
            this.Controls.Add(this.lstSize);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblFont);
            this.Controls.Add(this.grpMeasuredObjects);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppearanceDialog";
            this.Text = "Appearance";
            this.Load += new System.EventHandler(this.AppearanceDialog_Load);
            this.grpMeasuredObjects.ResumeLayout(false);
            this.grpMeasuredObjects.PerformLayout();
            this.grpPreview.ResumeLayout(false);
            this.grpFontStyle.ResumeLayout(false);
            this.grpFontStyle.PerformLayout();
            this.grpEffects.ResumeLayout(false);
            this.grpEffects.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox grpMeasuredObjects;
        private System.Windows.Forms.Label lblLineWidth;
        private System.Windows.Forms.Label lblEdgeColor;
        private System.Windows.Forms.Label lblLineColor;
        private System.Windows.Forms.GroupBox grpPreview;
        private System.Windows.Forms.Label lblSampleText;
        private System.Windows.Forms.GroupBox grpFontStyle;
        private System.Windows.Forms.CheckBox chbBold;
        private System.Windows.Forms.CheckBox chbItalic;
        private System.Windows.Forms.TextBox txtSize;
        private System.Windows.Forms.ListBox lstSize;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Label lblFont;
        private System.Windows.Forms.GroupBox grpEffects;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOK;
        private FontDialog.FontList fontList1;
        private FontDialog.ColorComboBox cboTextColor;
        private FontDialog.ColorComboBox cboBackColor;
        private FontDialog.ColorComboBox cboBorderColor;
        private System.Windows.Forms.Label lblTextColor;
        private System.Windows.Forms.Label lblBackgroundColor;
        private System.Windows.Forms.Label lblBorderColor;
        private System.Windows.Forms.Button button3;
        private FontDialog.LineWidthComboBox cboLineWidth;
        private FontDialog.ColorComboBox cboLineColor;
        private FontDialog.ColorComboBox cboEdgeColor;


    }
}
