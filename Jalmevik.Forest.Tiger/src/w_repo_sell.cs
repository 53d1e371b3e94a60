/*
 * Bill sales report window over dw_repo_sellmx with three modes: "票据汇总", "明细" and "汇总".
 * radio_CheckedChanged reloads the DataWindow and hides every visible column missing from the
 * mode's keep list. AddCondition turns query items into SQL fragments on billdata_fath and
 * billdata_chi, and AddOperatorPurCondition puts the current mode (is_type) into the
 * operator-permission SQL. The default mode is applied from ue_initializtion rather than OnLoad,
 * and ue_refresh enables the delete menu after each refresh.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
using System;
    internal class w_repo_sell
        : Jalmevik.Forest.Tiger.w_basic_zgreport
    {

        /// <summary>
        /// Mode text, empty until radio_CheckedChanged runs. AddOperatorPurCondition substitutes it
        /// for ":as_type".
        /// </summary>
        public string is_type = string.Empty;
        public w_repo_sell()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            // QuickBox and its label are hidden, and the mode group sits at a fixed x of 60.
            GroupBox group = CreateHRedioBox("票据汇总,明细,汇总", "票据汇总", 10, "");
            this.panel1.Controls.Add(group);
            group.Location = new Point(60, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            this.DSTable = "billdata_fath";
            this.is_query_window = "dw_bill_sell_query";
            base.ue_initializtion();

            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_sellmx";
            // The default mode is applied here, after the library list and DataWindowObject are
            // assigned, because the handler reloads whatever object is current.
            radio_CheckedChanged("票据汇总", null);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_checked = string.Empty, ls_visible_column = string.Empty,
                ls_set = string.Empty, ls_dw_object = string.Empty, ls_dt_visible = string.Empty, ls_tmpstr = string.Empty;
            if (sender != null && sender is string)
            {
                ls_radio_checked = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                // A RadioButton sender supplies its mode in Tag; an unchecked one returns without
                // changes.
                ls_radio_checked = (sender as RadioButton).Tag.ToString();
            }
            ls_dw_object = this.dw_report.DataWindowObject;
            this.dw_report.SetRedrawOff();
            this.dw_report.DataWindowObject = "";
            // Clearing and reassigning the object reloads its layout, so the columns hidden for an
            // earlier mode are restored before the new list applies.
            this.dw_report.DataWindowObject = ls_dw_object;
            is_type = ls_radio_checked;

            switch (ls_radio_checked)
            {
                case "明细":
                    // These lists name the columns kept visible; every other visible column is
                    // hidden below.
                    ls_visible_column = "id,busdate,organ,client,code,barcode,name,spec,unit,amount,sum_cost,sum_sell,operator,remark,verifier,manager";
                    break;
                case "汇总":
                    ls_visible_column = ",organ,code,barcode,name,spec,unit,amount,sum_cost,sum_sell,remark,";
                    break;
				case "票据汇总":
					ls_visible_column = "id,busdate,organ,client,amount,sum_cost,sum_sell,operator,remark,posid,receid,verifier,manager";
					break;
            }
            // The date, title and compute objects are appended in every mode, so they are never
            // hidden by the filter.
            ls_visible_column += ",date_1,date_2,date_3,compute_2,compute_3,compute_4,compute_5";
            // Wrapping the list in commas and prefixing compute_1 allows exact matches on
            // ",name,". Without the commas, "code" would match inside "barcode". The "汇总" list
            // already has its own edge commas, which only adds empty slots.
            ls_visible_column = ls_visible_column == string.Empty ? string.Empty : ",compute_1," + ls_visible_column + ",";
            ls_dt_visible = ls_dt_visible == string.Empty ? string.Empty : "," + ls_dt_visible + ",";

            foreach (DataWindowColumn column in this.dw_report.dwColumn)
            {
                // Only columns that are currently visible are checked; columns hidden by the
                // object itself stay hidden.
                if (!column.Visible) continue;
                if (ls_visible_column != string.Empty && ls_visible_column.IndexOf("," + column.ColumnName + ",") < 0)
                {
                    ls_set = column.ColumnName + ".visible=0";
                    this.dw_report.Modify(ls_set);
                }
                if (ls_dt_visible.IndexOf("," + column.ColumnName + ",") >= 0)
                {
                    ls_set = column.ColumnName + ".visible=0";
                    this.dw_report.Modify(ls_set);
                }
            }
            DataWindowChildLoadInfo("local");
            // Adds one empty row after child data is loaded.
            this.dw_report.InsertRow(0);
            this.dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Returns a SQL fragment starting with " and " for one query item, or an empty string when
        /// the item or value is empty. Unlisted items go to the base.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty, ls_dw = string.Empty;

            // Full-width spaces are turned into normal spaces before trimming, so a value of only
            // full-width spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
            // Backslashes are doubled and single quotes doubled before the value is placed inside
            // quoted SQL literals.
            string ls_esc = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "id":
                    // Id, code, sort and provider use a prefix match ('value%'). Name and remark
                    // use a contains match ('%value%'), and depart uses an exact comparison.
                    ls_where = string.Format(" and billdata_fath.id like '{0}%' ", ls_esc);
                    break;
                case "code":
                    ls_where = string.Format(" and billdata_chi.code like '{0}%' ", ls_esc);
                    break;
                case "name":
                    // Name, sort, depart and provider filter through a subquery that returns codes
                    // for billdata_chi.code.
                    ls_where = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_esc);
                    break;
                case "sort":
                    ls_where = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_esc);
                    break;
                case "depart":
                    ls_where = string.Format(" and billdata_chi.code in (select code from sell_data where depart='{0}') ", ls_esc);
                    break;
                case "provider":
                    ls_where = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", ls_esc);
                    break;
                case "remark":
                    ls_where = string.Format(" and billdata_fath.{1} like '%{0}%' ", ls_esc, ls_item);
                    break;
                case "client":
				case "posid":
				case "receid":
                case "operator":
                case "verifier":
                    // The item name itself becomes the billdata_fath column name, with a prefix
                    // match.
                    ls_where = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_esc, ls_item);
                    break;
                case "busdate1":
                    // busdate bounds are inclusive on both ends.
                    ls_where = string.Format(" and billdata_fath.busdate>='{0}' ", ls_esc);
                    break;
                case "recdate1":
                    ls_where = string.Format(" and billdata_fath.recdate>='{0}' ", ls_esc);
                    break;
                case "busdate2":
                    ls_where = string.Format(" and billdata_fath.busdate<='{0}' ", ls_esc);
                    break;
                case "recdate2":
                    // The recdate upper bound is the day after the value and exclusive, so records
                    // at any time on the end day are included.
                    ls_where = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_esc);
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_operator_pur = string.Empty;
            ls_operator_pur = base.AddOperatorPurCondition(as_sql, as_operator);
            // Replaces the ":as_type" placeholder in the base result with the current mode, quoted
            // as a literal.
            ls_operator_pur = ls_operator_pur.Replace(":as_type", "'" + is_type + "'");
            return ls_operator_pur;
        }
        public override bool ue_refresh()
        {
            // The base result is ignored. The delete menu entry is enabled and true is returned
            // every time.
            base.ue_refresh();
            this.ue_setMenu("m_delete", "enabled", "true");
            return true;
        }

    }
}
