/*
 * Sales report window over dw_repo_sale with six grouping modes chosen from a radio group.
 * radio_CheckedChanged reloads the DataWindow and, out of five grouping columns, leaves visible
 * only those named for the mode before reloading child data. The chosen mode text is stored in
 * is_type. OnLoad applies the default "商场每日" after the base load.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
namespace Jalmevik.Forest.Tiger
{
using System;
    internal class w_repo_sale
		: Jalmevik.Forest.Tiger.w_basic_zgreport
	{
		public string is_type="商场每日";
		public w_repo_sale()
		{
		}
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The input box, QuickBox and its label are hidden, and the group is placed at a fixed
            // x of 50 instead of beside QuickBox.
            this.txtInput.Visible = false;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox group = CreateHRedioBox("商场每日,门店汇总,门店每日,部门汇总,供应商,类别",
                "商场每日", 10, "");
            this.panel1.Controls.Add(group);
            group.Location = new Point(50, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";

        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sends the mode text as sender so the string branch applies the default layout.
            radio_CheckedChanged(is_type, null);
        }
		public override void ue_initializtion()
		{
			// Base initialization runs first, and DSTable, the query window and the DataWindow
			// object are set afterwards.
			base.ue_initializtion();
			this.DSTable = "commodity";
			this.is_query_window = "dw_repo_sale_query";
            dw_report.DataWindowObject = "dw_repo_sale";
        }

		public override void  radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_radio_checked = string.Empty, ls_visible_column = string.Empty, ls_dt_visible = string.Empty, ls_dw_object = string.Empty;
            if (sender is string)
            {
                ls_radio_checked = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                ls_radio_checked = (sender as RadioButton).Tag.ToString();
            }
			this.dw_report.SetRedrawOff();
			// Reassigning the current object reloads its layout, undoing the hiding done for the
			// previous mode before the new mode is applied.
			ls_dw_object = this.dw_report.DataWindowObject;
			this.dw_report.DataWindowObject = string.Empty;
			this.dw_report.DataWindowObject = ls_dw_object;
			this.dw_report.Reset();

            // The five grouping columns. Each mode keeps a subset visible and every other one is
            // hidden.
            ls_visible_column = "busdate,organ,depart,provider,sort";
            // is_type takes the incoming text even if it matches none of the cases below.
            is_type = ls_radio_checked;
			switch (ls_radio_checked)
			{
				case "商场每日":
                    ls_dt_visible = "busdate";
					break;
				case "门店汇总":
                    ls_dt_visible = "organ";
					break;
				case "门店每日":
                    ls_dt_visible = "busdate,organ";
					break;
				case "部门汇总":
                    ls_dt_visible = "depart";
					break;
				case "供应商":
                    ls_dt_visible = "provider";
					break;
				case "类别":
                    ls_dt_visible = "sort";
					break;
			}

			string[] ls_items = ls_visible_column.Split(',');
			foreach (string ls_item in ls_items)
			{
				if (ls_item == string.Empty)
				{
					continue;
				}
				// IndexOf is a substring test on the keep list. For example, with "门店每日" the keep
				// list is "busdate,organ", so depart, provider and sort get visible=0. With no
				// matching case the keep list is empty and all five are hidden.
				if (ls_dt_visible.IndexOf(ls_item) < 0)
					dw_report.Modify(ls_item + ".visible=0");
			}

            // Child data is loaded after the columns are set, while redraw is still off.
            DataWindowChildLoadInfo(null, dw_report, "", "local", "NO", "no");

			this.dw_report.SetRedrawOn();
		}
	}
}
