/*
 * Shows a list of goods move bills, filtered by a radio group of bill kinds and by SQL conditions
 * built from the query window. A radio click stores the chosen kind in isBilltype and reloads the
 * report read-only. AddOperatorPurCondition then adds a bill_type LIKE clause with that value to
 * the SQL the base builds. AddCondition turns each query item and value into an " and ..."
 * fragment over billdata_fath, billdata_chi, commodity, sys_depart or bill_treasurer, and passes
 * unknown items to the base.
 */
using System;
using System.Drawing;
using System.Windows.Forms;



namespace Jalmevik.Forest.Tiger
{
    // 商品调拨单
    internal class w_repo_movebill : w_basic_zgreport
    {
        /// <summary>
        /// Used as a LIKE pattern on bill_type; "%" matches every move kind the report reads, as the
        /// default "全部" button does until a radio button event sets another.
        /// </summary>
        public string isBilltype = "%";

        public w_repo_movebill()
        {

        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The radio box sits at the left of panel1 with the gray hint label to its right;
            // QuickBox is hidden and the report moves up to Top 5.
            this.panel1.Visible = true;
            GroupBox myGro = CreateHRedioBox("全部,商品调拨单,商品配送单,商品退库单,商品批发配送单,商品内部退货单", "全部", 10, "");
            this.panel1.Controls.Add(myGro);
            myGro.Location = new Point(20, (panel1.Height - myGro.Height) / 2);
            myGro.Text = "单据范围";

            this.label1.Location = new Point(myGro.Right + 15, panel1.Height - myGro.Height / 2);
            this.label1.Text = "提示：若与进销存中的调出调入金额不同，可能是因为门店做了入方部门与出方部门不一致的内部领料单，或有调入单据未能复核入帐！";
            this.label1.ForeColor = Color.Gray;
            this.label1.Font = new Font("宋体", 9f);
            this.label1.Visible = true;

            QuickBox.Visible = false;
            this.dw_report.Top = 5;
        }

        public override void ue_initializtion()
        {
            // DSTable and the query window name are set before the base initialisation runs.
            DSTable = "billdata_fath";
            is_query_window = "dw_bill_move_query";	// 查询条件
            base.ue_initializtion();
            
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_movebill";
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

            // An unchecked button returns at once, so only the button that has become checked
            // reloads the report.
            if (!(sender as RadioButton).Checked) return;
            isType = (sender as RadioButton).Tag.ToString();
            ls_type = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            switch (isType)
            {
                // "全部" maps to "%"; any other button's Tag text is used unchanged as the pattern,
                // so "商品配送单", having no wildcard, matches only that kind.
                case "全部":
                    isBilltype = "%";
                    break;
                default:
                    isBilltype = isType;
                    break;
            }
            // The report is made read-only before the reload, and redraw stays off until the
            // reload ends.
            dw_report.Modify("datawindow.Readonly='yes'");
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
		}

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_ret = string.Empty;
            string filter = string.Empty;

            // Full-width spaces become normal spaces before trimming, so a value made only of
            // full-width spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();		//替换全角空格 。

            // An empty item or value gives an empty string and adds no condition.
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_ret;
            // Single quotes are doubled so a value such as a'b stays inside the SQL literal as
            // 'a''b'.
            string ls_sqlvalue = ls_value.Replace("'", "''");
            // Item names match in any case; most items use a prefix LIKE ('{0}%'), while name,
            // import and export use a contains match ('%{0}%').
            switch (ls_item.ToLower())
            {
                case "id":
                    ls_ret = string.Format(" and billdata_fath.id like '{0}%' ", ls_sqlvalue);
                    break;
                case "code":
                    ls_ret = string.Format(" and billdata_chi.code like '{0}%' ", ls_sqlvalue);
                    break;
                case "name":
                    ls_ret = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_sqlvalue);
                    break;
                case "sort":
                    ls_ret = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_sqlvalue);
                    break;
                case "provider":
                    ls_ret = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", ls_sqlvalue);
                    break;
                case "operator":
                case "verifier":
                    // ls_item is written into the column name as given, keeping its original case.
                    ls_ret = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_sqlvalue, ls_item);
                    break;

                case "busdate1":
                    ls_ret = string.Format(" and billdata_fath.busdate>='{0}' ", ls_sqlvalue);
                    break;

                case "recdate1":
                    ls_ret = string.Format(" and billdata_fath.recdate>='{0}' ", ls_sqlvalue);
                    break;
                case "busdate2":
                    ls_ret = string.Format(" and billdata_fath.busdate<='{0}' ", ls_sqlvalue);
                    break;
                case "recdate2":
                    // The end receive date uses "less than the next day", so rows at any time on
                    // that day are included, while busdate2 uses <= on the value itself.
                    ls_ret = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_sqlvalue);
                    break;

                case "import":
                case "export":
                    ls_ret = string.Format(" and billdata_fath.{0} like '%{1}%' ", ls_item, ls_sqlvalue);
                    break;
                case "export_organ":
                    // Departments are picked through sys_depart by organ prefix; a value of 01
                    // keeps bills whose export department belongs to an organ whose code starts
                    // with 01.
                    ls_ret = string.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ", ls_sqlvalue);
                    break;
                case "import_organ":
                    ls_ret = string.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ", ls_sqlvalue);
                    break;


                case "tre_date1":
                    ls_ret = string.Format(" and bill_treasurer.tre_date>='{0}'", ls_sqlvalue);
                    break;
                case "tre_date2":
                    ls_ret = string.Format(" and bill_treasurer.tre_date<dateadd('day',1,'{0}')", ls_sqlvalue);
                    break;
                default:
                    // Unlisted items go to the base with the cleaned value, whose quotes are not
                    // doubled.
                    ls_ret = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return ls_ret;
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_ret = string.Empty;
            ls_ret = base.AddOperatorPurCondition(as_sql, as_operator);
            // isBilltype goes into the clause as it stands; with "%" every bill_type matches.
            ls_ret = base_function.gf_add_where(ls_ret, " and billdata_fath.bill_type like '" + isBilltype + "'");
            return ls_ret;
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
