/*
 * Category sales report over the account table. OnLoad reads the category code length from system
 * config into ai_sortlen, InitQuery puts it into the query as sortlen with type 类别, and
 * GenerateSQlQuery writes it into the SQL text before the base class handles the rest.
 * AddCondition turns each filter item into one SQL fragment starting with " and ". The 税率检查 button
 * passes the current query, jquery, to a child window.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Data;


using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Category sales with a tax-rate check button.
    /// </summary>
    class w_repo_sort_sale : w_basic_zgreport
    {
        /// <summary>
        /// 分类统计
        /// </summary>
        public int ai_sortlen = 2;
        public w_repo_sort_sale()
        {
            DataWindowClearDate = "NO";
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_sortlen = string.Empty;
            base.OnLoad(e);

            ls_sortlen = Program.GetSystemConfig("sortsale_len", "AUTOMATISM_LEN", "");
            // Falls back to a category length of 2 when the setting is missing or not numeric.
            if (base_function.IsNumber(ls_sortlen)) ai_sortlen = int.Parse(ls_sortlen); else ai_sortlen = 2;
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Widened before the button is placed, because the button's Left is computed from
            // QuickBox.Right.
            QuickBox.Width += 30;

            Button gbx = CreateButton("税率检查");
            // Setting Parent adds the button to panel1, where it sits 20 units right of the
            // widened QuickBox.
            gbx.Parent = panel1; gbx.Left = QuickBox.Right + 20;
            gbx.Top = (panel1.Height - gbx.Height) / 2 + 2; gbx.Name = "gbx4";
        }

        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_acc_sell_query";
            
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_sort_sale";


        }
        /// <summary>
        /// Returns an empty string, adding nothing, when the item or the normalized value is empty;
        /// items not listed here pass the unescaped value to base.AddCondition.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string lsp_cond = string.Empty;
            string ls_sql = string.Empty;

            ls_value = ls_value.Replace("　", " ").Trim();
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            
            if (ls_item == String.Empty || ls_value == String.Empty) return lsp_cond;

            switch (ls_item.ToLower())
            {
                case "depart":
                case "organ":
                case "acctype":
                    // Prefix match on the column named by the item as given, e.g. organ "01"
                    // matches "0102".
                    lsp_cond = String.Format(" and account.{0} like '{1}%' ", ls_item, ls_sqlvalue);
                    break;
                     
                case "tax":
                    decimal ldc_tax;
                    // A tax that does not parse adds no condition at all instead of failing.
                    if (!decimal.TryParse(ls_value, NumberStyles.Number, CultureInfo.InvariantCulture, out ldc_tax)) break;
                    // Written with invariant culture so the decimal separator is always a dot,
                    // e.g. "0.13" gives account.tax=0.13.
                    lsp_cond = String.Format(" and account.{0}={1} ", ls_item, ldc_tax.ToString(CultureInfo.InvariantCulture));
                    break;
                     
                case "jyfs":
                    // Choosing 经销 also includes 代销 rows.
                    string strtemp = (ls_value == "经销") ? "'经销','代销'" : "'" + ls_sqlvalue + "'";
                    lsp_cond = string.Format(" and account.jyfs in ({0}) ", strtemp);
                    
                    break;

                default:
                    lsp_cond = base.AddCondition(ls_item, ls_value);

                    break;
            }

            return lsp_cond;

        }

        public override void InitQuery(xdic qs)
        {
            base.InitQuery(qs);

            if (qs == null) qs = new xdic();
            qs["type"] = "类别";
            qs["sortlen"] = ai_sortlen;
        }
        /// <summary>
        /// Negative lengths are set to 0 before the value is put into the SQL text in place of
        /// :ai_sortlen.
        /// </summary>
        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            int liv_sortlen = 0;

            liv_sortlen = dic.GetInt32("sortlen");
            if (liv_sortlen < 0) liv_sortlen = 0;

            // Replaced before the base call, e.g. a sortlen of 4 puts 4 in place of :ai_sortlen
            // and -1 puts 0.
            ls_sql = xapi.replace(ls_sql, ":ai_sortlen", liv_sortlen.ToString());
            
            ls_sql = base.GenerateSQlQuery(dic, ls_sql);

            return ls_sql;
        }
        public override void RightMenuClicked( object sender, EventArgs e)
        {
            String ls_item = string.Empty;
            String st_sort = string.Empty;
            // Only a Button sender supplies an item; any other sender leaves it empty and falls
            // through to the base handler.
            if (sender is Button )
            {
                ls_item = (sender as Button).Text;

            }

            switch (ls_item)
            {

                case "税率检查":
                    if (jquery == null) return;
                    // Needs a query with at least two keys before the tax check window can open.
                    if (jquery.Keys.Count < 2) return;
                    // The current query, jquery, is passed as the child window's parameter.
                    OpenChildWindow("w_sale_adjusttax", "M", "", "", jquery);
                    break;
                default:

                    base.RightMenuClicked( sender, e);

                    break;
            }
        }
    }
}
