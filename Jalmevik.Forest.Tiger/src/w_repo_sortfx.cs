/*
 * A category summary report with drill-down. Double-clicking a row that is not a commodity sets
 * jquery["cursort"] to that row's code and reruns the query. The return action cuts cursort back
 * to a shorter length listed in is_sortfj and reruns it. Two check boxes show or hide the store
 * and business-mode columns and record their labels in xs_organ and xs_jyfs. ModifyQueryData joins
 * those labels into "hzfs".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Data;


using g;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_sortfx : w_basic_zgreport
    {
        /// <summary>
        /// 分类汇总
        /// </summary>
        public String is_sortfj = string.Empty;
        public string as_parm = string.Empty;
        /// <summary>
        /// Built in SetFormLayout and read by index in ue_initializtion, so the layout must exist
        /// first.
        /// </summary>
        private GroupBox gbox2;
        /// <summary>
        /// Holds the check box label while checked and is empty otherwise; ModifyQueryData reads
        /// it.
        /// </summary>
        private string xs_organ = String.Empty;
        private string xs_jyfs = string.Empty;

        public w_repo_sortfx()
        {


        }

        public override void SetFormLayout()
        {

            base.SetFormLayout();
            QuickBox.Visible = false;
            Panel btn1 = CreateHButtonPanel("返回上一级", 5, 0);

            panel1.Controls.Add(btn1);
            btn1.Location = new Point(20, (panel1.Height - btn1.Height) / 2);

            gbox2 = CreateHCheckBox("分门店显示,分经营方式", "分门店显示", 5, "", 0, 16);

            panel1.Controls.Add(gbox2);
            gbox2.Left = btn1.Right + 20;

            gbox2.Width += 50;

            gbox2.Text = "";
            gbox2.Top = -2;

            // The hint sits 30 to the right of the check boxes, 30 above the panel's bottom.
            label1.Location = new Point(gbox2.Right + 30, panel1.Height-30);
            label1.Text = "提示：双击结果行显示明细！";
            label1.ForeColor = Color.Gray;
            label1.Font = new Font(this.Font.FontFamily, 10.5f);

            
            label1.Visible = true;



        }
        public override void ue_initializtion()
        {
            is_query_window = "dw_repo_sortfx_query";

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_sortfx";

            base.ue_initializtion();
            dw_report.SetRedrawOff();

            dw_report.SetRedrawOn();
 

            DataWindowClearDate = "NO";

          

            is_sortfj = "," + Program.GetSystemConfig("SORT_FJ", "message", "") + ",";
            // A comma-separated list of code lengths that mark category levels, used by
            // RightMenuClicked.
            is_sortfj = GetWindowConfig("w_sys_sort_set","SORT_FJ", "message", "");
            // Applies the boxes' initial states to the columns and the xs_ fields before any
            // query.
            chk1_CheckedChanged(gbox2.Controls[0], null);
            chk1_CheckedChanged(gbox2.Controls[1], null);
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string tag0 = string.Empty;
            string tag1 = string.Empty;
            Sybase.DataWindow.ObjectAtPointer clickedat;
            int clickrow;
            string clicked;
            bool br_valid=false;

            clickedat = dw_report.ObjectUnderMouse;
            clickrow = clickedat.RowNumber;
            clicked = clickedat.Gob.Name;

            // Ignored unless a query exists, the row is between 1 and the row count, an object was
            // hit and both code and type are present.
            if (jquery == null) return;
            if (clickrow <= 0) return;
            if (clickrow > dw_report.RowCount) return;
            if (clicked == String.Empty) return;
            tag0 = dw_report.IsItemNull(clickrow, "code") ? string.Empty : dw_report.GetItemString(clickrow, "code");
            tag1 = dw_report.IsItemNull(clickrow, "type") ? string.Empty : dw_report.GetItemString(clickrow, "type");
            if (tag0 == String.Empty || tag1==String.Empty) return;

            if (tag1 == "商品")
            {

            }
            else {

                // The clicked category code becomes the current sort and the saved query reruns
                // with it; commodity rows do nothing.
                jquery["cursort"] = tag0;

                br_valid = GetQueryResult(null, jquery);
            }
        }

        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);

            // Drops the code entry from the query data built by the base.
            qs.Remove("code");
            
            return qs;

        }

        public override void RightMenuClicked( object sender, EventArgs e)
        {
            string ls_item = "返回上一级";
            string ls_sortfx = string.Empty;
            string cursort = string.Empty;
            string curcode = string.Empty;
            bool br_valid = false;

            if (!(dw_report.RowCount > 0)) return;
            // ls_item is fixed, so only the return branch runs, and only when the report has rows.
            switch (ls_item)
            {
                case "返回上一级":
                    cursort = dw_report.IsItemNull(1, "type") ? string.Empty : dw_report.GetItemString(1, "type");
                    if (cursort == string.Empty) return;
                    if (cursort=="商品")
                    {
                        curcode = dw_report.IsItemNull(1, "sort") ? string.Empty : dw_report.GetItemString(1, "sort");
                    }
                    else {

                        curcode = dw_report.IsItemNull(1, "code") ? string.Empty : dw_report.GetItemString(1, "code");
                    }
                    // The sort saved in jquery is what gets trimmed.
                    curcode = jquery.GetString("cursort");
                    // Lengths are tried from one less than the code length downward: with "2,4,6"
                    // and "010203", 5 fails and 4 gives "0102"; if none match, the sort becomes
                    // empty.
                    for (int i = curcode.Length -1 ; i > 0; i--)
                    {
                        if (("," + is_sortfj + ",").IndexOf("," + i.ToString() + ",") >= 0)
                        {
                            ls_sortfx = curcode.Substring(0, i);
                            break;
                        }
                    }

                    jquery["cursort"] = ls_sortfx;

                    br_valid = GetQueryResult(null, jquery);
                    break;
                default:

                    break;
            }

        }

        //复选框状态改变事件
        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            bool lb_check = false;
            string as_text = string.Empty;
            int lsaimpointx = 0;
            int lsaimwidth = 0;
            int lsnewx = 0;

            // Each box is told apart by its text, so these labels must match those given to
            // CreateHCheckBox.
            if (!(sender is CheckBox)) return;

            lb_check = (sender as CheckBox).Checked;
            as_text = (sender as CheckBox).Text;

            dw_report.SetRedrawOff();

            if (as_text == "分门店显示")
            {
                if (lb_check == true)
                {
                    xs_organ = as_text;

                    dw_report.Modify("organ.visible=1");
                    
                    dw_report.Modify("organ.x=170");

                }
                else
                {
                    xs_organ = string.Empty;

                    dw_report.Modify("organ.visible=0");

                }

            }
            
                        if (as_text == "分经营方式")
            {
                if (lb_check == true)
                {
                    xs_jyfs = as_text;

                    dw_report.Modify("jyfs.visible=1");

                    // The business-mode column is placed 9 units right of costprice's right edge:
                    // X 1200 and width 300 give 1509.
                    lsaimpointx = int.Parse(dw_report.Describe("costprice.X"));//坐标位置
                    lsaimwidth = int.Parse(dw_report.Describe("costprice.Width"));//该字段宽度
                    lsnewx = lsaimpointx + lsaimwidth + 9;
                    dw_report.Modify("jyfs.x=" + lsnewx);

                }
                else
                {
                    xs_jyfs = string.Empty;

                    dw_report.Modify("jyfs.visible=0");

                }

            }
            dw_report.SetRedrawOn();
        }

        public override bool ModifyQueryData(g.xdic obj = null)
        {
            string ls_hzfs = string.Empty;

            string as_sumtype=string.Empty;

            if (obj == null) obj = new g.xdic();
            
            as_sumtype = "";
            // Both boxes give "分门店显示-分经营方式", only the second "-分经营方式", neither an empty string;
            // always returns true.
            if (xs_organ != string.Empty) as_sumtype += xs_organ;
            if (xs_jyfs != string.Empty) as_sumtype += "-"+xs_jyfs;
            obj["hzfs"] = as_sumtype;
            return true;

        }
   
    }
}
