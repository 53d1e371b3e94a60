/*
 * A sales summary report whose grouping (store, department, provider or a category level) is
 * chosen with a row of radio buttons. Changing the choice reloads the report definition, hides one
 * column, stores the choice in is_type and reloads data. ModifyQueryData writes is_type into the
 * query dictionary under "type". LoadDataWindowData runs a first query covering today only for the
 * current organ.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


using g;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_sell_cur : w_basic_zgreport
    {
        /// <summary>
        /// 显示批发数据
        /// 统计方式：门店、机构、供应商、大类
        /// </summary>
         public string is_type = "门店";

        /// <summary>
        /// Registers two settings for this form: a "DisplayFS" list box whose tab- and
        /// slash-separated value offers three choices with "所有销售" as default, and a free-text
        /// "remark".
        /// </summary>
        public w_repo_sell_cur()
        {

            (appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>{
                                                                                    new xdic{{"code","DisplayFS"},{"title","显示数据"},{"type","listbox"},{"value","所有销售\t所有销售/收银销售\t收银销售/"},{"default","所有销售"},{"tips","是否显示批发销售数据"}},
                                                                                    new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}}
             };
            
            
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The radio labels come from the comma list, with "门店" selected first, matching the
            // default of is_type.
            GroupBox gbox1 = CreateHRedioBox("门店,部门,供应商,大类,中类,三级类,明细类别", "门店", 10,"");

            panel1.Controls.Add(gbox1);
            QuickBox.Visible = false;
            label1.Visible = false;

            // Centers the group vertically in the panel: a panel 60 high and a box 40 high give y
            // = 10.
            gbox1.Location = new Point(100, (panel1.Height - gbox1.Height) / 2);
            gbox1.Text = "查询方式";

            Panel btn1 = CreateHButtonPanel("重新计算客单价", 5, 99);
            panel1.Controls.Add(btn1);
            btn1.Location = new Point(gbox1.Right + 30, (panel1.Height - btn1.Height) / 2 + 8);

        }

        public override void ue_initializtion()
        {
            // The query window and report object are assigned before the base initialization, so
            // it runs with them in place.
            is_query_window = "dw_repo_sell_cur_query";

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_sell_cur";

            base.ue_initializtion();


            dw_report.Modify("organ.visible=0");

            // When a center ID is set, the query is limited to departments whose branch is the
            // current organ code.
            if (CenterID != String.Empty)
                    QueryFilter = String.Format("depart:branch_id='{0}'", SYS.organ_code);

            DataWindowClearDate="NO";
        }



        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String ls_tag = string.Empty;
            // Unchecking a button also raises this event; only the newly checked button is
            // handled.
            if (!(sender as RadioButton).Checked) return;

            ls_tag = (sender as RadioButton).Tag.ToString();

            if (!(sender as RadioButton).Checked) return;

            dw_report.SetRedrawOff();

            // Clearing and reassigning the object reloads a fresh definition, discarding
            // visibility changes made for the previous choice.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = "dw_repo_sell_cur";
            switch (ls_tag)
            {
                // Store grouping hides the organ column; every other grouping hides the business
                // date column instead.
                case "门店":
                    dw_report.Modify("organ.visible=0");
                    break;
                default:
                    dw_report.Modify("busdate.visible=0");

                    break;
            }

            // Remembered so ModifyQueryData sends it with the next query.
            is_type = ls_tag;
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();

        }
        public override void LoadDataWindowData(object obj)
        {


            xdic qs = new xdic();
            qs["startdate"] = DateTime.Today;
            qs["enddate"] = DateTime.Today;
            qs["organ"] = SYS.organ;

            ue_query(qs);


        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            if (obj == null) obj = new g.xdic();
            obj["type"] = is_type;

            return true;

        }

   
    }
}
