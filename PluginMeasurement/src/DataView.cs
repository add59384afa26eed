/*
 * Shows the measured values of every measurement object in a grid, one row per object and
 * measurand. UpdateData rebuilds the rows from Measurement.Objects. Each row's view model reads
 * its value by reflection and refreshes whenever the object raises PropertyChanged. Selecting a
 * row sets SelectedObjectID before SelectedObjectChanged fires, so handlers can read it. The
 * Delete key raises SelectedObjectRemoved, and the context menu raises SaveObjects.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using UnitsNet.Units;

namespace PluginMeasurement
{
    public partial class DataView : Form
    {
        // View Data Model
        class MeasurementObjViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Looked up by name in UpdateData; the value is read again through it each time the
            /// object changes.
            /// </summary>
            private PropertyInfo _pi;
            private object _obj;
            public string ObjectType { get; set; }
            public string Measurand { get; set; }
            public string ID { get; set; }
            public string Value { get; set; }
            public string Units { get; set; }

            public MeasurementObjViewModel(BaseMeasurementObject obj, PropertyInfo p, string unit)
            {
                _pi = p;
                _obj = obj;
                // The handler ignores which property changed and re-reads both the name and the
                // value on any change.
                obj.PropertyChanged += (s, e) =>
                {
                    ObjectType = obj.Name;
                    OnPropertyChanged("ObjectType");
                    Value = Convert.ToString(_pi.GetValue(_obj, null));
                    OnPropertyChanged("Value");
                };
                ObjectType = obj.Name;
                Measurand = p.Name;
                // The ID is kept as text; OnSelectedObjectChanged converts it back to an int.
                ID = obj.ID.ToString();
                Value = Convert.ToString(p.GetValue(obj, null));
                Units = unit;
            }
            
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, e);
                }
            }
            protected void OnPropertyChanged(string propertyName)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler SelectedObjectChanged;
        public event EventHandler SelectedObjectRemoved;
        public event EventHandler SaveObjects;

        public int SelectedObjectID { get; private set; }

        private BindingSource bindingSource1 = new BindingSource();

        public DataView()
        {
            InitializeComponent();
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            Util.LocalizationManager.UpdateControl(this);

            columnObjType.HeaderText = Localization.DataView_ObjectType;
            columnMeasurand.HeaderText = Localization.DataView_Measurand;
            columnID.HeaderText = Localization.DataView_ID;
            columnValue.HeaderText = Localization.DataView_Value;
            columnUnits.HeaderText = Localization.DataView_Units;


            // Edits only from code, whole-row selection and single selection together mean a
            // selection always maps to one view model.
            this.dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.MultiSelect = false;
            this.dataGridView1.SelectionChanged += (s, e) =>
            {
                OnSelectedObjectChanged();
            };

            // Delete only raises the event; removing the object is left to the subscriber, which
            // can read SelectedObjectID.
            this.dataGridView1.KeyDown += (s, e) => {
                if (e.KeyCode == Keys.Delete && SelectedObjectRemoved!=null)
                    SelectedObjectRemoved(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Escape closes the window even while the grid has focus, because command keys reach this
        /// method before the control handles them.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public DataGridView DataGrid
        {
            get { return dataGridView1; }
        }

        protected void OnSelectedObjectChanged()
        {
            // Reset first, so that no selection, a row without a view model or a failed conversion
            // all leave -1; the event fires in every case.
            SelectedObjectID = -1;
            try
            {
                DataGridViewSelectedRowCollection rows = dataGridView1.SelectedRows;
                if (rows.Count > 0)
                {
                    DataGridViewRow row = rows.OfType<DataGridViewRow>().First();
                    MeasurementObjViewModel obj = row.DataBoundItem as MeasurementObjViewModel;
                    if (obj != null)
                    {
                        SelectedObjectID = Convert.ToInt32(obj.ID);
                    }
                }
            }
            catch { }
            if (SelectedObjectChanged != null)
            {
                SelectedObjectChanged(this, EventArgs.Empty);
            }
        }

        public void UpdateData()
        {
            // The unit text is read once per rebuild, so rows show the unit that was current at
            // the last UpdateData call.
            string unitText=Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();

            // Rows are rebuilt from scratch, one for each measurand interface an object
            // implements; a CircleObject yields Area (unit²), Perimeter and Diameter rows.
            bindingSource1.Clear();
            foreach( BaseMeasurementObject obj in Measurement.Objects )  {
                Type type = obj.GetType();
                if (obj is IAreaMeasurand)
                {
                    bindingSource1.Add(new MeasurementObjViewModel(obj, type.GetProperty("Area"), unitText+"²" ));
                }
                if (obj is IPerimeterMeasurand)
                {
                    bindingSource1.Add(new MeasurementObjViewModel(obj, type.GetProperty("Perimeter"), unitText));
                }

                if (obj is IDiameterMeasurand)
                {
                    bindingSource1.Add(new MeasurementObjViewModel(obj, type.GetProperty("Diameter"), unitText));
                }
                if (obj is IAngleMeasurand)
                {
                    bindingSource1.Add(new MeasurementObjViewModel(obj, type.GetProperty("Angle"), "°"));
                }
                if (obj is ILengthMeasurand)
                {
                    bindingSource1.Add(new MeasurementObjViewModel(obj, type.GetProperty("Length"), unitText));
                }

            }
            // With column generation off, only the designer columns show, each bound through its
            // DataPropertyName to a view model property.
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.AutoSize = true;
            dataGridView1.DataSource = bindingSource1;
        }

        private void dataGridView1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Export is offered only when the grid has rows.
                saveToCSVToolStripMenuItem.Enabled = (dataGridView1.RowCount > 0); 
                contextMenuStrip1.Show(Cursor.Position);
            }
        }

        private void saveToCSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SaveObjects != null)
            {
                SaveObjects(this, EventArgs.Empty);
            }
        }

    }
}
