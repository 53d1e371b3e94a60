/*
 * Payment report window with a switch between 明细 and 汇总 modes. Switching modes reloads the report
 * object, sets the summary band height to zero for 汇总, and puts the mode into the report SQL in
 * place of :as_type; OnLoad applies 明细 once at the start. AddCondition turns the organ and date
 * query values into sell_waste_all filters and passes any other item to the base class.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Runtime.Remoting.Messaging;
    using System.Web.UI;

    public class w_repo_payment : w_basic_zgreport
    {
        /// <summary>
        /// The mode last applied by radio_CheckedChanged, either 明细 or 汇总.
        /// </summary>
        public string is_type = "明细";
        public w_repo_payment()
        {
            this.is_type = "明细";
            DataWindowClearDate = "NO";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";

            is_query_window = "dw_repo_payment_query";

            dw_report.DataWindowObject = "dw_repo_payment_busdate";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Passing the string "明细" as sender takes the handler's string branch, so detail mode
            // is applied without a radio button event.
            this.radio_CheckedChanged("明细", null);
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.label1.Visible = false;
            // The quick-search box and its label are hidden, and the radio box takes their place
            // near the panel's left edge.
            this.QuickBox.Visible = false;
            GroupBox _Radio = CreateHRedioBox("明细,汇总", "明细", 10);
            this.panel1.Controls.Add(_Radio);
            _Radio.Location = new Point(20, (panel1.Height - _Radio.Height) / 2);
            _Radio.Text = "查询方式";
        }

        /// <summary>
        /// A string sender is the mode itself; a RadioButton sender counts only when it is being
        /// checked, and it supplies its Tag.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string type = string.Empty;
            string ls_dw_report = string.Empty,
                ls_expression = string.Empty,
                ls_aggregate = string.Empty,
                ls_content = string.Empty,
                ls_groupby = string.Empty;

            if (sender != null && sender is string)
            {
                type = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked)
                    return;
                type = (sender as RadioButton).Tag.ToString();
            }

            is_type = type;
            ls_dw_report = this.dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dw_report;
            switch (type)
            {
                case "汇总":
                    dw_report.Modify("DataWindow.Summary.Height=0");
                    break;
                default:
                    break;
            }
            // Every :as_type in the report SQL, in any letter case, becomes the quoted mode, for
            // example '汇总'.
            dw_report.is_sql = Regex.Replace(dw_report.is_sql, ":as_type", "'" + type + "'", RegexOptions.IgnoreCase);

            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Doubles backslashes and single quotes for a quoted SQL literal, and turns null into an
        /// empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace(@"\", @"\\").Replace("'", "''");
        }

        /// <summary>
        /// Full-width spaces count as spaces before trimming, and an empty item or value yields no
        /// condition. The end date is matched with &lt; date_add(value, interval 1 day), so every
        /// time on the end day is included.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string condition = string.Empty;
            string ls_wr = string.Empty;
            
            ls_value = ls_value.Replace("　"," ").Trim();

            if (ls_item == string.Empty || ls_value == string.Empty) return condition;
            switch (ls_item.ToLower())
            {
                case "organ":
                    // The organ filter works through departments: it keeps rows whose depart
                    // belongs to that organ in sys_depart.
                    condition = string.Format(@" and sell_waste_all.depart in (select code from sys_depart where organ='{0}') ", SqlText(ls_value));
                    break;
                case "startdate":
                    condition = string.Format(@" and sell_waste_all.selldate>='{0}' ", SqlText(ls_value));
                    break;
                case "enddate":
                    condition = string.Format(@" and sell_waste_all.selldate<date_add('{0}',interval 1 day) ", SqlText(ls_value));
                    break;
                default:
                    condition = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return condition;

        }
    }
}
