/*
 * A report window for adjustment bills that adds a three-option filter radio group to the top
 * panel and binds the report to the `adjust_chi` dataset and its query window. `AddCondition`
 * turns one query item and its value into an SQL `and` fragment over `adjust_fath`, `adjust_chi`
 * and `commodity`. Items it does not recognise go to the base class.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ServiceProcess;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_adjustinfo : w_basic_zgreport
    {
        public w_repo_adjustinfo()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The options come as one comma-separated string, and "全部" is the option that starts
            // selected.
            GroupBox gb = CreateHRedioBox("全部,商品售价变更单,商品特价促销单", "全部", 6, "");
            this.panel1.Controls.Add(gb);
            // Places the group 20 pixels right of the quick box and centres it vertically. For
            // example, a 40-pixel panel and a 30-pixel group give y = 5.
            gb.Location = new Point(this.QuickBox.Right + 20, (this.panel1.Height - gb.Height) / 2);
            gb.Text = "过滤";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "adjust_chi";
            is_query_window = "dw_repo_adjustinfo_query";
            this.dw_report.DataWindowObject = "dw_repo_adjustinfo";
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_wherestr = string.Empty;
            string ls_str = string.Empty;
            // Full-width spaces become normal spaces before trimming. A value made only of
            // full-width spaces is therefore empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_wherestr;
            // Doubles backslashes and single quotes so the value stays inside the quoted SQL
            // literal. For example, O'Neil becomes O''Neil.
            string ls_sqlvalue = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower())
            {
                case "billid":
                case "id":
                    ls_wherestr = string.Format(" and adjust_fath.id like '{0}%' ", ls_sqlvalue);
                    break;
                case "code":
                    // A code always matches by prefix. The barcode substring test only applies
                    // when the value is at least 8 characters, and SQL checks that length, so
                    // "6901" matches only by code prefix.
                    ls_wherestr = string.Format(" and (adjust_chi.code like '{0}%' or (length('{0}')>=8 and adjust_chi.barcode like '%{0}%')) ", ls_sqlvalue);
                    break;
                case "name":
                    ls_wherestr = string.Format(" and commodity.name like '%{0}%' ", ls_sqlvalue);
                    break;
                case "organ":
                    // Bills with an empty `moreitem` match any organ. Otherwise the value must
                    // appear wrapped in commas, so ",01,02," matches "01" but not "0".
                    ls_wherestr = string.Format(" and (ifnull(adjust_fath.moreitem,'')='' or adjust_fath.moreitem like '%,{0},%') ", ls_sqlvalue);
                    break;
                case "provider":
                    ls_wherestr = string.Format(" and (adjust_fath.provider like '{0}%' or commodity.provider like '{0}%') ", ls_sqlvalue);
                    break;
                case "startdate":
                    // The date test uses the unescaped value. If it fails, the fragment stays
                    // empty and no date bound is added.
                    if (base_function.IsDateTime(ls_value)) ls_wherestr = string.Format(" and adjust_fath.busdate>='{0}' ", ls_sqlvalue);
                    break;
                case "enddate":
                    if (base_function.IsDateTime(ls_value)) ls_wherestr = string.Format(" and adjust_fath.busdate<='{0}' ", ls_sqlvalue);
                    break;
                case "operator":
                    ls_wherestr = string.Format(" and adjust_fath.operator like '%{0}%' ", ls_sqlvalue);
                    break;
                default:
                    // Unknown items go to the base class with the trimmed value, not the escaped
                    // one.
                    ls_wherestr = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_wherestr;
        }

    }
}
