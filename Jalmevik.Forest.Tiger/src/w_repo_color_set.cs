/*
 * Dialog that sets a percentage threshold and a color for each class of an ABC (three-class) or 28
 * (two-class) ranking analysis. The caller passes a g.xdic in Tag with the column, label text,
 * analysis type and any saved rows. OnLoad fills the color drop-down child from mycolor, then
 * either restores the saved rows or seeds default thresholds. cmdEnter_Click checks the
 * percentages and colors, puts the grid rows into Tag under "datainfo" and closes with OK.
 * cmdCancel_Click leaves an empty array in Tag and closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_repo_color_set : wpfc_w_response
    {
        public w_repo_color_set()
        {
            InitializeComponent();
            // Binds the grid to its DataWindow object; this has to happen before OnLoad calls
            // GetChild("color"), which looks up the drop-down child inside that object.
            this.dw_colora.LibraryList = "app_keeper.dll";
            this.dw_colora.DataWindowObject = "dw_basic_color_abc";
            this.cmdCancel.Click +=new EventHandler(cmdCancel_Click);
            this.cmdEnter.Click += new EventHandler(cmdEnter_Click);
            // Pairs each display name with a color value stored as a string; OnLoad copies every
            // pair into the color drop-down, and the default rows below use three of these values.
            this.mycolor.Add("红色", "255");
            this.mycolor.Add("橙色",   "42495");
            this.mycolor.Add("黄色", "65535");
            this.mycolor.Add("绿色", "32768");
            this.mycolor.Add("青色", "16776960");
            this.mycolor.Add("蓝色", "16711680");
            this.mycolor.Add("紫色", "16711808");
            this.mycolor.Add("透明",  "536870912");
        
        
        
        }
        #region 自定义变量部分
        Sybase.DataWindow.DataWindowChild idwc_child = null;
        Sybase.DataWindow.DataWindowChild idwc_color = null;
        /// <summary>
        /// Saved rows passed in by the caller; null or an empty list means OnLoad seeds the grid
        /// with defaults instead.
        /// </summary>
        public List<g.xdic> Listitem = null;
        string ls_text = string.Empty;
        string ls_column = string.Empty;
        string ls_type = string.Empty;
        /// <summary>
        /// Colors for classes A, B and C; cmdEnter_Click reads them again from the grid before
        /// comparing them, so the values set in OnLoad are not the ones it checks.
        /// </summary>
        string ls_cola = string.Empty;
        string ls_colb = string.Empty;
        string ls_colc = string.Empty;
        g.xdic mycolor = new g.xdic();
        #endregion
        #region 窗口加载 初始化各种动作
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            int row = 0;
            // Tag is expected to hold the keys column, text, type and datainfo; each as cast
            // leaves its field null when the entry has another type, and if Tag is not a g.xdic
            // every field keeps its default.
            if (this.Tag is g.xdic)
            { 
                g.xdic xtp = this.Tag as g.xdic;
                this.ls_column = xtp["column"] as string;
                this.ls_text = xtp["text"] as string;
                this.ls_type = xtp["type"] as string;
                this.Listitem = xtp["datainfo"] as List<g.xdic>;
            }
            label2.Text = ls_text;
            // Only the types ABC and 28 are handled; any other type returns here, leaving the grid
            // empty and only label2 filled.
            if (this.ls_type != "ABC" && this.ls_type != "28")
            { 
                return;
            }
            // The title is set for ABC here and replaced below for type 28.
            this.Text = "ABC分析颜色设置";
            #region 颜色
            if (this.ls_type == "ABC")
            {
                this.label1.Text = "ABC分析说明：指定某数据列按从大到小排序,从第一行开始累计其数值,当累计到某行时的合计数占总值的第一百分比时(一般为60%),以上行数称为A类;继续累计,当累计到某行时的合计数占总值的第二百分比时(一般为85%),从第一百分比到第二百分比之间的行称为B类;其余称为C类!";
            }
            else
            {
                this.label1.Text = "28分析说明：指定某数据列按从大到小排序,从第一行开始累计其数值,当累计到某行时的合计数占总值的80%时,以上行数称为A类;其余称为B类!";
                this.Text = "28分析颜色设置";
            }
            // Without an analysis column the grid stays empty.
            if (this.ls_column != null && this.ls_column != string.Empty)
            {
                
                this.dw_colora.SetRedrawOff() ;
                idwc_color = this.dw_colora.GetChild("color");
                foreach(KeyValuePair<string,object> kv in this.mycolor)
                {
                    // InsertRow(0) appends after the last row, so the drop-down lists the colors
                    // in the order mycolor enumerates them.
                    row = idwc_color.InsertRow(0);
                    idwc_color.SetItemString(row, "name", kv.Key);
                    idwc_color.SetItemString(row, "nums", kv.Value.ToString());
                
                }
                idwc_color.SetRow(1);
                if (this.Listitem == null || this.Listitem.Count <= 0)
                {
                    // Defaults: ABC gets three rows ending at 60, 85 and 100 percent, and type 28
                    // gets two rows ending at 80 and 100. Rows are 1-based, so the color setters
                    // below address them as 1, 2 and 3.
                    row = this.dw_colora.InsertRow(0);
                    if (this.ls_type == "ABC")
                    {
                        this.dw_colora.SetItemString(row, "mycol", "A类:结束行占比%");
                        this.dw_colora.SetItemString(row, "bltype", ls_type);
                        this.dw_colora.SetItemDecimal(row, "bl", new decimal(60));
                        row = this.dw_colora.InsertRow(0);
                        this.dw_colora.SetItemString(row, "mycol", "B类:结束行占比%");
                        this.dw_colora.SetItemString(row, "bltype", ls_type);
                        this.dw_colora.SetItemDecimal(row, "bl", new decimal(85));
                        row = this.dw_colora.InsertRow(0);
                        this.dw_colora.SetItemString(row, "mycol", "C类:结束行占比100%");
                        this.dw_colora.SetItemString(row, "bltype", "xxx");
                        this.dw_colora.SetItemDecimal(row, "bl", new decimal(100));
                    }
                    else
                    {
                        // The 28 branch reuses the row already inserted above and sets no bltype.
                        this.dw_colora.SetItemString(row, "mycol", "A类:占比0~80%");
                        this.dw_colora.SetItemDecimal(row, "bl", new decimal(80));
                        row = this.dw_colora.InsertRow(0);
                        this.dw_colora.SetItemString(row, "mycol", "B类:占比80%~100%");
                        this.dw_colora.SetItemDecimal(row, "bl", new decimal(100));
                    }
                    this.dw_colora.SetItemString(1, "color", "255");
                    ls_cola = "255";
                    this.dw_colora.SetItemString(2, "color", "65535");
                    ls_colb = "65535";
                    if (this.ls_type == "ABC")
                    {
                        this.dw_colora.SetItemString(3, "color", "32768");
                        this.ls_colc = "32768";
                    }
                }
                else
                { 
                    // If reading any saved row throws, loading stops at that point and the rows
                    // already inserted stay in the grid.
                    try
                    {
                        foreach (g.xdic myxdic in this.Listitem)
                        {
                            row = this.dw_colora.InsertRow(0);
                            this.dw_colora.SetItemString(row, "mycol", ForestJson.GetItemString(myxdic, "mycol"));
                            this.dw_colora.SetItemDecimal(row, "bl", ForestJson.GetItemInt32(myxdic, "bl"));
                            this.dw_colora.SetItemString(row, "color", ForestJson.GetItemString(myxdic, "color"));
                            this.dw_colora.SetItemString(row, "bltype", ForestJson.GetItemString(myxdic, "bltype"));
                        }
                    }
                    catch
                    { 
                        return;
                    }
                }
                this.dw_colora.SetRedrawOn();
            
            }
            #endregion
        }
        #endregion
        #region 窗口确认按钮点击

        private void cmdEnter_Click(object sender,EventArgs e)
        {
            int a = 0;
            int b = 0; 
            // AcceptText commits the cell being edited, so the reads below see the user's last
            // entry.
            this.dw_colora.AcceptText();
            this.ls_cola = this.dw_colora.GetItemString(1, "color");
            this.ls_colb = this.dw_colora.GetItemString(2, "color");
            // Type 28 has no third row, so C gets a fixed placeholder that only the ABC branch
            // overwrites; the distinct-color test then in effect compares A with B.
            this.ls_colc = "9999";
            // A null percentage counts as 0 in the checks below.
            a = this.dw_colora.IsItemNull(1, "bl")  ? 0 : 	this.dw_colora.GetItemInt32(1,"bl");
            b = this.dw_colora.IsItemNull(2, "bl") ? 0 : this.dw_colora.GetItemInt32(2,"bl");
            if (this.ls_type == "ABC")
            {
                // Example: a=60 and b=85 pass both checks; a=100 fails this range check; a=85 with
                // b=60 fails the order check below. Type 28 skips both checks.
                if (a >= 0 && b >= 0 && a < 100 && b < 100)
                { }
                else
                {
                    MessageBox.Show("比例设置错误！第一行第二行百分比必须介于0-100之间");
                    return;
                }
                if (a >= b)
                {
                    MessageBox.Show("比例设置错误,第二行百分比必须大于第一行百分比！");
                    return;
                }
                this.ls_colc = this.dw_colora.GetItemString(3, "color");
            }
            // If any two colors match, the user is asked whether to continue; answering No returns
            // and leaves the dialog open.
            if ((this.ls_cola != this.ls_colb && this.ls_cola != this.ls_colc && this.ls_colb != this.ls_colc))
            { 
            
            }
            else
            {
                if (MessageBox.Show("有两个类型的颜色相同,是否继续？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    

                }
                else
                {
                    return;
                }
            }
            // Every row from 1 to RowCount is exported and stored under datainfo, the same key
            // OnLoad reads, so a returned Tag can be passed back in to restore the rows.
            List<g.xdic> mylist = this.dw_colora.ExportJson(1, this.dw_colora.RowCount, "", "");
            this.Tag = new g.xdic("datainfo", mylist);
            this.DialogResult =System.Windows.Forms.DialogResult.OK;
        }
        #endregion

        #region 窗口取消按钮点击
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // An empty array instead of a g.xdic lets the caller tell a cancel from a confirmed
            // result by the type of Tag.
            this.Tag = new object[] {};
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        #endregion
    }
}
