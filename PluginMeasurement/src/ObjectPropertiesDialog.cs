/*
 * Lets the user edit the appearance of one or more selected measurement objects. Assigning
 * SelectedObjects loads the first object's values into the controls while the _skip flag is
 * raised. After that, each control's change handler writes the new value to every object in the
 * list, so one edit applies to the whole selection. The annotation group is enabled only when the
 * first object's annotation is a MyLabel, and the font button opens the standard font dialog on
 * that label.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using GraphicsGui;
using FontDialog;

namespace PluginMeasurement
{
    public partial class ObjectPropertiesDialog : Form
    {
        private List<BaseMeasurementObject> _objects;
        /// <summary>
        /// True while the controls are being filled from an object, so the change events raised by
        /// that filling are ignored rather than written back to every selected object.
        /// </summary>
        private volatile bool _skip;

        public List<BaseMeasurementObject> SelectedObjects
        {
            get => _objects;
            // Order matters: _skip must be raised before UpdateUI and lowered after it, or loading
            // the first object's values would overwrite the other objects in a multi-selection.
            set
            {
                _skip = true;
                _objects = value;
                UpdateUI();
                _skip = false;
            }
        }

        private void UpdateUI()
        {
            // With a null or empty list both groups are disabled and their controls keep their
            // previous values; the nondestructive check box sits outside both groups and stays
            // enabled.
            if(_objects == null || _objects.Count == 0)
            {
                grpAnnotation.Enabled = false;
                grpObject.Enabled = false;
                return;
            }
           
            // Only the first object is shown, so with several selected the controls show its
            // values even where the others differ.
            BaseMeasurementObject obj = _objects[0];
            grpObject.Enabled = true;

			chkNonDestructive.Checked = obj.NonDestructive;

            // Set new values
            txtIdentifier.Text = obj.Name;
            cboLineColor.SelectedColor = obj.LineColor;
            cboEdgeColor.SelectedColor = obj.EdgeColor;
            cboLineWidth.LineWidth = (int)obj.LineWidth;

            // The annotation group is enabled only for a MyLabel annotation; a null or other
            // annotation disables it.
            if(obj.Annotation != null && obj.Annotation is MyLabel)
            {
                grpAnnotation.Enabled = true;
                MyLabel ann = (MyLabel)obj.Annotation;
                // Border colour is read from the object's AnnotationBorder rather than from the
                // label, matching the border handler, which sets both.
                cboBorderColor.SelectedColor = obj.AnnotationBorder;
                cboBackColor.SelectedColor = ann.BackColor;
                cboTextColor.SelectedColor = ann.Color;
            }
            else
            {
                grpAnnotation.Enabled = false;
            }
        }

        public ObjectPropertiesDialog(List<BaseMeasurementObject> objects)
        {
            InitializeComponent();
            SelectedObjects = objects;
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void cmdSelectFont_Click(object sender, EventArgs e)
        {
            // Uses the label of the first selected object; the chosen font and colour go to that
            // label only, and UpdateUI then refreshes the combos from it.
            MyLabel p = (MyLabel)SelectedObjects[0].Annotation;
            System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
            fd.ShowApply = false;
            fd.ShowColor = true;
            fd.ShowEffects = true;
            fd.Font = p.Font;

            if(fd.ShowDialog(this) == DialogResult.OK)
            {
                p.Font = fd.Font;
                p.Color = fd.Color;
                _skip = true;
                UpdateUI();
                _skip = false;
            }
        }

        private void txtIdentifier_TextChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            // Every keystroke gives all selected objects the same name.
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                obj.Name = txtIdentifier.Text;
            }
        }

        private void cboLineColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                obj.LineColor = cboLineColor.SelectedColor;
            }
        }

        private void cboEdgeColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                obj.EdgeColor = cboEdgeColor.SelectedColor;
            }
        }

        private void cboLineWidth_Changed(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                obj.LineWidth = cboLineWidth.LineWidth;
            }
        }

        private void cboBackColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                if(!(obj.Annotation is MyLabel ann)) continue;
                ann.BackColor = cboBackColor.SelectedColor;
            }
        }

        private void cboTextColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                if(!(obj.Annotation is MyLabel ann)) continue;
                ann.Color = cboTextColor.SelectedColor;
            }
        }

        private void cboBorderColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if(_skip) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                if(!(obj.Annotation is MyLabel ann)) continue;
                obj.AnnotationBorder = cboBorderColor.SelectedColor;
                ann.BorderColor = cboBorderColor.SelectedColor;
            }
        }

        private void chkNonDestructive_CheckedChanged(object sender, EventArgs e)
        {
            if(_skip || _objects == null) return;
            foreach(BaseMeasurementObject obj in SelectedObjects)
            {
                obj.NonDestructive = chkNonDestructive.Checked;
            }
        }
    }
}
