/*
 * Shows rows of account_integral_comm as detail, shop summary or supplier summary.
 * ue_initializtion keeps the DataWindow's SQL as a template. Each radio choice reloads the
 * DataWindow, hides the columns that do not apply, fills :as_type in the template with the chosen
 * label and reloads child lists. AddCondition turns query-window values into SQL filters on that
 * table, and ModifyDefaultQueryData sets a seven-day default range.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Sybase.DataWindow;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    class w_sell_waste_integral : w_basic_zgreport
    {
        /// <summary>
        /// The chosen label, substituted for :as_type in the SQL; it changes only for the three
        /// known labels.
        /// </summary>
        public string is_type = string.Empty;//查询方式
        /// <summary>
        /// The SQL as captured at initialization, so every switch replaces the placeholder in the
        /// original text rather than in text that was already filled.
        /// </summary>
        string is_sql = string.Empty;

        public override void SetFormLayout()
        {
            base.SetFormLayout();//绘制界面

            QuickBox.Visible = false;
            label1.Visible = false;

            GroupBox ly_redio = CreateHRedioBox("明细,门店汇总,供应商汇总", "明细", 10);
            this.panel1.Controls.Add(ly_redio);
            ly_redio.Location = new Point(80, (this.panel1.Height - ly_redio.Height) / 2);
            ly_redio.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "account_integral_comm";
            is_query_window = "dw_sell_waste_day_query";
            dw_report.DataWindowObject = "dw_sell_waste_integral";
            // Captured after the DataWindow object is assigned, so it is that object's SQL.
            is_sql = dw_report.is_sql;
        }
        //查询方式切换
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            // Takes the label from a string sender or from the Tag of a newly checked RadioButton,
            // ignoring unchecked radios, and records it in cxfs.
            string ls_type = string.Empty;
            string ls_datawindow = string.Empty;
            string ls_excpcol = string.Empty;
            string ls_col = string.Empty;
            string ls_modify = string.Empty;
            string ls_new_sql = string.Empty;
            string ls_hide_col = string.Empty;
            if (sender != null && sender is string)
            {
                ls_type = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                ls_type = (sender as RadioButton).Tag.ToString();
            }
            cxfs = ls_type;

            // Reassigning the same object resets any columns an earlier choice hid.
            ls_datawindow = dw_report.DataWindowObject;
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_datawindow;
            dw_report.SetRedrawOff();

            SetControlStyle(dw_report);

            switch (ls_type)
            {
                case "明细":
                    ls_hide_col = "";
                    is_type = ls_type;
                    break;
                case "门店汇总":
                    // The shop summary hides line-level columns and provider; the supplier summary
                    // hides the same columns and organ instead.
                    ls_hide_col = "busdate,billid,card_face,posid,receipt,receid,billtype,remark,code,name,barcode,costprice,unit,resume,provider";
                    is_type = ls_type;
                    break;
                case "供应商汇总":
                    ls_hide_col = "busdate,billid,card_face,posid,receipt,receid,billtype,remark,code,name,barcode,costprice,unit,resume,organ";
                    is_type = ls_type;
                    break;
            }

            ls_excpcol = ls_excpcol == string.Empty ? string.Empty : ",compute_1," + ls_excpcol + ",";
            // Wrapping the list in commas makes the lookup match whole names: ,code, is not found
            // inside ,barcode, although code alone is a substring of barcode.
            ls_hide_col = ls_hide_col == string.Empty ? string.Empty : "," + ls_hide_col + ",";
            foreach (DataWindowColumn col in dw_report.dwColumn)
            {
                if (col.Visible)
                {
                    if (ls_excpcol != string.Empty && ls_excpcol.IndexOf("," + col.ColumnName + ",") < 0)
                    {
                        ls_modify = col.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }
                    if (ls_hide_col.IndexOf("," + col.ColumnName + ",") >= 0)
                    {
                        ls_modify = col.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }
                }
            }

            // The label is inserted as a quoted literal, for example '门店汇总'.
            ls_new_sql = is_sql.Replace(":as_type", "'" + is_type + "'");
            dw_report.is_sql = ls_new_sql;

            DataWindowChildLoadInfo(null, dw_report);
            // A blank row is inserted after the child lists load.
            dw_report.InsertRow(0);

            dw_report.SetRedrawOn();
        }
        //组织查询后的sql语句
        public override string AddCondition(xdic rq)
        {
            // Builds the WHERE fragments from the query values. Null or empty values are skipped,
            // single quotes are doubled (O'Neil becomes O''Neil), and dates are written with
            // milliseconds. Recognised keys map to conditions on account_integral_comm, and any
            // other key goes to the two-argument AddCondition overload.
            string ls_sql = string.Empty;
            string ls_id = string.Empty;
            string ls_value = string.Empty;
            string ls_return = string.Empty;
            string ls_cols = string.Empty;
            string ls_error_message = string.Empty;

            foreach (KeyValuePair<string, object> kv in rq)
            {
                string lsvalue = string.Empty;
                if (kv.Value == null) continue;
                if (kv.Value is DateTime)
                {
                    lsvalue = ((DateTime)kv.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else
                {
                    lsvalue = kv.Value.ToString();
                }
                ls_value = lsvalue.Replace("'", "''");
                if (ls_value.ToString() == string.Empty) continue;

                switch (kv.Key)
                {
                    case "startdate":
                        if (base_function.IsDateTime(ls_value))
                        {
                            // Date bounds apply only when the value parses as a date, and the
                            // start bound is inclusive.
                            ls_return = string.Format(" and account_integral_comm.busdate>='{0}' ", ls_value);
                        }
                        break;
                    case "enddate":
                        if (base_function.IsDateTime(ls_value))
                        {
                            // The end bound is exclusive.
                            ls_return = string.Format(" and account_integral_comm.busdate<'{0}' ", ls_value);
                        }
                        break;
                    case "posid":// 程序ID
                        ls_return = string.Format(" and account_integral_comm.posid like '{0}' ", ls_value);
                        break;
                    case "receid":
                        ls_return = string.Format(" and account_integral_comm.receid like '{0}' ", ls_value);
                        break;
                    case "organ":
                        ls_return = string.Format(" and account_integral_comm.depart in (select code from sys_depart where organ like '{0}%') ", ls_value);
                        break;
                    case "receipt":
                        ls_return = string.Format(" and account_integral_comm.receipt like '{0}' ", ls_value);
                        break;
                    case "cardid":
                        // A card value matches card_face by prefix or cardid exactly.
                        ls_return = string.Format(" and (account_integral_comm.card_face like '{0}%' or account_integral_comm.cardid='{0}') ", ls_value);
                        break;
                    case "provider":
                        ls_return = string.Format(" and account_integral_comm.provider='{0}' ", ls_value);
                        break;
                    case "code":
                        ls_return = string.Format(" and account_integral_comm.code='{0}' ", ls_value);
                        break;
                    case "barcode":
                        // Barcodes match by suffix through comm_barcode.
                        ls_return = string.Format(" and account_integral_comm.code in (select code from comm_barcode where barcode like '%{0}') ", ls_value);
                        break;
                    case "nature":
                        // Keeps commodities whose first two nature characters occur anywhere in
                        // the given value.
                        ls_return = string.Format(" and account_integral_comm.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ", ls_value);
                        break;
                    default:
                        ls_return = AddCondition(kv.Key, lsvalue);
                        break;
                }
                if (ls_return != string.Empty) ls_sql += ls_return;
            }
            return ls_sql;
        }
        //查询窗口的控件初始化
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // The defaults cover seven days: from midnight six days ago through the last second of
            // today.
            qs["startdate"] = DateTime.Today.AddDays(-6);
            qs["enddate"] = DateTime.Today.AddDays(1).AddSeconds(-1);
        }
    }
}
