namespace PluginMeasurement
{
    partial class ObjectPropertiesDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblLineColor;
        private System.Windows.Forms.Label lblLineWidth;
        private FontDialog.ColorComboBox cboLineColor;
        private FontDialog.LineWidthComboBox cboLineWidth;
        private FontDialog.ColorComboBox cboEdgeColor;
        private System.Windows.Forms.Label lblEdgeColor;
        private System.Windows.Forms.Label lblIdentifier;
        private System.Windows.Forms.TextBox txtIdentifier;
        private System.Windows.Forms.GroupBox grpObject;
        private System.Windows.Forms.GroupBox grpAnnotation;
        private System.Windows.Forms.Button cmdSelectFont;
        private System.Windows.Forms.Label lblBackColor;
        private System.Windows.Forms.Label lblFont;
        private FontDialog.ColorComboBox cboBackColor;
        private FontDialog.ColorComboBox cboTextColor;
        private System.Windows.Forms.Label lblTextColor;
        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.Label lblBorderColor;
        private FontDialog.ColorComboBox cboBorderColor;
        private System.Windows.Forms.CheckBox chkNonDestructive;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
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
            this.lblLineColor = new System.Windows.Forms.Label();
            this.lblLineWidth = new System.Windows.Forms.Label();
            this.lblEdgeColor = new System.Windows.Forms.Label();
            this.lblIdentifier = new System.Windows.Forms.Label();
            this.txtIdentifier = new System.Windows.Forms.TextBox();
            this.grpObject = new System.Windows.Forms.GroupBox();
            this.cboLineColor = new FontDialog.ColorComboBox();
            this.cboEdgeColor = new FontDialog.ColorComboBox();
            this.cboLineWidth = new FontDialog.LineWidthComboBox();
            this.grpAnnotation = new System.Windows.Forms.GroupBox();
            this.lblBorderColor = new System.Windows.Forms.Label();
            this.cboBorderColor = new FontDialog.ColorComboBox();
            this.cmdSelectFont = new System.Windows.Forms.Button();
            this.lblBackColor = new System.Windows.Forms.Label();
            this.lblFont = new System.Windows.Forms.Label();
            this.cboBackColor = new FontDialog.ColorComboBox();
            this.cboTextColor = new FontDialog.ColorComboBox();
            this.lblTextColor = new System.Windows.Forms.Label();
            this.cmdClose = new System.Windows.Forms.Button();
            this.chkNonDestructive = new System.Windows.Forms.CheckBox();
            this.grpObject.SuspendLayout();
            this.grpAnnotation.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblLineColor
            // 
            this.lblLineColor.AutoSize = true;
            this.lblLineColor.Location = new System.Drawing.Point(46, 62);
            this.lblLineColor.Name = "lblLineColor";
            this.lblLineColor.Size = new System.Drawing.Size(57, 13);
            this.lblLineColor.TabIndex = 5;
            this.lblLineColor.Text = "Line Color:";
            // 
            // lblLineWidth
            // 
            this.lblLineWidth.AutoSize = true;
            this.lblLineWidth.Location = new System.Drawing.Point(45, 138);
            this.lblLineWidth.Name = "lblLineWidth";
            this.lblLineWidth.Size = new System.Drawing.Size(58, 13);
            this.lblLineWidth.TabIndex = 11;
            this.lblLineWidth.Text = "Line width:";
            // 
            // lblEdgeColor
            // 
            this.lblEdgeColor.AutoSize = true;
            this.lblEdgeColor.Location = new System.Drawing.Point(41, 100);
            this.lblEdgeColor.Name = "lblEdgeColor";
            this.lblEdgeColor.Size = new System.Drawing.Size(62, 13);
            this.lblEdgeColor.TabIndex = 15;
            this.lblEdgeColor.Text = "Edge Color:";
            // 
            // lblIdentifier
            // 
            this.lblIdentifier.AutoSize = true;
            this.lblIdentifier.Location = new System.Drawing.Point(53, 22);
            this.lblIdentifier.Name = "lblIdentifier";
            this.lblIdentifier.Size = new System.Drawing.Size(50, 13);
            this.lblIdentifier.TabIndex = 18;
            this.lblIdentifier.Text = "Identifier:";
            // 
            // txtIdentifier
            // 
            this.txtIdentifier.Location = new System.Drawing.Point(109, 19);
            this.txtIdentifier.Name = "txtIdentifier";
            this.txtIdentifier.Size = new System.Drawing.Size(149, 20);
            this.txtIdentifier.TabIndex = 19;
            this.txtIdentifier.TextChanged += new System.EventHandler(this.txtIdentifier_TextChanged);
            // 
            // grpObject
            // 
            this.grpObject.Controls.Add(this.txtIdentifier);
            this.grpObject.Controls.Add(this.lblLineColor);
            this.grpObject.Controls.Add(this.lblLineWidth);
            this.grpObject.Controls.Add(this.lblIdentifier);
            this.grpObject.Controls.Add(this.cboLineColor);
            this.grpObject.Controls.Add(this.cboEdgeColor);
            this.grpObject.Controls.Add(this.cboLineWidth);
            this.grpObject.Controls.Add(this.lblEdgeColor);
            this.grpObject.Location = new System.Drawing.Point(12, 40);
            this.grpObject.Name = "grpObject";
            this.grpObject.Size = new System.Drawing.Size(275, 174);
            this.grpObject.TabIndex = 22;
            this.grpObject.TabStop = false;
            this.grpObject.Text = "Object";
            // 
            // cboLineColor
            // 
            this.cboLineColor.Location = new System.Drawing.Point(109, 57);
            this.cboLineColor.Name = "cboLineColor";
            this.cboLineColor.SelectedColor = System.Drawing.Color.Red;
            this.cboLineColor.Size = new System.Drawing.Size(149, 21);
            this.cboLineColor.TabIndex = 13;
            this.cboLineColor.SelectedColorChanged += new System.EventHandler(this.cboLineColor_SelectedColorChanged);
            // 
            // cboEdgeColor
            // 
            this.cboEdgeColor.Location = new System.Drawing.Point(109, 95);
            this.cboEdgeColor.Name = "cboEdgeColor";
            this.cboEdgeColor.SelectedColor = System.Drawing.Color.Red;
            this.cboEdgeColor.Size = new System.Drawing.Size(149, 21);
            this.cboEdgeColor.TabIndex = 17;
            this.cboEdgeColor.SelectedColorChanged += new System.EventHandler(this.cboEdgeColor_SelectedColorChanged);
            // 
            // cboLineWidth
            // 
            this.cboLineWidth.LineWidth = 1;
            this.cboLineWidth.Location = new System.Drawing.Point(109, 133);
            this.cboLineWidth.MaximumLineWidth = 5;
            this.cboLineWidth.MinimumLineWidth = 1;
            this.cboLineWidth.Name = "cboLineWidth";
            this.cboLineWidth.Size = new System.Drawing.Size(149, 25);
            this.cboLineWidth.TabIndex = 14;
            this.cboLineWidth.LineWidthChanged += new System.EventHandler(this.cboLineWidth_Changed);
            // 
            // grpAnnotation
            // 
            this.grpAnnotation.Controls.Add(this.lblBorderColor);
            this.grpAnnotation.Controls.Add(this.cboBorderColor);
            this.grpAnnotation.Controls.Add(this.cmdSelectFont);
            this.grpAnnotation.Controls.Add(this.lblBackColor);
            this.grpAnnotation.Controls.Add(this.lblFont);
            this.grpAnnotation.Controls.Add(this.cboBackColor);
            this.grpAnnotation.Controls.Add(this.cboTextColor);
            this.grpAnnotation.Controls.Add(this.lblTextColor);
            this.grpAnnotation.Location = new System.Drawing.Point(12, 220);
            this.grpAnnotation.Name = "grpAnnotation";
            this.grpAnnotation.Size = new System.Drawing.Size(275, 168);
            this.grpAnnotation.TabIndex = 23;
            this.grpAnnotation.TabStop = false;
            this.grpAnnotation.Text = "Annotation";
            // 
            // lblBorderColor
            // 
            this.lblBorderColor.AutoSize = true;
            this.lblBorderColor.Location = new System.Drawing.Point(35, 25);
            this.lblBorderColor.Name = "lblBorderColor";
            this.lblBorderColor.Size = new System.Drawing.Size(68, 13);
            this.lblBorderColor.TabIndex = 22;
            this.lblBorderColor.Text = "Border Color:";
            // 
            // cboBorderColor
            // 
            this.cboBorderColor.Location = new System.Drawing.Point(109, 21);
            this.cboBorderColor.Name = "cboBorderColor";
            this.cboBorderColor.SelectedColor = System.Drawing.Color.Red;
            this.cboBorderColor.Size = new System.Drawing.Size(149, 21);
            this.cboBorderColor.TabIndex = 23;
            this.cboBorderColor.SelectedColorChanged += new System.EventHandler(this.cboBorderColor_SelectedColorChanged);
            // 
            // cmdSelectFont
            // 
            this.cmdSelectFont.Location = new System.Drawing.Point(109, 132);
            this.cmdSelectFont.Name = "cmdSelectFont";
            this.cmdSelectFont.Size = new System.Drawing.Size(149, 23);
            this.cmdSelectFont.TabIndex = 21;
            this.cmdSelectFont.Text = "Show Dialog";
            this.cmdSelectFont.UseVisualStyleBackColor = true;
            this.cmdSelectFont.Click += new System.EventHandler(this.cmdSelectFont_Click);
            // 
            // lblBackColor
            // 
            this.lblBackColor.AutoSize = true;
            this.lblBackColor.Location = new System.Drawing.Point(8, 61);
            this.lblBackColor.Name = "lblBackColor";
            this.lblBackColor.Size = new System.Drawing.Size(95, 13);
            this.lblBackColor.TabIndex = 5;
            this.lblBackColor.Text = "Background Color:";
            // 
            // lblFont
            // 
            this.lblFont.AutoSize = true;
            this.lblFont.Location = new System.Drawing.Point(72, 137);
            this.lblFont.Name = "lblFont";
            this.lblFont.Size = new System.Drawing.Size(31, 13);
            this.lblFont.TabIndex = 20;
            this.lblFont.Text = "Font:";
            // 
            // cboBackColor
            // 
            this.cboBackColor.Location = new System.Drawing.Point(109, 57);
            this.cboBackColor.Name = "cboBackColor";
            this.cboBackColor.SelectedColor = System.Drawing.Color.Red;
            this.cboBackColor.Size = new System.Drawing.Size(149, 21);
            this.cboBackColor.TabIndex = 13;
            this.cboBackColor.SelectedColorChanged += new System.EventHandler(this.cboBackColor_SelectedColorChanged);
            // 
            // cboTextColor
            // 
            this.cboTextColor.Location = new System.Drawing.Point(109, 95);
            this.cboTextColor.Name = "cboTextColor";
            this.cboTextColor.SelectedColor = System.Drawing.Color.Red;
            this.cboTextColor.Size = new System.Drawing.Size(149, 21);
            this.cboTextColor.TabIndex = 17;
            this.cboTextColor.SelectedColorChanged += new System.EventHandler(this.cboTextColor_SelectedColorChanged);
            // 
            // lblTextColor
            // 
            this.lblTextColor.AutoSize = true;
            this.lblTextColor.Location = new System.Drawing.Point(41, 100);
            this.lblTextColor.Name = "lblTextColor";
            this.lblTextColor.Size = new System.Drawing.Size(58, 13);
            this.lblTextColor.TabIndex = 15;
            this.lblTextColor.Text = "Text Color:";
            // 
            // cmdClose
            // 
            this.cmdClose.Location = new System.Drawing.Point(212, 396);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(75, 23);
            this.cmdClose.TabIndex = 24;
            this.cmdClose.Text = "Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // chkNonDestructive
            // 
            this.chkNonDestructive.AutoSize = true;
            this.chkNonDestructive.Location = new System.Drawing.Point(12, 12);
            this.chkNonDestructive.Name = "chkNonDestructive";
            this.chkNonDestructive.Size = new System.Drawing.Size(137, 17);
            this.chkNonDestructive.TabIndex = 25;
            this.chkNonDestructive.Text = "Nondestructive Overlay";
            this.chkNonDestructive.UseVisualStyleBackColor = true;
            this.chkNonDestructive.CheckedChanged += new System.EventHandler(this.chkNonDestructive_CheckedChanged);
            // 
            // ObjectPropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(299, 430);
            this.Controls.Add(this.chkNonDestructive);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.grpAnnotation);
            this.Controls.Add(this.grpObject);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObjectPropertiesDialog";
            this.Text = "Properties";
            this.grpObject.ResumeLayout(false);
            this.grpObject.PerformLayout();
            this.grpAnnotation.ResumeLayout(false);
            this.grpAnnotation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
