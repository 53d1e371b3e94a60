/*
 * Builds a cost-adjustment report over the account table with two radio groups: one picks the
 * layout (detail, by commodity, by bill or by supplier) and the other picks the bill type. A
 * layout choice reloads the DataWindow and hides the columns listed for that layout. A bill-type
 * choice only records the type and hides all rows currently shown. GetQueryData sends both choices
 * to the server as "type" and "bill_type", so the next query returns data that matches them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Linq;
using Jalmevik.Forest;

using Sybase.DataWindow;




namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_costadjust 的摘要说明
    /// </summary>
    internal class w_repo_costadjust : w_basic_zgreport
    {

        public string is_type = "明细";
        /// <summary>
        /// Once the "全部" button is clicked, this becomes both bill types joined by a comma; before
        /// any click the initial value is passed unchanged.
        /// </summary>
        public string is_bill_type = "全部";

        private GroupBox gbox2 = null;

        public w_repo_costadjust()
        {


        }

        public override void ue_initializtion()
        {
            DSTable = "account";  //数据表名

            is_query_window = "dw_repo_reced_query";

            base.ue_initializtion();

            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_costadjust";
        }

        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.txtInput.Visible = false;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox gbox = CreateHRedioBox("明细,商品汇总,票据汇总,供应商汇总", "明细", 10, "");
            this.panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(50, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";

            // Placed to the right of the first group, at the same top edge.
            this.gbox2 = CreateHRedioBox("全部,进货成本调整,销售成本调整", "全部", 10, "");
            this.panel1.Controls.Add(this.gbox2);
            this.gbox2.Left = gbox.Right +20;
            this.gbox2.Text = "票据类型";
            this.gbox2.Top = gbox.Top;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string str = string.Empty;
            string dataobject = string.Empty;
            string ls_include = string.Empty;
            if (sender is string)
            {
                str = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                // Switches on the button's Tag rather than its Text.
                str = (sender as RadioButton).Tag.ToString();
            }
            dw_report.SetRedrawOff();
            dataobject = dw_report.DataWindowObject;
            switch (str)
            {
                case "明细":
                    // Each list in this switch names the columns to hide, not the columns to show.
                    ls_include = "operator,verifier,recdate,ver_date,billnum";
                    break;
                case "商品汇总":
                    ls_include = "billid,operator,verifier,recdate,ver_date,busdate,acceptid,billnum,costprice,cost_new,compute_3";
                    break;
                case "票据汇总":
                    ls_include = "depart,code,main_barcode,name,spec,unit,acceptid,price,sort,jyfs,billnum,costprice,cost_new,compute_3";
                    break;
                case "供应商汇总":
                    ls_include = "busdate,depart,billid,code,main_barcode,name,spec,unit,acceptid,price,jyfs,sort,operator,verifier,recdate,ver_date,costprice,cost_new,compute_3";
                    // The supplier layout also moves the provider column to x=900.
                    dw_report.Modify("provider.x=900");
                    break;
                case "全部":
                    is_bill_type = "进货成本调整,销售成本调整";
                    break;
                case "进货成本调整":
                case "销售成本调整":
                    is_bill_type = str; 
                    break;
            }

            // This is a substring test on the layout names. Neither bill-type text occurs in the
            // string, so bill-type buttons fall through to the else branch.
            if ("明细,商品汇总,票据汇总,供应商汇总,".Contains(str))
            {
                is_type = str;
                dw_report.DataWindowObject = string.Empty;
                dw_report.DataWindowObject = dataobject;
                // Commas around the list let the search below match whole column names only.
                ls_include = ls_include == string.Empty ? string.Empty : "," + ls_include + ",";
                foreach (DataWindowColumn dwc in dw_report.dwColumn)
                {
                    // Columns that are already hidden in the freshly reloaded definition are
                    // skipped.
                    if (!dwc.Visible)
                    {
                        continue;
                    }
                    if (ls_include.IndexOf("," + dwc.ColumnName + ",") >= 0)
                    {
                        str = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(str);
                        continue;
                    }
                }
            }
            else
            {
                // The filter is never true, so every row is hidden until a new query brings data
                // for the chosen bill type.
                dw_report.SetFilter("1<>1");
                dw_report.Filter();
            }
            // Applied after either branch, so the report is always left read-only.
            dw_report.Modify("datawindow.Readonly='yes'");

            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // If the base returns null, a new dictionary is used so both keys are always set.
            if (qs == null) qs = new g.xdic();

            qs["bill_type"] = this.is_bill_type;
            qs["type"] = this.is_type;
            return qs;
        }
    }
}
