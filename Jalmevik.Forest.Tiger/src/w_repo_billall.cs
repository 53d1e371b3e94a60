/*
 * A bill summary report over `billdata_fath` and `billdata_chi`. The top panel holds two radio
 * groups that share one handler: one swaps the DataWindow between detail, per-operator and summary
 * views, the other picks a bill-type filter. The handler stores the bill-type expression in
 * `ls_Filter1`. `uf_Filter` applies it as a client-side filter, and `ue_retrieveend` reapplies it
 * after each retrieve, so the chosen type survives new queries. `AddCondition` builds the SQL
 * fragments for the query items.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;
using System.ServiceProcess;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_billall : w_basic_zgreport
    {
        /// <summary>
        /// Holds the current bill-type filter expression. It is empty until a type is chosen, and a
        /// single space stands for all bills.
        /// </summary>
        public string ls_Filter1 = string.Empty;
        public w_repo_billall()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox gb = CreateHRedioBox("明细,操作员,汇总", "明细", 10, "");
            this.panel1.Controls.Add(gb);
            gb.Location = new Point(16, (this.panel1.Height - gb.Height) / 2);
            gb.Text = "票据选择";
            // `radio_CheckedChanged` switches on each button's `Tag` text, so option names here
            // must match its case labels.
            GroupBox gb1 = CreateHRedioBox("所有票据,验收单,退货单,成本调整单,赠品入库单,赠品出库单,调拨单,库存修正单,报损单,报溢单,内部领用单,批发出库单,批发退货单", "所有票据", 10, "");
            this.panel1.Controls.Add(gb1);
            gb1.Location = new Point(gb.Right + 16, (this.panel1.Height - gb1.Height) / 2);
            gb1.Text = "票据选择";
        }

        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            is_query_window = "dw_bill_treasurer_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_billall";
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_wherestr = string.Empty;
            string ls_str = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_wherestr;
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "id":
                    ls_wherestr = string.Format(" and billdata_fath.id like '{0}%' ", ls_sqlvalue);
                    break;
                case "code":
                    ls_wherestr = string.Format(" and billdata_chi.code like '{0}%' ", ls_sqlvalue);
                    break;
                case "name":
                    ls_wherestr = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_sqlvalue);
                    break;
                case "sort":
                    ls_wherestr = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_sqlvalue);
                    break;
                case "provider":
                    ls_wherestr = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", ls_sqlvalue);
                    break;
                case "operator":
                case "verifier":
                    // The item name, `operator` or `verifier`, becomes the column name.
                    ls_wherestr = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_sqlvalue, ls_item);
                    break;
                case "remark":
                    ls_wherestr = string.Format(" and billdata_fath.remark like '%{0}%'", ls_sqlvalue, FathTable);
                    break;
                case "busdate1":
                    ls_wherestr = string.Format(" and billdata_fath.busdate>='{0}' ", ls_sqlvalue);
                    break;
                case "recdate1":
                    ls_wherestr = string.Format(" and billdata_fath.recdate>='{0}' ", ls_sqlvalue);
                    break;
                case "busdate2":
                    ls_wherestr = string.Format(" and billdata_fath.busdate<='{0}' ", ls_sqlvalue);
                    break;
                case "recdate2":
                    // The end receive date uses "less than the next day", so times later on that
                    // day are still included. The end business date at 457 uses `<=` instead.
                    ls_wherestr = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_sqlvalue);
                    break;
                case "depart":
                    // Matches bills whose import or export department starts with the value.
                    ls_wherestr = string.Format(" and (billdata_fath.import like '{0}%' or billdata_fath.export like '{0}%') ", ls_sqlvalue);
                    break;
                default:
                    ls_wherestr = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_wherestr;
        }


        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            string dw = "dw_repo_billall";
            // The button being unchecked also raises the event and is ignored here, so each change
            // is handled once.
            if (!(sender as RadioButton).Checked) return;
            this.dw_report.SetRedrawOff();
            ls_type = (sender as RadioButton).Tag.ToString();
            switch (ls_type)
            {
                case "所有票据":
                    ls_Filter1 = " ";
                    break;
                case "验收单":
                    ls_Filter1 = " bill_type in ('商品验收单','通讯类验收单','联营商品验收单','商品验收入库通知单') ";
                    break;
                case "退货单":
                    ls_Filter1 = " bill_type in ('商品退货单','联营商品退货单') ";
                    break;
                case "调拨单":
                    ls_Filter1 = " bill_type in ('商品调拨单','商品移库单','商品配送单','商品退库单') ";
                    break;
                case "批发出库单":
                    ls_Filter1 = " bill_type in ('批发出库单') ";
                    break;
                case "赠品出库单":
                    ls_Filter1 = " bill_type in ('赠品出库单') ";
                    break;
                case "批发退货单":
                    ls_Filter1 = " bill_type in ('批发退货单') ";
                    break;
                case "汇总":
                    dw = "dw_repo_billall_hz";
                    break;
                case "操作员":
                    dw = "dw_repo_billall_oper";
                    break;
                case "明细":
                    break;
                default:
                    // Other bill types filter by their option text as a substring. For example,
                    // "报损单" gives `bill_type like '%报损单%'`.
                    ls_Filter1 = string.Format(" bill_type like '%{0}%' ", ls_type);
                    break;
            }
            // View choices leave `ls_Filter1` unchanged, so the current bill-type filter is
            // reapplied to the new view below.
            if (ls_type == "操作员" || ls_type == "明细" || ls_type == "汇总")
            {
                // The DataWindow is swapped, restyled and its child data reloaded only when the
                // view actually changes.
                if (this.dw_report.DataWindowObject != dw)
                {
                    this.dw_report.DataWindowObject = dw;
                    SetControlStyle(dw_report, "NO");
                    this.DataWindowChildLoadInfo("local");
                }
            }
            // Skipped while no bill type has been chosen yet.
            if (ls_Filter1 != string.Empty) uf_Filter();
            this.dw_report.SetRedrawOn();
        }
        public virtual void uf_Filter()
        {
            string ls_Filter = string.Empty;
            if (ls_Filter1 != string.Empty) ls_Filter = ls_Filter1;
            this.dw_report.SetRedrawOff();
            // A single-space filter trims to an empty string, which clears the filter and shows
            // all rows.
            this.dw_report.SetFilter(ls_Filter.Trim());
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
        }
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            // The base result is ignored, and the method always reports success.
            base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            dw_report.Modify("datawindow.Readonly='no'");
            // Reapplies the chosen bill-type filter to the newly retrieved rows.
            uf_Filter();
            return true;
        }

    }
}
