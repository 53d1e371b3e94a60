/*
 * Builds a stock-transfer summary report on the shared report base, with two radio groups that
 * choose how items are grouped and which transfer direction is shown. Both groups go through
 * radio_CheckedChanged. A grouping choice records is_type, reloads the report object, hides the
 * columns that grouping leaves out, then re-applies the stored direction. A direction choice only
 * changes column widths, header texts and the row filter. GetQueryData and InitQuery pass is_type
 * to the query under the key "type".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
    public class w_repo_moveacc : w_basic_zgreport
    {
        /// <summary>
        /// Last grouping value that reached the reload path; "类别" and "厂商" hide columns, while "商品"
        /// hides none.
        /// </summary>
        public string is_type = string.Empty;//保存用户选择的查询方式
        /// <summary>
        /// Kept apart from is_type so a grouping reload can restore the direction afterwards;
        /// starts as "全部", the default button.
        /// </summary>
        private string is_direction = "全部";//保存用户选择的调拨方式

		public w_repo_moveacc()
		{
		}

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            //查询方式
            GroupBox myGro = CreateHRedioBox("类别,厂商,商品", "商品", 10, "");
            this.panel1.Controls.Add(myGro);
            // Sits to the right of QuickBox and is centred vertically in panel1.
            myGro.Location = new System.Drawing.Point(QuickBox.Right + 20, (panel1.Height - myGro.Height) / 2);
            myGro.Text = "查询方式";

            //调拨方式
            GroupBox myGro1 = CreateHRedioBox("全部,调出,调入", "全部", 10, "");
            this.panel1.Controls.Add(myGro1);
            myGro1.Location = new System.Drawing.Point(myGro.Right + 20, (panel1.Height - myGro.Height) / 2);
            myGro1.Text = "调拨方式";
        }
        public override void ue_initializtion()
        {
            is_query_window = "dw_repo_moveacc_query";			//	查询条件窗口
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_moveacc";     //汇总	
            // A string sender skips the RadioButton checks; "商品" matches no case, so ls_hzdws
            // stays empty, nothing is hidden and is_type becomes "商品".
            radio_CheckedChanged("商品", null);
        }

        //点击事件
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string isType = string.Empty;//查询条件
            string ls_qzfs = string.Empty;
            string ls_dws = string.Empty;
            string ls_dwsnew = string.Empty;
            string ls_hzdws = string.Empty;
            string filter = string.Empty;
            string ls_type = string.Empty;
            // Accepts either a plain string (from ue_initializtion and the call at the end) or a
            // RadioButton whose Tag holds the choice.
            if (sender != null && sender is string)
            {
                isType = sender as string;
            }
            else
            {
                // An unchecked button returns at once, so only a button that has become checked
                // goes on.
                if (!(sender as RadioButton).Checked) return;
                isType = (sender as RadioButton).Tag.ToString();
            }
            // Direction choices are remembered before the switch returns, so the reload further
            // down can re-apply them.
            if (isType == "调入" || isType == "调出" || isType == "全部") is_direction = isType;
            switch (isType)
            {
                case "类别":
                    ls_hzdws = "provider,code,barcode,name,spec,unit";
                    break;
                case "厂商":
                    ls_hzdws = "sort,code,barcode,name,spec,unit";
                    break;
                case "调入":
                    // Rows whose ex_organ is another organ are transfers into this organ; export
                    // gets width 0 to hide it and import is shown at 727.
                    filter = "ex_organ<>'" + SYS.organ_code + "'";
                    dw_report.SetRedrawOff();
                    dw_report.Modify("export.width=0");
                    dw_report.Modify("import.width=727");
                    dw_report.Modify("amount_t.text='调入数量'");
                    dw_report.Modify("sum_cost_t.text='调入成本'");
                    dw_report.Modify("sum_sell_t.text='调入金额'");
                    dw_report.SetFilter(filter);
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    return;
                case "调出":
                    filter = "ex_organ='" + SYS.organ_code + "'";
                    dw_report.SetRedrawOff();
                    dw_report.Modify("export.width=727");
                    dw_report.Modify("import.width=0");
                    dw_report.Modify("amount_t.text='调出数量'");
                    dw_report.Modify("sum_cost_t.text='调出成本'");
                    dw_report.Modify("sum_sell_t.text='调出金额'");
                    dw_report.SetFilter(filter);
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    return;
                case "全部":
                    // An empty filter removes any direction filter, and both columns are shown at
                    // 727.
                    filter = string.Empty;
                    dw_report.SetRedrawOff();
                    dw_report.Modify("export.width=727");
                    dw_report.Modify("import.width=727");
                    dw_report.Modify("amount_t.text='调拨数量'");
                    dw_report.Modify("sum_cost_t.text='调拨成本'");
                    dw_report.Modify("sum_sell_t.text='调拨金额'");
                    dw_report.SetFilter(filter);
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    return;
                default:
                    break;
            }
            // Only grouping choices reach here, because every direction case returned above.
            is_type = isType;
            ls_type = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            // Clearing and re-setting the object rebuilds the report from its definition, so
            // columns hidden by an earlier grouping show again before the new set is hidden.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_type;

            ls_qzfs = ls_qzfs == string.Empty ? string.Empty : ",compute_1," + ls_qzfs + ",";
            // Commas on both ends let IndexOf match whole names: for "类别" the list is
            // ",provider,code,barcode,name,spec,unit,", so column code matches ",code," but sort
            // does not and stays visible.
            ls_hzdws = ls_hzdws == string.Empty ? string.Empty : "," + ls_hzdws + ",";

            foreach (DataWindowColumn a in dw_report.dwColumn)
            {
                if (a.Visible)
                {
                    if (ls_qzfs != string.Empty && ls_qzfs.IndexOf("," + a.ColumnName + ",") < 0)
                    {
                        ls_dwsnew = a.ColumnName + ".visible=0";
                        dw_report.Modify(ls_dwsnew);
                    }
                    if (ls_hzdws.IndexOf("," + a.ColumnName + ",") >= 0)
                    {
                        ls_dwsnew = a.ColumnName + ".visible=0";
                        dw_report.Modify(ls_dwsnew);
                    }

                }
            }

            DataWindowChildLoadInfo("local");
            // InsertRow(0) appends one empty row after the load.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
            // The reload clears the direction filter and widths, so the chosen direction is applied again.
            radio_CheckedChanged(is_direction, null);
        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            // The base builds the dictionary first, and the grouping is then stored under "type",
            // replacing any value already there.
            qs = base.GetQueryData(qs, QueryWindow);
            qs["type"] = is_type;
            return qs;
        }

        public override void InitQuery(g.xdic qs)
        {
            base.InitQuery(qs);
            // A null dictionary is still passed to the base but is not written to here.
            if (qs != null)
            {
                qs["type"] = is_type;
            }
        }

        //刷新
        public override bool ue_refresh()
        {
            // The base result is ignored; the delete menu item is enabled and true is returned
            // every time.
            base.ue_refresh();
            ue_setMenu("m_delete", "enabled", "true");
            return true;

        }
    }
}
