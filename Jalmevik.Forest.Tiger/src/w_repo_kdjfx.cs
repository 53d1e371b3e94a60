/*
 * Reports shop_repo rows, where each row's type column marks it as a store, department, category,
 * provider, time-slot or per-customer-price line. Checkboxes in the top panel choose which types
 * appear, radio buttons set the category level, and a button sits beside them. ModifyQueryData
 * reads the panel into the sortlen and groupfs entries of the query object. AddCondition turns
 * those entries, the dates and the organ and department filters into SQL fragments, using the type
 * column to pick rows.
 */
using System;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Customer spending analysis; items picked in the checkboxes choose which grouping types are
    /// shown.
    /// </summary>
    class w_repo_kdjfx : w_basic_zgreport
    {
        /// <summary>
        /// Category code length used when no level radio is checked.
        /// </summary>
        public int il_sortlen = 2;
        /// <summary>
        /// Both groups stay null until SetFormLayout runs, so ModifyQueryData checks them before
        /// use.
        /// </summary>
        GroupBox gbox2 = null;
        GroupBox gbox1 = null;
        public w_repo_kdjfx()
        {

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            // All six types start checked.
            gbox2 = CreateHCheckBox("门店,部门,类别,供应商,时段,客单价", "门店,部门,类别,供应商,时段,客单价", 5, "", 0, 16);
            panel1.Controls.Add(gbox2);
            gbox2.Left = 20;
            gbox2.Text = "项目选择";
            gbox2.Location = new System.Drawing.Point(60, (panel1.Height - gbox2.Height) / 2);
            gbox1 = CreateHRedioBox("大类,中类,明细类别", "大类", 5, "");
            panel1.Controls.Add(gbox1);
            gbox1.Location = new System.Drawing.Point(gbox2.Right + 30, (panel1.Height - gbox1.Height) / 2);
            gbox1.Text = "类别分级";
            Panel hbtn = CreateHButtonPanel("重新计算客单价", 5, 99);
            panel1.Controls.Add(hbtn);
            hbtn.Location = new System.Drawing.Point(gbox1.Right + 30, (panel1.Height - hbtn.Height) / 2 + 8);
        }
        public override void ue_initializtion()
        {
            this.is_query_window = "dw_repo_kdjfx_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_kdjfx";
        }

        public override bool ModifyQueryData(xdic obj = null)
        {
            string sort_type = string.Empty;
            int sortlen = il_sortlen;
            string chk_item = string.Empty;
            //分级长度
            if (gbox1 != null)
            {
                // The first checked radio's text names the category level.
                foreach (Control control_obj in gbox1.Controls)
                {
                    if (control_obj is RadioButton && (control_obj as RadioButton).Checked)
                    {
                        sort_type = (control_obj as RadioButton).Text;
                        break;
                    }
                }
            }
            if (sort_type != string.Empty)
                sortlen = GetSortLength(sort_type, "");
            if (obj == null) obj = new xdic();
            // Without a checked category radio the default length of 2 is used.
            obj["sortlen"] = sortlen;
            //项目选择
            if (gbox2 != null)
            {
                foreach (Control control_obj in gbox2.Controls)
                {
                    if (control_obj is CheckBox)
                    {
                        if (!(control_obj as CheckBox).Checked) continue;

                        // Keeps a trailing comma; the groupfs condition wraps the list in commas
                        // so each type matches whole.
                        chk_item = chk_item + (control_obj as CheckBox).Text + ",";
                    }
                }

            }
            else
            {
                // Without the checkbox group all items are selected.
                chk_item = "门店,部门,类别,供应商,时段,客单价";
            }
            // Example: with only store and time slot checked, groupfs is "门店,时段,".
            obj["groupfs"] = chk_item;
            return true;
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string where = string.Empty;
            // An empty item or value adds no condition.
            if (ls_item == string.Empty || ls_value == string.Empty) return where;
            if (ls_value != null) ls_value = ls_value.Replace("'", "''");
            switch (ls_item)
            {
                case "startdate":
                    where = string.Format(" and shop_repo.busdate>='{0}' ", ls_value);
                    break;
                case "enddate":
                    where = string.Format(" and shop_repo.busdate<='{0}' ", ls_value);
                    break;
                case "provider":
                    where = string.Format(" and shop_repo.type='供应商' and shop_repo.depart like '{1}' ", ls_item, ls_value);
                    break;

                case "organ":
                case "depart":

                    where = string.Format(" and shop_repo.{0} like '{1}%' ", ls_item, ls_value);
                    break;
                case "sortlen":
                    where = string.Format(" and ((shop_repo.type='类别' and length(shop_repo.depart)='{0}') or shop_repo.type<>'类别') ", ls_value);
                    break;
                case "groupfs":
                    where = string.Format(" and ',{0},' like concat('%,',shop_repo.type,',%') ", ls_value);
                    break;
            }
            return where;
        }
    }
}
