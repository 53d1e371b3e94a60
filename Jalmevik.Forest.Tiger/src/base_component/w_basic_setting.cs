/*
 * Shows the caller's settings rows in an editable grid inside a modal dialog and hands the edited
 * rows back through Tag. The constructor builds the grid once and docks it in panel1. OnLoad binds
 * the grid to the library list and object name, registers it in dwctrls and then fills it from
 * Tag. OK writes every row back to Tag before closing. Cancel closes and leaves Tag as the caller
 * passed it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using g;

namespace Jalmevik.Forest.Tiger.base_component
{
    /// <summary>
    /// Settings dialog. The caller passes the rows to show in Tag. On OK, Tag is replaced with
    /// every row exported as a List&lt;xdic&gt;. The caller must set DataWindowObject before the
    /// form loads.
    /// </summary>
    public class w_basic_setting : wpfc_w_response
    {
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel1;
        private Button cmbEnter;
        private Button cmbCancel;
        public n_dwobject dw_1 = null;
        public string DataWindowObject = string.Empty;

        private System.ComponentModel.IContainer components = null;

        public w_basic_setting()
        {
            InitializeComponent();
            if (dw_1 == null)
            {
                dw_1 = new n_dwobject();
                this.panel1.Controls.Add(dw_1);
                // The grid fills panel1, which keeps its designer size, so resizing the form does
                // not resize the grid.
                dw_1.Dock = DockStyle.Fill;
                dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;
            }
            cmbEnter.Click += new EventHandler(cmbEnter_Click);
            cmbCancel.Click += new EventHandler(cmbCancel_Click);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The library list and the object must be assigned before the child load and the
            // import. Otherwise the grid has no columns to fill.
            this.dw_1.LibraryList = this.is_LibraryList;
            this.dw_1.DataWindowObject = this.DataWindowObject;
            dwctrls.Add(dw_1);
            DataWindowChildLoadInfo(null, "", "", "local", "NO", "no"); 

            // Redraw stays off during Reset and the import, so the grid repaints once instead of
            // once per row.
            dw_1.SetRedrawOff();
            // Reset empties the grid so that it ends up holding only the rows imported from Tag.
            dw_1.Reset();

            dw_1.ImportJson(this.Tag);

            dw_1.SetRedrawOn();
        }
        private void cmbEnter_Click(object sender, EventArgs e)
        {
            // Rows 1 through RowCount means every row is exported, including rows added during
            // editing.
            this.Tag = dw_1.ExportJson(1, dw_1.RowCount);
            // Tag is set before DialogResult, so a caller of ShowDialog can read the exported rows
            // as soon as the dialog returns.
            this.DialogResult = DialogResult.OK;
        }
        private void cmbCancel_Click(object sender, EventArgs e)
        {
            // Tag is not touched here, so the caller still holds the rows it passed in.
            this.DialogResult = DialogResult.Cancel;
        }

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
        /// OK docks right in the left half and Cancel docks left in the right half, which keeps the
        /// two buttons together near the middle.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cmbEnter = new System.Windows.Forms.Button();
            this.cmbCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(5, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(446, 325);
            this.panel1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.cmbEnter, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cmbCancel, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 344);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(458, 41);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // cmbEnter
            // 
            this.cmbEnter.Dock = System.Windows.Forms.DockStyle.Right;
            this.cmbEnter.Location = new System.Drawing.Point(144, 3);
            this.cmbEnter.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new System.Drawing.Size(75, 35);
            this.cmbEnter.TabIndex = 0;
            this.cmbEnter.Text = "(&Y)确定";
            this.cmbEnter.UseVisualStyleBackColor = true;
            // 
            // cmbCancel
            // 
            this.cmbCancel.Dock = System.Windows.Forms.DockStyle.Left;
            this.cmbCancel.Location = new System.Drawing.Point(239, 3);
            this.cmbCancel.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.cmbCancel.Name = "cmbCancel";
            this.cmbCancel.Size = new System.Drawing.Size(75, 35);
            this.cmbCancel.TabIndex = 1;
            this.cmbCancel.Text = "(&C)取消";
            this.cmbCancel.UseVisualStyleBackColor = true;
            // 
            // w_basic_setting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(458, 395);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Name = "w_basic_setting";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.Text = "系统设置";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
