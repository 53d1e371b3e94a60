/*
 * Shows a stock-check report from the dw_repo_check DataWindow object and can drill into the
 * account entries behind an adjustment figure. CheckQuery refuses a query without a check date.
 * ue_retrieveend writes that date into the header and makes the grid read-only. Double-clicking an
 * adjust_cost or adjust_amou cell merges the current row with the stored query values in jquery
 * and turns them into where clauses on the SQL of dw_repo_spsymx. It then runs that query and
 * passes the result to a w_basic_showdetail dialog.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
	
using System.Windows.Forms;
using Sybase.DataWindow;

using u_infobox = System.u_infobox;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 盈亏明细查询
    /// </summary>
    class w_repo_pdhs : w_basic_zgreport
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public w_repo_pdhs()
        {
            ///设置右键菜单。
            dw_report.RightMenu = "复制,查找,-,升序,降序,-,查询,导出,-,盈亏明细";
        }

        /// <summary>
        /// Hides panel1 and moves the grid to the top. The base layout runs first, and these
        /// settings are applied after it.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
            dw_report.Top = 5;
            
        }

        /// <summary>
        /// 窗口初始化。
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            /// 查询窗口。
            is_query_window = "dw_repo_pdhs_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_check";
            DataWindowClearDate = "NO";
            // When a center is set, both the depart and organ pickers are limited to the current
            // organ. The single {0} placeholder fills branch_id and code with the same
            // SYS.organ_code.
            if (CenterID != string.Empty)
                QueryFilter = string.Format("depart:branch_id='{0}';organ:code='{0}'", SYS.organ_code);
        }


        /// <summary>
        /// Runs the base checks first and stops if they fail. The busdate query value must then
        /// fall on or after 2000-01-01. A missing busdate becomes 1990-01-01 and fails with the
        /// same message as an old date. For example, 1999-12-31 is rejected and 2000-01-01 passes.
        /// </summary>
        public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
        {
            bool lb_Check = false;
           
            lb_Check = base.CheckQuery(ref as_errmsg, qs);
            if (!lb_Check) return false;

            DateTime ld_date = qs["busdate"] == null ? new DateTime(1990, 1, 1) : qs.GetDateTime("busdate");
            if (ld_date < new DateTime(2000, 1, 1))
            {
                as_errmsg = "请选择盘点日期!";
                return false;
            }
            return true;
            
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid="", string as_redraw = "YES")
        {
            DateTime ld_busdate;
            string ls_syntax = string.Empty;

            // The redraw flag is always passed to the base as "YES", whatever as_redraw the caller
            // gave.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES"))
                return false;

            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty)
                return true;

            try
            {
                // Only layouts that contain a t_busdate text get the header. A missing busdate in
                // jquery prints as 2000-01-01.
                if (dw_report.DataWindowObjectExists("t_busdate"))
                {
                    string ls_text = string.Empty;
                    ld_busdate = jquery["busdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("busdate");
                    ls_text = "盘点日期:" + ld_busdate.ToString("yyyy-MM-dd");
                    dw_report.Modify(string.Format("t_busdate.text='{0}'", ls_text));
                }
            }
            catch (Exception cpe)
            {
                // A failure while writing the header is kept in Errmsg but does not fail the
                // retrieval. The grid is still made read-only and true is returned.
                Errmsg = cpe.Message;
            }

            dw_report.Modify("datawindow.Readonly='yes'");
	   
            return true;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_table = string.Empty;
            string ls_select = string.Empty;
            string ls_info = string.Empty;
            string ls_item = string.Empty;
            string ls_condition = string.Empty;
            string ls_text = string.Empty;
            string ls_value = string.Empty;
            string ls_result = string.Empty;

            g.xdic values = null;
            // The clicked column comes from the object under the mouse. The row exported later is
            // il_CurrentRow, not the row under the pointer.
            ObjectAtPointer currentObject = dw_report.ObjectUnderMouse;
            string columnName = currentObject.Gob.Name;

            /// 判断窗口。
            if (dw_report.DataWindowObject == string.Empty)
                return;

            /// 判断行号和列名。
            if (!(dw_report.RowCount > 0)) return;
            if (jquery == null) return;
            if (columnName.ToLower() != "adjust_cost" && columnName.ToLower() != "adjust_amou") return;

            /// 获取信息。
            try
            {
                u_infobox.setinfo("正在检索数据......");
                List<g.xdic> row = dw_report.ExportJson(dw_report.il_CurrentRow, 0, "", "");
                if (row == null || !(row.Count > 0)) return;

                values = row[0];
                // Query values are copied only for keys the row lacks, so a field present in both
                // keeps the row's value.
                foreach (KeyValuePair<string, object> de in jquery)
                {
                    if (!values.ContainsKey(de.Key))
                    {
                        values[de.Key] = de.Value;
                    }
                }
                // The detail period runs from the row's lastdate to its busdate. Below, startdate
                // becomes an exclusive lower bound and enddate an inclusive upper bound. With
                // lastdate L and busdate B, the entries taken satisfy L < account.busdate <= B.
                values["startdate"] = values["lastdate"];
                values["enddate"] = values["busdate"];

                /// 生成结果。
                dw_4.LibraryList = is_LibraryList;
                dw_4.DataWindowObject = "dw_repo_spsymx";
                ls_select = dw_4.is_sql;
                
                
                ls_item = values.GetString("item");

                // The row's type decides which filter key receives the item after it passes
                // through NoName.GetQuoteID. Any type other than the three named ones is treated
                // as a sort.
                switch (values.GetString("type"))
                {
                    case "部门":
                        ls_text = NoName.GetQuoteID(ls_item);
                        values["depart"] = ls_text;
                        break;
                    case "供应商":
                        ls_text = NoName.GetQuoteID(ls_item);
                        values["provider"] = ls_text;
                        break;
                    case "门店":
                        ls_text = NoName.GetQuoteID(ls_item);
                        values["organ"] = ls_text;
                        break;
                    default:
                        ls_text = NoName.GetQuoteID(ls_item);
                        values["sort"] = ls_text;
                        break;
                }
               
                // Null and empty values are skipped, and single quotes are doubled before a value
                // goes into SQL. Only the keys in the switch add clauses, and every other key is
                // ignored. depart, organ and provider use a prefix match, while sort uses like
                // with no wildcard.
                foreach(KeyValuePair<string, object> de in values)
                {
                    if (de.Value == null) continue;

                    ls_text = de.Value.ToString();
                    if (ls_text == string.Empty) continue;
                    ls_text = ls_text.Replace("'", "''");
                            
                    switch(de.Key.ToLower())
                    {                        
                        case "depart":
                        case "organ":
                        case "provider":
                            ls_condition += string.Format(" and account.{0} like '{1}%' ", de.Key, ls_text);
                            break;
                        case "sort":
                            ls_condition += string.Format(" and commodity.sort like '{0}' ", ls_text);
                            break;
                        case "busdate":
                            ls_condition += string.Format(" and check_stock_all.busdate='{0}' ", ls_text);
                            break;
                        case "startdate":
                            ls_condition += string.Format(" and account.busdate>'{0}' ", ls_text);
                            break;
                        case "enddate":
                            ls_condition += string.Format(" and account.busdate<='{0}' ", ls_text);
                            break;
                    }
                }
                    
                // The clauses are merged into dw_4's SQL and run through zg. The result text
                // reaches the dialog as values["Result"], along with the library list and object
                // name, through Tag.
                ls_select = base_function.gf_add_where(ls_select, ls_condition);
                ls_value = zg.GetSQLResult(ls_select);
                values["is_LibraryList"] = is_LibraryList;
                values["dwobject"] = "dw_repo_spsymx";
                values["Result"] = ls_value;

                /// 弹出窗口。
                w_basic_showdetail lw_1 = new w_basic_showdetail();

                lw_1.is_corpid = SYS.corpid;
                lw_1.ParentWindow = WindowName;
                lw_1.Tag = values;

                lw_1.Width = 1020;
                lw_1.Height = 520;
                
                /// 显示数据。
                lw_1.ShowDialog();
            }
            finally
            {
                // Runs on every exit after the busy message, including the early return when the
                // row export is empty.
                u_infobox.setinfo("");
            }
        }    
    }
}
