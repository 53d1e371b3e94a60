/*
 * Report window over the dw_repo_receiver_supply DataWindow with three query modes. SetFormLayout
 * adds a radio group for the modes, and radio_CheckedChanged reloads the DataWindow and shapes its
 * trailer and columns for the chosen mode. That mode is kept in is_type, and GetQueryData adds it
 * to the query values under "type". OnLoad applies the default mode "充值明细" once the base load has
 * finished.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
using g;
namespace Jalmevik.Forest.Tiger
{
using System;
    internal class w_repo_receiver_supply
		: Jalmevik.Forest.Tiger.w_basic_zgreport
	{

		/// <summary>
		/// Current mode. It starts at the radio group's default and changes only when a case in
		/// radio_CheckedChanged matches.
		/// </summary>
		public string is_type="充值明细";
		public string Items=string.Empty;
		public w_repo_receiver_supply()
		{
		}

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox group = CreateHRedioBox("按收银员统计,充值明细,按日期统计",
                "充值明细", 10, "");
            this.panel1.Controls.Add(group);
            // Places the group 20 pixels to the right of QuickBox and centres it vertically in
            // panel1.
            group.Location = new Point(QuickBox.Right+20, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Passing the mode text as sender takes the handler's string branch, so the default
            // layout is applied without a RadioButton.
            radio_CheckedChanged(is_type, null);
        }

		public override void ue_initializtion()
		{
			this.is_query_window = "dw_repo_receiver_query";
			this.dw_report.LibraryList = this.is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_receiver_supply";
			base.ue_initializtion();
			this.DataWindowClearDate = "NO";
		}

		/// <summary>
		/// Accepts either a mode string or a RadioButton whose Tag holds the mode. An unchecked
		/// button returns early, so the event raised by the button being cleared does nothing.
		/// </summary>
		public override void  radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_radio_checked = string.Empty, ls_visible_column = string.Empty;
            if (sender  is string)
            {
                ls_radio_checked = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                ls_radio_checked = (sender as RadioButton).Tag.ToString();
                if (!(sender as RadioButton).Checked) return;
            }
			this.dw_report.SetRedrawOff();
			// Resetting, then clearing and reassigning DataWindowObject, reloads the layout, so
			// each mode starts from the object's own settings rather than from the previous mode's
			// changes.
			this.dw_report.Reset();
			this.dw_report.DataWindowObject = "";
			this.dw_report.DataWindowObject = "dw_repo_receiver_supply";

			switch (ls_radio_checked)
			{
				case "按收银员统计":
					this.is_type = "按收银员统计";
					// Trailer band 1 is collapsed in both summary modes and set to height 92 only
					// in "充值明细".
					dw_report.Modify("DataWindow.Trailer.1.Height='0'");
					ls_visible_column = "busdate,selldate,card_face,vip_name,mobile,sum_price";
					break;
				case "按日期统计":
					this.is_type = "按日期统计";
					dw_report.Modify("DataWindow.Trailer.1.Height='0'");
					ls_visible_column = "selldate,code,name,card_face,vip_name,mobile,sum_price";
					break;
				case "充值明细":
					this.is_type = "充值明细";
					dw_report.Modify("DataWindow.Trailer.1.Height=92");
					ls_visible_column = "busdate,sum_cash,sum_credit,sum_alipay,sum_wzf,sum_yzf,sum_other,recnum,sum_all";
					break;
			}

			// Each listed entry gets visible=0, so the list names the columns hidden in that mode.
			// Empty entries are skipped, and a failing Modify is swallowed so the remaining
			// entries still run. If no case matched, the list is empty and nothing is hidden.
			string[] ls_items = ls_visible_column.Split(',');
			foreach (string ls_item in ls_items)
			{
				if (ls_item == string.Empty)
				{
					continue;
				}
				try
				{
					dw_report.Modify(ls_item + ".visible=0");
				}
				catch
				{
				}
			}
			// Adds one empty row to the freshly reset DataWindow before redraw resumes.
			this.dw_report.InsertRow(0);
			this.dw_report.SetRedrawOn();
		}

		public override xdic GetQueryData(xdic qs, string QueryWindow = "")
		{
			// The base builds the query values first, then the current mode is added under "type".
			qs = base.GetQueryData(qs, QueryWindow);
			qs["type"] = is_type;
			return qs;
		}
	}
}
