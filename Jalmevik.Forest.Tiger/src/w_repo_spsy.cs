/*
 * Builds a report over billdata_fath with five query modes. Each mode reloads the DataWindow
 * object and hides every visible column missing from that mode's list. The mode is stored in
 * is_type, and AddOperatorPurCondition substitutes it for an ":as_type" placeholder in the SQL.
 * AddCondition turns query fields into conditions on the bill header (billdata_fath) and lines
 * (billdata_chi). ue_initializtion applies "明细" directly, so the first layout is set before any
 * radio event.
 */
using System;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_spsy : w_basic_zgreport
    {
        public string is_type = string.Empty;

        public w_repo_spsy()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            QuickBox.Visible = false;
            label1.Visible = false;

            // "明细" is preselected, matching the direct call in ue_initializtion.
            GroupBox rb = CreateHRedioBox("明细,单据汇总,门店+商品,门店汇总,商品汇总", "明细", 10, "");
            panel1.Controls.Add(rb);

            rb.Location = new System.Drawing.Point(60, (panel1.Height - rb.Height) / 2);
            rb.Text = "查询方式";

        }

        public override void ue_initializtion()
        {
            // Assigned before the base initialization so any use inside it sees these values.
            this.DSTable = "billdata_fath";
            is_query_window = "dw_repo_spsy_query";
            base.ue_initializtion();

            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_spsy";

            // A string sender takes the mode-name branch of the handler; the event args are not
            // read.
            radio_CheckedChanged("明细", null);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            string ls_value = string.Empty;
            string ls_dw_show = string.Empty;
            string ls_dw_hide = string.Empty;
            string ls_column_name = string.Empty;
            string ls_show = string.Empty;

            // A string is taken as the mode name; any other sender is treated as a RadioButton
            // whose Tag names the mode.
            if (sender != null && sender is string)
            {
                ls_type = sender as string;
            }
            else
            {
                if (!((RadioButton)sender).Checked) return;
                ls_type = ((RadioButton)sender).Tag.ToString();
            }

            ls_value = this.dw_report.DataWindowObject;
            this.dw_report.SetRedrawOff();

            // Reassigning the object reloads its definition and restores columns hidden by the
            // previous mode.
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_value;

            // is_type is set before the switch, so even a mode without a case is stored and later
            // substituted into the SQL.
            is_type = ls_type;

            switch (ls_type)
            {
                case "明细":
                    ls_dw_hide = "bill_type,id,busdate,organ,code,barcode,name,spec,unit,sort,amount,sum_cost,sum_sell,operator,verifier,price,ml,remark";
                    break;
                case "单据汇总":
                    ls_dw_hide = "bill_type,id,busdate,organ,sum_cost,sum_sell,ml,operator,verifier,remark";
                    break;
                case "门店+商品":
                    ls_dw_hide = "bill_type,organ,code,name,spec,unit,sort,amount,sum_cost,sum_sell,ml";
                    break;
                case "门店汇总":
                    ls_dw_hide = "bill_type,organ,amount,sum_cost,sum_sell,ml";
                    break;
                case "商品汇总":
                    ls_dw_hide = "bill_type,code,name,spec,unit,sort,amount,sum_cost,sum_sell,ml";
                    break;
            }

            // date_1 to date_3 are added to every mode. The list then gets compute_1 and compute_4
            // in front and comma delimiters, so "门店汇总" becomes
            // ",compute_1,compute_4,bill_type,organ,amount,sum_cost,sum_sell,ml,date_1,date_2,date_3,".
            ls_dw_hide += ",date_1,date_2,date_3";
            ls_dw_hide = ls_dw_hide == string.Empty ? string.Empty : ",compute_1,compute_4," + ls_dw_hide + ",";
            ls_dw_show = ls_dw_show == string.Empty ? string.Empty : "," + ls_dw_show + ",";

            foreach (DataWindowColumn item in dw_report.dwColumn)
            {
                if (item.Visible)
                {
                    if (ls_dw_hide != string.Empty)
                    {
                        // The list acts as the set of columns to keep: each visible column absent
                        // from it gets visible=0. Under "门店汇总" a visible code column is hidden
                        // while organ stays.
                        if (ls_dw_hide.IndexOf("," + item.ColumnName + ",") < 0)
                        {
                            ls_column_name = item.ColumnName + ".visible=0";
                            dw_report.Modify(ls_column_name);
                        }
                    }

                    if (!(ls_dw_show.IndexOf("," + item.ColumnName + ",") < 0))
                    {
                        ls_column_name = item.ColumnName + ".visible=0";
                        dw_report.Modify(ls_column_name);
                    }
                }
            }
            DataWindowChildLoadInfo("local");

            // InsertRow(0) appends one empty row to the reloaded object.
            this.dw_report.InsertRow(0);
            this.dw_report.SetRedrawOn();
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            string one_all = string.Empty;
            // Full-width spaces are normalised before trimming, and empty input adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_sql;
            string ls_text = ls_value.Replace("\\", "\\\\").Replace("'", "''");

            switch (ls_item.ToLower())
            {
                case "id":
                    ls_sql = string.Format(" and billdata_fath.id like '{0}%' ", ls_text);
                    break;
                case "code":
                    ls_sql = string.Format(" and billdata_chi.code like '{0}%' ", ls_text);
                    break;
                case "name":
                    // Name and sort are resolved through commodity subqueries, name as a contains
                    // match and sort as a prefix match.
                    ls_sql = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_text);
                    break;
                case "sort":
                    ls_sql = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_text);
                    break;
                case "provider":
                    // The line's provider is used when present, otherwise the header's, compared
                    // exactly.
                    ls_sql = string.Format(" and ifnull(billdata_chi.provider,billdata_fath.provider) ='{0}' ", ls_text);
                    break;
                case "organ":
                    // For "商品报溢单" bills the import side must belong to a department of the organ;
                    // for every other bill type the export side is checked.
                    ls_sql = string.Format(" and (case when billdata_fath.bill_type='商品报溢单' then billdata_fath.import else billdata_fath.export end in (select code from sys_depart where organ='{0}')) ", ls_text);
                    break;
                case "remark":
                    // The item name is inserted as the column, which only happens for the fixed
                    // cases remark, operator and verifier.
                    ls_sql = string.Format(" and billdata_fath.{1} like '%{0}%' ", ls_text, ls_item);
                    break;
                case "bill_type":
                    ls_sql = string.Format(" and billdata_fath.bill_type like '{0}%' ", ls_text);
                    break;
                case "operator":
                case "verifier":
                    ls_sql = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_text, ls_item);
                    break;
                case "busdate1":
                    // busdate1 and recdate1 are inclusive lower bounds on the header dates.
                    ls_sql = string.Format(" and billdata_fath.busdate>='{0}' ", ls_text);
                    break;
                case "recdate1":
                    ls_sql = string.Format(" and billdata_fath.recdate>='{0}' ", ls_text);
                    break;
                default:
                    // The base receives the unescaped value.
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;

        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_sql = string.Empty;

            ls_sql = base.AddOperatorPurCondition(as_sql, as_operator);
            // The placeholder becomes the quoted mode, for example ":as_type" becomes '门店汇总'.
            ls_sql = ls_sql.Replace(":as_type", "'" + this.is_type + "'");

            return ls_sql;
        }


    }
}
