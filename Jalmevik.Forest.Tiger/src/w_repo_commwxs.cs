/*
 * Lists commodities without sales, reusing the spbdx layout under a new title. Two radio groups
 * narrow the list on the client: stock (all, with stock, without stock) and nature (all,
 * self-operated, joint operation). Each group writes its own filter fragment, and uf_Filter joins
 * them. The filter is reapplied after every retrieve, so the choice carries over to a new query.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik;
using g;

namespace Jalmevik.Forest.Tiger
{
    public class w_repo_commwxs : w_basic_zgreport
    {
        public string is_Filter1 = string.Empty;
        public string is_Filter2 = string.Empty;
        public w_repo_commwxs()
        {
            // Right-click menu entries for this report, with separator entries written as -.
            dw_report.RightMenu = "复制,查找,-,升序,降序,-,删除,导出,-,查看资料,显示库存,商品台帐,-,商品撤柜,商品清退,";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox groupbox1 = CreateHRedioBox("全部,有库存,无库存", "全部", 10);
            panel1.Controls.Add(groupbox1);
            groupbox1.Location = new System.Drawing.Point(QuickBox.Right + 20, (panel1.Height - groupbox1.Height) / 2);
            groupbox1.Text = "商品范围";
            GroupBox groupbox2 = CreateHRedioBox("全部商品,自营,联营", "全部商品", 5, "gbox3");
            panel1.Controls.Add(groupbox2);
            groupbox2.Location = new System.Drawing.Point(groupbox1.Right + 20, (panel1.Height - groupbox2.Height) / 2);
            groupbox2.Text = "商品性质";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_commwxs_query";
            //组合datawindow
            dw_report.DataWindowObject = "dw_repo_spbdx";
            dw_report.Modify("t_3.text='无销售商品统计'");
        }
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // The date range is removed from the default query, and days defaults to 999 only when
            // it has no value.
            qs.Remove("startdate");
            qs.Remove("enddate");
            qs["days"] = qs["days"]??999;
        }
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            // Redraw is forced to YES whatever the caller passed; the filter is then reapplied to
            // the new rows.
            if (!base.ue_retrieveend(zgpipe, as_currentid,"YES")) return false;

            uf_Filter();
            return true;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string selectName;
            if (!(sender as RadioButton).Checked) return;
            selectName = (sender as RadioButton).Text;
            // Captions are distinct across both groups, so each caption changes only its own
            // group's fragment.
            switch (selectName)
            {
                case "全部":
                    is_Filter1 = string.Empty;
                    break;
                case "有库存":
                    is_Filter1 = " and amount > 0 ";
                    break;
                case "无库存":
                    // Without stock also covers rows whose amount is null.
                    is_Filter1 = " and (amount<=0 or isnull(amount)) ";
                    break;
                case "全部商品":
                    is_Filter2 = string.Empty;
                    break;
                case "自营":
                    is_Filter2 = " and (nature not like '联营%') ";
                    break;
                case "联营":
                    is_Filter2 = " and (nature like '联营%') ";
                    break;
            }
            dw_report.SetRedrawOff();
            uf_Filter();
            dw_report.SetRedrawOn();
       }
        public void uf_Filter()
        {
            string filter = string.Empty;
            filter = is_Filter1 + is_Filter2;
            // Fragments start with and, so 1=1 makes the expression valid: 有库存 with 联营 gives " 1=1
            // and amount > 0  and (nature like '联营%') ". Both all-options give an empty filter,
            // which clears it.
            if (filter != string.Empty) filter = " 1=1 " + filter;
            dw_report.SetFilter(filter);
            dw_report.Filter();
        }

        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            dw_report.SetRedrawOff();
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
            return true;
        }
        /// <summary>
        /// Returns qs unchanged without calling the base implementation; it only makes sure jquery
        /// exists.
        /// </summary>
        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            double li_days = 0;
            if (jquery == null) jquery = new xdic();
            li_days = jquery["days"] == null ? 9999 : jquery.GetDouble("days");

            return qs;
        }
    }
}
