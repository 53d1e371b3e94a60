/*
 * Report window over the dw_repo_receiver_sycl DataWindow, laid out like the other receiver
 * reports, with three query modes. A radio group drives radio_CheckedChanged, which reloads the
 * DataWindow, sets the trailer and hides the columns listed for the mode. The mode kept in is_type
 * is written as "type" into the query values, both in GetQueryData and in ModifyDefaultQueryData.
 * OnLoad applies the default "存零明细" after the base load.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
using g;
namespace Jalmevik.Forest.Tiger
{
using System;
    internal class w_repo_receiver_sycl
		: Jalmevik.Forest.Tiger.w_basic_zgreport
	{

		/// <summary>
		/// Mode shared by the radio handler and both query-data overrides.
		/// </summary>
		public string is_type="存零明细";
		public string Items=string.Empty;
		public w_repo_receiver_sycl()
		{
		}



        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox group = CreateHRedioBox("按收银员统计,存零明细,按日期统计",
                "存零明细", 10, "");
            this.panel1.Controls.Add(group);
            group.Location = new Point(QuickBox.Right+20, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A string sender takes the handler's non-RadioButton branch, so the default mode is
            // applied on load.
            radio_CheckedChanged(is_type, null);
        }
		public override void ue_initializtion()
		{
			this.is_query_window = "dw_repo_receiver_query";
			this.dw_report.LibraryList = this.is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_receiver_sycl";
			base.ue_initializtion();
			this.DataWindowClearDate= "NO";
		}

		public override void  radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_radio_checked = string.Empty, ls_visible_column = string.Empty;
            if (sender is string)
            {
                ls_radio_checked = sender as string;
            }
            else
            {
                // An unchecked RadioButton returns, so only the newly checked button reshapes the
                // report; its Tag carries the mode text.
                if (!(sender as RadioButton).Checked) return;
                ls_radio_checked = (sender as RadioButton).Tag.ToString();
                if (!(sender as RadioButton).Checked) return;
            }
			this.dw_report.SetRedrawOff();
			// Reassigning the object after clearing it reloads the layout, so hiding done for an
			// earlier mode does not carry over.
			this.dw_report.Reset();
			this.dw_report.DataWindowObject = "";
			this.dw_report.DataWindowObject = "dw_repo_receiver_sycl";

			switch (ls_radio_checked)
			{
                case "按收银员统计":
                    this.is_type = "按收银员统计";
                    dw_report.Modify("busdate.visible=0");
                    dw_report.Modify("DataWindow.Trailer.1.Height='0'");
                    ls_visible_column = "busdate,selldate,card_face,vip_name,mobile,sum_price," +
                    "sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_dzq,sum_xyk,sum_ptzf,sum_other";
                    break;
                case "按日期统计":
                    this.is_type = "按日期统计";
                    // Besides the list below, this mode hides code and name directly. The trailer
                    // is collapsed as in "按收银员统计".
                    dw_report.Modify("code.visible=0");
                    dw_report.Modify("name.visible=0");
                    dw_report.Modify("DataWindow.Trailer.1.Height='0'");
                    ls_visible_column = "selldate,card_face,vip_name,mobile,sum_price," +
                     "sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_dzq,sum_xyk,sum_ptzf,sum_other";
                    break;
                case "存零明细":
                    this.is_type = "存零明细";
                    // Only "存零明细" gives trailer band 1 a height of 92; the other modes set it to
                    // 0.
                    dw_report.Modify("DataWindow.Trailer.1.Height=92");
                    ls_visible_column = "busdate,sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_dzq,sum_xyk,sum_ptzf,sum_other,recnum,sum_all";
                    break;
			}

			// Every non-empty entry is set to visible=0, so these lists name the hidden columns. A
			// Modify that throws is ignored and the loop continues.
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
			// Leaves one empty row after the reset.
			this.dw_report.InsertRow(0);
			this.dw_report.SetRedrawOn();
		}

		public override xdic GetQueryData(xdic qs, string QueryWindow = "")
		{
			qs = base.GetQueryData(qs, QueryWindow);
            // A null result from the base is replaced with an empty xdic so "type" can still be
            // stored.
            if (qs == null) qs = new xdic();
			qs["type"] = is_type;
			return qs;
		}

		public override void ModifyDefaultQueryData(xdic qs)
		{
			// The default query data carries the same "type" key as GetQueryData, so both paths
			// see the current mode.
			base.ModifyDefaultQueryData(qs);
			qs["type"] = is_type;
		}
	}
}
