/*
 * Reports bills from billdata_fath and billdata_chi in three modes: ticket summary, detail and
 * summary. SetFormLayout adds the mode radio group, and ue_initializtion sets the table, query
 * window and report object, then applies the default mode by calling radio_CheckedChanged with a
 * string. radio_CheckedChanged reloads the report object, hides every visible column missing from
 * the mode's list and stores the mode in is_type. AddOperatorPurCondition later puts is_type into
 * the SQL in place of :as_type, while AddCondition turns each query item into a SQL fragment.
 * ue_refresh enables the delete menu after each refresh.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stockmodi : w_basic_zgreport
    {
        /// <summary>
        /// Holds the current mode caption; it is empty until ue_initializtion applies the default,
        /// and every later mode change overwrites it.
        /// </summary>
        public string is_type = string.Empty;
        public w_repo_stockmodi()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            // The default radio is the same caption that ue_initializtion applies, so the checked
            // radio and the shown columns agree at startup.
            GroupBox gbox = CreateHRedioBox("票据汇总,明细,汇总", "票据汇总", 10);
            panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(60, (panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            is_query_window = "dw_bill_stockmodi_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_stockmodi";

            // Runs the default ticket-summary layout once, with a string standing in for the
            // radio.
            this.radio_CheckedChanged("票据汇总", null);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_name = string.Empty;
            string ls_temp = string.Empty;
            string ls_column = string.Empty;
            string ls_modify = string.Empty;
            string ls_object = string.Empty;
            string ls_visible = string.Empty;
            string ls_x = string.Empty;
            // Any sender that is not a string is cast to RadioButton, so a null sender or another
            // type throws at radio.Checked.
            if (sender != null && sender is string)
            {
                ls_radio_name = sender as string;
            }
            else
            {
                RadioButton radio = sender as RadioButton;
                // The radio being unchecked fires too and returns here, so the report is reloaded
                // once per change.
                if (radio.Checked == false)
                    return;
                ls_radio_name = radio.Tag.ToString();
            }

            // The object name is saved first because the next steps clear it and set it again.
            ls_object = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            // Setting the object again brings back any column hidden by an earlier mode.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_object;
            is_type = ls_radio_name;
            // A caption matching no case leaves ls_column empty, so only compute_1 to compute_4
            // and date_1 to date_3 stay visible.
            switch (ls_radio_name)
            {
                case "明细":
                    ls_column = "id,busdate,depart,provider,code,barcode,name,spec,unit,sort,amount,costprice,sum_cost,operator,verifier,price,sum_price,ml,remark";
                    break;
                case "汇总":
                    ls_column = "depart,code,barcode,name,spec,unit,sort,amount,sum_cost,sum_price,ml";
                    break;
                case "票据汇总":
                    ls_column = "id,busdate,depart,provider,amount,sum_cost,sum_price,ml,operator,verifier,remark";
                    break;
            }
            // The date columns date_1 to date_3 stay visible in every mode.
            ls_column = ls_column + ",date_1,date_2,date_3,";
            // ls_column is never empty at this point, so a column list is always used; compute_1
            // to compute_4 are kept.
            ls_temp = ls_column == string.Empty ? string.Empty : ",compute_1,compute_2,compute_3,compute_4," + ls_column + ",";
            // ls_x stays empty, so the second hiding check below never matches.
            ls_x = ls_x == string.Empty ? string.Empty : "," + ls_x + ",";
            foreach (DataWindowColumn dwc in dw_report.dwColumn)
            {
                // Only visible columns are checked, so columns hidden in the object itself stay
                // hidden in every mode.
                if (dwc.Visible)
                {
                    // In 汇总 mode "id" is not found in the wrapped list and is hidden, while
                    // ",code," matches and code stays; other compute_ columns beyond compute_4 are
                    // hidden too.
                    if (ls_temp != string.Empty && ls_temp.IndexOf("," + dwc.ColumnName + ",") < 0 )
                    {
                        ls_modify = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }

                    if (ls_x.IndexOf("," + dwc.ColumnName + ",") >= 0)
                    {
                        ls_modify = dwc.ColumnName + ".visible=0";
                        dw_report.Modify(ls_modify);
                    }
                }
            }
            DataWindowChildLoadInfo("local");
            // An empty row is inserted so the chosen layout shows before any retrieve.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }
        
        /// <summary>
        /// Builds the SQL fragment for one query item; an empty item or value gives an empty
        /// string.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string as_sql = string.Empty;
            string str = string.Empty;

            // Full-width spaces become normal spaces before trimming, so a value of only such
            // spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return as_sql;
            // Single quotes are doubled so the value cannot end the string literal.
            str = ls_value.Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "id":
                    as_sql = string.Format(" and billdata_fath.id like '{0}%' ", str);
                    break;
                case "code":
                    as_sql = string.Format(" and billdata_chi.code like '{0}%' ", str);
                    break;
                case "name":
                    // Name, sort and provider are matched through commodity subqueries on the
                    // line's code, not on bill columns.
                    as_sql = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", str);
                    break;
                case "sort":
                    as_sql = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", str);
                    break;
                case "provider":
                    as_sql = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", str);
                    break;
                case "remark":
                    as_sql = string.Format(" and billdata_fath.{1} like '%{0}%' ", str, ls_item);
                    break;
                case "client":
                    as_sql = string.Format(" and billdata_fath.client like '{0}%' ", str);
                    break;
                case "operator":
                case "verifier":
                    as_sql = string.Format(" and billdata_fath.{1} like '{0}%' ", str, ls_item);
                    break;
                // busdate1 and busdate2 bound busdate with >= and <=, so both end days are
                // included.
                case "busdate1":
                    as_sql = string.Format(" and billdata_fath.busdate>='{0}' ", str);
                    break;
                case "recdate1":
                    as_sql = string.Format(" and billdata_fath.recdate>='{0}' ", str);
                    break;
                case "busdate2":
                    as_sql = string.Format(" and billdata_fath.busdate<='{0}' ", str);
                    break;
                case "recdate2":
                    // The upper bound is the next day, exclusive, so the whole last day is
                    // included even when recdate has a time part.
                    as_sql = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", str);
                    break;
                case "depart":
                    // The depart filter matches the bill's import column.
                    as_sql = string.Format(" and billdata_fath.import like '{0}%' ", str);
                    break;
                case "organ":
                    // Without a wildcard, like here needs an exact organ code unless the user
                    // types %.
                    as_sql = string.Format(" and exists(select 1 from sys_depart where sys_depart.organ like '{0}' and sys_depart.code=billdata_fath.export) ", str);
                    break;
                default:
                    // Other items go to the base with the trimmed value rather than str.
                    as_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return as_sql;
        }
        
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string lsret = string.Empty;

            // The base condition is built first, and the placeholder is replaced in its result, so
            // the text from the base can also contain :as_type.
            lsret = base.AddOperatorPurCondition(as_sql, as_operator);
            // The :as_type placeholder is replaced with the current display mode as a quoted
            // literal.
            lsret = lsret.Replace(":as_type", "'" + is_type + "'");
            return lsret;
        }
        
        public override bool ue_refresh()
        {
            // The base result is ignored, and delete is enabled even when the refresh fails.
            base.ue_refresh();

            // The delete menu is enabled after every refresh, whatever the report holds.
            ue_setMenu("m_delete", "enabled", "true");
            return true;
        }
    }
}
