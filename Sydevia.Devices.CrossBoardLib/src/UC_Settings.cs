/*
 * Settings editor for table 1 of a CrossBoard. LoadData reads the table through ICrossBoard into a
 * property grid. The value-changed handler collects edits by field index in _changes, and SaveData
 * writes them back one field at a time. Toolbar buttons added in the constructor start a reload, a
 * save or a reset to initial values. Field indexes pass through the grid only as the "(n)" suffix
 * of each property label, so the labels and the parser below must agree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;


namespace Sydevia.Devices.CrossBoardLib
{
    public class UC_Settings : UserControl
    {
        private IContainer components = null;

        private PropertyGridEx.PropertyGridEx propertyGridEx1;
        private ICrossBoard _device;

        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(UC_Settings));
        /// <summary>
        /// Pending edits keyed by field index; a field edited twice keeps only its latest value.
        /// Emptied after each save pass and on reset.
        /// </summary>
        private Dictionary<Int32, object> _changes = new Dictionary<Int32, object>();

        public UC_Settings(ICrossBoard device)
        {
            InitializeComponent();
            _device = device;

            ToolStripButton reload = new ToolStripButton("Загрузить");
            // The constructor does not call LoadData itself, so the grid stays empty until the
            // reload button is pressed.
            reload.Click += delegate(object s, EventArgs a) { LoadData(); };
            propertyGridEx1.ToolStrip.Items.Add(reload);

            ToolStripButton save = new ToolStripButton("Сохранить");
            save.Click += delegate(object s, EventArgs a) { SaveData(); };
            propertyGridEx1.ToolStrip.Items.Add(save);

            ToolStripButton reset = new ToolStripButton("Начальные значения");
            reset.Click += delegate(object s, EventArgs a)
                           {
                               try
                               {
                                   _device.ResetTable();
                                   // Edits made before the reset are dropped, so that Save does
                                   // not write them back over the defaults.
                                   _changes.Clear();
                                   // The grid is emptied first, so that a failed reload leaves
                                   // no values from before the reset on show.
                                   propertyGridEx1.Item.Clear();
                                   System.Threading.Thread.Sleep(10);
                                   LoadData();
                               }
                               catch (Exception ex)
                               {
                                   logger.Debug(ex);
                                   MessageBox.Show(ex.Message);
                               }
                           };
            propertyGridEx1.ToolStrip.Items.Add(reset);
        }

        /// <summary>
        /// Writes each pending edit to table 1, row 0. WriteTableField keeps its own exceptions, so
        /// the catch here covers the loop and the refresh; the pending edits are cleared once the
        /// loop finishes.
        /// </summary>
        private void SaveData()
        {
            try
            {
                foreach (int field_num in _changes.Keys)
                {
                    _device.WriteTableField(1, 0, (byte)field_num, _changes[field_num]);
                }

                _changes.Clear();
                this.propertyGridEx1.Refresh();
            } 
            catch(Exception ex)
            {
                logger.Debug(ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable _table=null;
                Boolean repeat = true;

                // At most two attempts: a null table is retried once after 200 ms, and a second
                // null shows a message and leaves the grid unchanged.
                while (_table == null)
                {
                    _table = _device.GetCrossBoardTable(1);
                    if (_table == null)
                    {
                        if(!repeat)
                        {
                            MessageBox.Show("Не получен ответ от устройства");
                            return;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(200);
                            repeat = false;
                        }
                    }
                }

                // Only row 0 is used. Column names end in "(n)" with the field index, and the
                // change handler parses that suffix back. The fields shown before are replaced.
                this.propertyGridEx1.Item.Clear();
                foreach(DataColumn column in _table.Columns)
                {
                    // Each property starts from the boxed row-0 cell. A table returned without a
                    // row makes Rows[0] throw; the catch then shows the message, and the grid
                    // stays empty because it was cleared just above.
                    PropertyGridEx.CustomProperty _property = new PropertyGridEx.CustomProperty(column.ColumnName, _table.Rows[0][column],
                        false, "Свойства", column.ColumnName, true);
                    this.propertyGridEx1.Item.Add(_property);
                }
                this.propertyGridEx1.Refresh();
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void propertyGridEx1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            try
            {
                // Walks back from the character before the closing parenthesis to the opening one.
                // For "Timeout(12)" the index starts at 9, collects '2' and then '1', stops at '('
                // and parses 12. A label with no '(' runs past the start and throws; the catch
                // only logs this, so that edit is not recorded.
                int index = e.ChangedItem.Label.Length - 2;
                Char c = e.ChangedItem.Label[index];
                StringBuilder field_num_s = new StringBuilder();
                while (c != '(')
                {
                    field_num_s.Insert(0, c);
                    c = e.ChangedItem.Label[--index];
                }
                Int32 field_num = Int32.Parse(field_num_s.ToString());

                if (!_changes.ContainsKey(field_num))
                {
                    _changes.Add(field_num, e.ChangedItem.Value);
                }
                else
                {
                    _changes[field_num] = e.ChangedItem.Value;
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
            }
        }
        /// <summary>
        /// Disposes the designer's components container, when it exists, before the base disposal.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UC_Settings));
            this.propertyGridEx1 = new PropertyGridEx.PropertyGridEx();
            this.SuspendLayout();
            // 
            // propertyGridEx1
            // 
            this.propertyGridEx1.DocCommentDescription.AutoEllipsis = true;
            this.propertyGridEx1.DocCommentDescription.Cursor = System.Windows.Forms.Cursors.Default;
            this.propertyGridEx1.DocCommentDescription.Location = new System.Drawing.Point(3, 18);
            this.propertyGridEx1.DocCommentDescription.Name = "";
            this.propertyGridEx1.DocCommentDescription.Size = new System.Drawing.Size(662, 37);
            this.propertyGridEx1.DocCommentDescription.TabIndex = 1;
            this.propertyGridEx1.DocCommentImage = null;
            this.propertyGridEx1.DocCommentTitle.Cursor = System.Windows.Forms.Cursors.Default;
            this.propertyGridEx1.DocCommentTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.propertyGridEx1.DocCommentTitle.Location = new System.Drawing.Point(3, 3);
            this.propertyGridEx1.DocCommentTitle.Name = "";
            this.propertyGridEx1.DocCommentTitle.Size = new System.Drawing.Size(662, 15);
            this.propertyGridEx1.DocCommentTitle.TabIndex = 0;
            this.propertyGridEx1.DocCommentTitle.UseMnemonic = false;
            this.propertyGridEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridEx1.Location = new System.Drawing.Point(0, 0);
            this.propertyGridEx1.Name = "propertyGridEx1";
            this.propertyGridEx1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGridEx1.SelectedObject = ((object)(resources.GetObject("propertyGridEx1.SelectedObject")));
            this.propertyGridEx1.ShowCustomProperties = true;
            this.propertyGridEx1.Size = new System.Drawing.Size(668, 450);
            this.propertyGridEx1.TabIndex = 1;
            this.propertyGridEx1.ToolStrip.AccessibleName = "ToolBar";
            this.propertyGridEx1.ToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.propertyGridEx1.ToolStrip.AllowMerge = false;
            this.propertyGridEx1.ToolStrip.AutoSize = false;
            this.propertyGridEx1.ToolStrip.CanOverflow = false;
            this.propertyGridEx1.ToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.propertyGridEx1.ToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.propertyGridEx1.ToolStrip.Location = new System.Drawing.Point(0, 1);
            this.propertyGridEx1.ToolStrip.Name = "";
            this.propertyGridEx1.ToolStrip.Padding = new System.Windows.Forms.Padding(2, 0, 1, 0);
            this.propertyGridEx1.ToolStrip.Size = new System.Drawing.Size(668, 25);
            this.propertyGridEx1.ToolStrip.TabIndex = 1;
            this.propertyGridEx1.ToolStrip.TabStop = true;
            this.propertyGridEx1.ToolStrip.Text = "PropertyGridToolBar";
            this.propertyGridEx1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridEx1_PropertyValueChanged);
            // 
            // UC_Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.propertyGridEx1);
            this.Name = "UC_Settings";
            this.Size = new System.Drawing.Size(668, 450);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
