/*
 * Report windows for shop data, plus a button that records a keyboard key. Each report window sets
 * its data table and query window, runs the base initialization, and then binds its DataWindow
 * object. Several windows rebuild their report layout from a radio-button mode: they hide columns
 * or rewrite the SELECT. Default query values are added to the query dictionary in
 * ModifyDefaultQueryData. KeyButton asks its grandparent w_keymap whether a key is already taken
 * before storing it, then repaints itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using g;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    public class w_r_balance_invoice_two : w_basic_shop_report
    {
        //构造函数
        public w_r_balance_invoice_two()
        {
            // The constructor sets this flag to "NO" before initialization runs.
            // w_shop_repo_commodity_grid sets "YES" only after its base initialization.
            DataWindowClearDate = "NO";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            //参数
            DSTable = "cur_stock";
            // The table and query window are assigned before the base initialization, so both
            // values are already in place when it runs.
            is_query_window = "dw_r_balance_invoice_two_query";

            base.ue_initializtion();

            // The library list is set before the object name, so the DataWindow object can be
            // found in those libraries when it is loaded.
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_balance_invoice_two";
        }

        /// <summary>
        /// 执行查询SQL
        /// </summary>
        /// <param name="zg1">通讯</param>
        /// <param name="ShopCode">门店代码</param>
        /// <returns>返回值</returns>
        public override bool ConnectToServer(ref IForestConnection zg1, string ShopCode)
        {
            // The current query type is saved so that it can be put back once the connection call
            // returns.
            String sold_query = dw_report.is_QueryType;
            bool result = false;

            // Connects in "select" mode, then puts back the query type that was set before.
            dw_report.is_QueryType = "select";
            result = base.ConnectToServer(ref zg1, ShopCode);
            dw_report.is_QueryType = sold_query;

            return result;
        }

        /// <summary>
        /// 查询返回数据，然后加载
        /// </summary>
        /// <param name="zg1">通讯</param>
        /// <param name="qs">查询条件</param>
        /// <returns>返回值</returns>
        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            bool result = false;

            // The type is set to "procedure" both before and after the base call, so after the
            // call it stays "procedure" rather than returning to its earlier value.
            dw_report.is_QueryType = "procedure";
            result = base.GetQueryResult(zg1, qs, as_curentid);
            dw_report.is_QueryType = "procedure";

            return result;
        }

        /// <summary>
        /// 生成函数
        /// </summary>
        /// <param name="dw_source">可视化数据窗口，暂时无用</param>
        /// <param name="ls_sql">数据窗口的原始SQL字符串</param>
        /// <returns>返回值</returns>
        public override string GenerateProcedureString(n_dwobject dw_source, string ls_sql)
        {
            string ld_result = string.Empty;

            ld_result = base.GenerateProcedureString(dw_source, ls_sql);
            // Every "dbo." prefix is removed and every "608201" becomes "%". For example, "exec
            // dbo.p_x '608201'" becomes "exec p_x '%'".
            ld_result = ld_result.Replace("dbo.", "").Replace("608201", "%");

            return ld_result;
        }

        /// <summary>
        /// 额外的sql规则修改
        /// </summary>
        /// <param name="dic">dic对象，将被修改</param>
        /// <returns>返回值</returns>
        public override bool SetOtherQueryCondition(xdic dic)
        {
            // Each '#' in the "sql" entry is turned into a comma, so "a#b" becomes "a,b". The
            // method always reports success.
            dic["sql"] = ForestJson.GetItem(dic,"sql").Replace("#", ",");

            return true;
        }
        
        /// <summary>
        /// 额外的查询选择方式
        /// </summary>
        /// <returns> 返回值 </returns>
        public override object SetChooseInfo()
        {
            // Links control b_1 to the moreorgan column and offers the organ list stored in
            // Program.OrganInfo as its choices.
            xdic dic = new xdic();

            dic["ControlName"] = "b_1";
            dic["DataColumn"] = "moreorgan";
            dic["ChooseItems"] = Program.OrganInfo["OrganList"];

            return dic;
        }

        /// <summary>
        /// 设置默认查询值
        /// </summary>
        /// <param name="qs">查询属性值</param>
        public override void ModifyDefaultQueryData(xdic qs)
        {
            // The result starts and ends with a comma and empty entries are skipped. An OrganList
            // of "A,,B" gives ",A,B,", and an empty list gives ",". This form lets a code be
            // matched as ",code,".
            String moreorgan = ",";
            String organ = string.Empty;

            base.ModifyDefaultQueryData(qs);

            foreach (string org in Program.OrganInfo.GetString("OrganList").Split(','))
            {
                organ = org;

                if (organ == string.Empty)
                {
                    continue;
                }

                moreorgan = moreorgan + organ + ",";
            }

            qs["moreorgan"] = moreorgan;
        }

    }

    public class w_shop_acc_sale : w_basic_shop_report
    {
        /// <summary>
        /// The default matches the radio button selected in SetFormLayout, and it is sent as "type"
        /// in ModifyDefaultQueryData.
        /// </summary>
        public string is_type = "商品汇总";
        /// <summary>
        /// Filled from dw_report.config the first time a radio mode is applied, then reused on
        /// later switches.
        /// </summary>
        public List<xdic> __config = null;
        public string __isql = null;
        public w_shop_acc_sale()
        {
        }

        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_shop_acc_sale_query";

            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_shop_acc_sale";

            // The original SELECT is captured once, after the object is bound. Every regenerated
            // query starts from this text, not from the last modified one.
            __isql = dw_report.Describe("DataWindow.Table.Select");
        }

        public override void SetFormLayout()
        {
            GroupBox box_radio;
            base.SetFormLayout();
            // Builds the mode choices from the comma list, with "商品汇总" preselected.
            box_radio = CreateHRedioBox("明细,汇总,商品汇总,门店汇总,门店每日,商场每日", "商品汇总", 10, "");
            panel1.Controls.Add(box_radio);
            // Places the box 20 pixels right of QuickBox and centres it vertically: a panel 40
            // high with a box 30 high gives y = 5.
            box_radio.Location = new Point(this.QuickBox.Right + 20, (this.panel1.Height - box_radio.Height) / 2);
            box_radio.Text = "查询方式";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String ls_radio = string.Empty;
            String ls_dw = string.Empty;
            String ls_col = string.Empty;
            String ls_col1 = string.Empty;
            String ls_col2 = string.Empty;
            String ls_cols = ",";
            String ls_where = string.Empty;
            String ls_sql = string.Empty;

            // The sender may be a mode name passed directly, or a RadioButton whose Tag holds the
            // mode. CheckedChanged fires for the button being cleared as well as the one being
            // checked, so events from unchecked buttons are ignored.
            if (sender != null && sender is string)
                ls_radio = sender as string;
            else
            {
                if ((sender as RadioButton).Checked == false) return;
                ls_radio = (sender as RadioButton).Tag.ToString();
            }

            if (__config == null) __config = dw_report.config;

            // Only "汇总" and "商品汇总" name columns to hide. Every other mode leaves ls_col empty, so
            // all listed columns keep their width.
            switch (ls_radio)
            {
                case "明细":
                    break;
                case "汇总":
                    ls_col = ",busdate,kd,";
                    break;
                case "商品汇总":
                    ls_col = ",busdate,organ,depart,kd,";
                    break;
            }
            dw_report.SetRedrawOff();

            // Takes the visible column entries of the detail band from the config. Listed columns
            // get width 0. The others get back their configured width and are added to ls_cols.
            // For example, in "汇总" mode kd.width becomes 0 and code keeps its width, so ls_cols
            // becomes ",code,".
            List<xdic> li = __config.FindAll(row => row.GetString("band") == "detail" && row.GetInt32("visible") == 1 && row.GetString("type") == "column");
            foreach (xdic row in li)
            {
                if (ls_col.IndexOf("," + row.GetString("name") + ",") >= 0)
                {
                    dw_report.Modify(row.GetString("name") + ".width=0");
                    continue;
                }
                dw_report.Modify(row.GetString("name") + ".width=" + row.GetString("width"));
                ls_cols = ls_cols + row.GetString("name") + ",";
            }

            ls_where = " where account.code=commodity.code and account.resume in ('销售','销售退货') ";
            // Element 0 of the result is used as the select list and element 1 as the group-by
            // list, both built from the original SQL and the kept columns.
            string[] arg = DynamicSQLGroup(__isql, ls_cols);

            // Joins account to commodity on code and keeps only the two sales entries. The SQL is
            // wrapped in double quotes inside Modify, so it must not contain a double quote
            // itself.
            ls_sql = "select " + arg[0] + " from account,commodity " + ls_where + "\r\n group by " + arg[1];
            dw_report.Modify("DataWindow.Table.Select=\"" + ls_sql + "\"");
            dw_report.SetRedrawOn();

        }
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["type"] = is_type;
        }
    }

    class w_shop_commodity_online : w_basic_zgreport
    {

        public w_shop_commodity_online()
        {
            // Adds the save-to-spreadsheet item to the menus this window offers.
            is_MenuItems += ",m_savexls";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Hides the split container, moves panel1 onto the form docked at the top, and places
            // dw_report just below it at 300 by 500.
            this.splitContainer1.Visible = false;
            panel1.Parent = this;
            panel1.Dock = DockStyle.Top;
            dw_4.BringToFront();

            dw_report.Width = 300;
            dw_report.Height = 500;
            dw_report.Location = new Point(10,panel1.Bottom);
            dw_report.ScrollBars = DataWindowScrollBars.SmallHorizontalScrollBar;
            dw_report.Visible = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The tree panel is shown after the base load, then the layout is recalculated for the
            // new visibility.
            panelTree.Visible = true;
            this.ue_resize();

        }

        /// <summary>
        /// Becomes true once ue_query runs, and nothing in this class sets it back. After that,
        /// DataWindowImportString no longer replaces the report contents.
        /// </summary>
        public bool isRetreiveData = false;

        /// <summary>
        /// While no query has run, clears the report and loads the given string as text rows, with
        /// redraw off during the change.
        /// </summary>
        public void DataWindowImportString(string as_result)
        {
            if (isRetreiveData==false)
            {
                dw_report.SetRedrawOff();
                dw_report.Reset();
                dw_report.ImportString(as_result, FileSaveAsType.Text);
                dw_report.SetRedrawOn();
            }
        }

        public override bool ue_query()
        {
            isRetreiveData = true;
            return base.ue_query();
        }

    }

    public class w_shop_report_stock : w_basic_shop_report
    {
        public string is_type = "商品汇总";
        public w_shop_report_stock()
        {
        }
        
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Applies the default mode at load by passing the mode name as a string. This matches
            // the button preselected in SetFormLayout.
            radio_CheckedChanged("商品汇总",null);
        }

        public override void ue_initializtion()
        {
            DSTable = "cur_stock";
            is_query_window = "dw_basic_shop_report_query";

            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_shop_acc_stock";
        }

        public override void SetFormLayout()
        {
            GroupBox box_radio;
            base.SetFormLayout();
            box_radio = CreateHRedioBox("明细,汇总,商品汇总,门店汇总", "商品汇总", 10, "");
            panel1.Controls.Add(box_radio);
            box_radio.Location = new Point(this.QuickBox.Right + 20, (this.panel1.Height - box_radio.Height) / 2);
            box_radio.Text = "查询方式";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            String ls_radio = string.Empty;
            String ls_dw = string.Empty;
            String ls_col = string.Empty;
            String ls_col1 = string.Empty;
            String ls_col2 = string.Empty;
            String ls_organ = string.Empty;

            if (sender != null && sender is string)
                ls_radio = sender as string;
            else
            {
                if ((sender as RadioButton).Checked == false) return;
                ls_radio = (sender as RadioButton).Tag.ToString();
            }
            // Records the mode so that ModifyDefaultQueryData sends it as "type".
            is_type = ls_radio;
            
            // The object is cleared and then reassigned under the same name, so it is loaded
            // again. Visibility and position changes from the previous mode do not carry over.
            ls_dw = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_dw;

            // ls_col lists the only columns to keep visible. ls_col2 lists visible columns to
            // hide. Only the first four modes come from the radio box; the rest can only be
            // reached by passing a name as the sender.
            switch (ls_radio)
            {
                case "明细":
                    ls_col2 = "nums,sum_price_zj,sum_price_tj,main_provider,sum_day";
                    break;
                case "汇总":
                    ls_col2 = "busdate,nums,acceptid,price_statu,main_provider,sum_day";
                    break;
                case "商品汇总":
                    ls_col2 = "busdate,organ,depart,nums,acceptid,price_statu,provider,sum_day";
                    break;
                case "类别":
                    dw_report.Modify("sort.x=200");
                    dw_report.Modify("sort.width=600");
                    ls_col = "nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sort,sum_day";
                    break;
                case "供应商":
                case "供应商汇总":
                    dw_report.Modify("provider.x=200");
                    dw_report.Modify("provider.width=1100");
                    ls_col = "nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider,sum_day";
                    break;
                case "门店供应商":
                    dw_report.Modify("provider.x=200");
                    dw_report.Modify("provider.width=1100");
                    ls_col = "organ,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,provider,sum_day";
                    break;
                case "门店汇总":
                    ls_col = "organ,comer,nums,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj,sum_day";
                    break;
                case "门店每日":
                    ls_col = "organ,busdate,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj";
                    break;
                case "商场每日":
                    ls_col = "busdate,nums,comer,amount,sum_cost,sum_price,date_1,date_2,date_4,date_5,sum_price_zj,sum_price_tj";
                    break;
            }
            // Both lists are wrapped in commas for ",name," matching, and compute_1 is always
            // added to a non-empty keep-list. In "门店汇总" mode, organ stays visible and busdate is
            // hidden.
            ls_col = ls_col == string.Empty ? string.Empty : ",compute_1," + ls_col + ",";
            ls_col2 = ls_col2 == string.Empty ? string.Empty : "," + ls_col2 + ",";
            // Only columns that are visible at this point are checked. A column already hidden
            // stays hidden.
            foreach (DataWindowColumn col in dw_report.dwColumn)
            {
                if (col.Visible == false) continue;

                if (ls_col != string.Empty)
                {
                    if (ls_col.IndexOf("," + col.ColumnName + ",") < 0)
                    {
                        ls_col1 = col.ColumnName + ".visible=0";
                        dw_report.Modify(ls_col1);
                    }
                }

                if (ls_col2.IndexOf("," + col.ColumnName + ",") >= 0)
                {
                    ls_col1 = col.ColumnName + ".visible=0";
                    dw_report.Modify(ls_col1);
                }
            }
            // After the hiding pass, t_date1 and compute_8 are always shown again at fixed x
            // positions.
            dw_report.Modify("t_date1.visible=1");
            dw_report.Modify("t_date1.x=2245");
            dw_report.Modify("compute_8.visible=1");
            dw_report.Modify("compute_8.x=338");

            ls_organ = base_function.GetLocalComputerName();
            // Loads child data in "local" mode. Then InsertRow(0) appends one empty row so the
            // report shows a row after the mode change.
            this.DataWindowChildLoadInfo("local");

            dw_report.InsertRow(0);

            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// 设置哪些列可见
        /// </summary>
        /// <returns>成功</returns>
        public override bool SetColumnVisible(IForestConnection  zg1, string as_organ_code)
        {
            // For organ 601901 only, commodity_price is hidden. Any exception from Modify is
            // swallowed. The method returns true in every case.
            if (as_organ_code=="601901")
            {
                dw_report.SetRedrawOff();
                try
                {
                    dw_report.Modify("commodity_price.visible=0");
                }
                catch
                { 
                }
                dw_report.SetRedrawOn();
            }
            return true;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["type"] = is_type;
        }
    }

    public class w_shop_repo_account_prov : w_basic_shop_report
    {
        public w_shop_repo_account_prov()
        {
        }

        public override void ue_initializtion()
        {
            DSTable = "cur_stock";
            is_query_window = "w_shop_repo_account_prov_query";

            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_shop_repo_account_prov";

        }
    }

    public class w_shop_repo_account_prov_query : w_basic_query
    {
        public w_shop_repo_account_prov_query()
        {
            // The button handler is attached in the constructor, so it is active for the whole
            // life of the query window.
            dw_1.ButtonClicked += new ButtonClickedEventHandler(dw_1_ButtonClicked);
        }

        private void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            DataWindowChild dwc = null;
            String llShop = String.Empty, ls_shoplist = String.Empty;

            dwc = dw_1.GetChild("shop");
            llShop = dwc.Describe("DataWindow.Data");
            // A null shoplist is read as an empty string.
            ls_shoplist = dw_1.IsItemNull(1, "shoplist") ? String.Empty : dw_1.GetItemString(1, "shoplist");

            // Opens the chooser as a modal dialog with the current corporation and library list.
            w_basic_choose w = new w_basic_choose();
            w.is_corpid = SYS.corpid;
            w.dw_1.LibraryList = is_LibraryList;
            DialogResult result = w.ShowDialog();

            // If the dialog closes with any result other than OK, the current shoplist is left
            // unchanged.
            if (result != DialogResult.OK) return;

            // The chooser's Tag is written into shoplist on the current row.
            dw_1.SetItemString(dw_1.il_CurrentRow, "shoplist", w.Tag.ToString());
        }
    }

    public class w_shop_repo_commodity_grid : w_basic_shop_report
    {
        public w_shop_repo_commodity_grid()
        {
        }


        public override void ue_initializtion()
        {
            DSTable = "commodity";
            is_query_window = "dw_shop_commodity_query";

            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_commodity_grid";
            // The flag is set after the base initialization has already run.
            DataWindowClearDate = "YES";
        }

        public override string AddProviderToQuery(string ls_sql, string ls_provider_list)
        {

            // The provider list is placed inside the IN parentheses exactly as given, then added
            // to the WHERE clause through gf_add_where_union.
            ls_sql = base_function.gf_add_where_union(ls_sql, " and commodity.provider in (" + ls_provider_list + ")", 0);

            return ls_sql;
        }

        /// <summary>
        /// 设置哪些列可见
        /// </summary>
        /// <returns>成功</returns>
        public override bool SetColumnVisible(IForestConnection zg1, string as_organ_code)
        {
            // For organ 601901, both price and memprice are hidden. The method always returns
            // true.
            if (as_organ_code == "601901")
            {
                dw_report.SetRedrawOff();
                dw_report.Modify("price.visible=0");
                dw_report.Modify("memprice.visible=0");
                dw_report.SetRedrawOn();
            }
            return true;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            // Assigning a new dictionary only changes the local parameter. The caller's qs is left
            // as it was, and the base defaults are not applied.
            qs = new xdic();
        }
    }

    //键盘功能定义
    class KeyButton : Button
    {
        #region "属性定义"

        /// <summary>
        /// Code is drawn at the bottom left and Function at the top centre of the button.
        /// </summary>
        public String Code { get; set; }
        public String Function { get; set; }

        public Keys KeyCode { get; set; }

        /// <summary>
        /// Captured in OnCreateControl, so IsModified compares KeyCode with the key held when the
        /// control was created.
        /// </summary>
        Keys DefaultKeyCode { get; set; }

        public String KeyTag { get; set; }

        public Boolean IsModified
        {
            get
            {
                return KeyCode != DefaultKeyCode;
            }
        }

        #endregion

        #region "事件"

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            DefaultKeyCode = KeyCode;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            StringFormat sf = new StringFormat();
            RectangleF rect = new RectangleF(0, 0, this.Width, this.Height);
            rect.Inflate(-4, -4);

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
            pevent.Graphics.DrawString(Function, this.Font, Brushes.Blue, rect, sf);
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Far;
            pevent.Graphics.DrawString(Code, this.Font, Brushes.DarkSalmon, rect, sf);

            // When a key is assigned, KeyTag (or the key name if KeyTag is empty) is drawn in the
            // centre. The key's number is drawn at the bottom right. Keys.F1, for example, shows
            // "F1" and "112".
            if (KeyCode != 0)
            {

                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                if ((KeyTag != null) && (KeyTag != ""))
                {
                    pevent.Graphics.DrawString(KeyTag, this.Font, Brushes.DarkRed, rect, sf);
                }
                else
                {
                    pevent.Graphics.DrawString(KeyCode.ToString(), this.Font, Brushes.DarkRed, rect, sf);
                }
                sf.Alignment = StringAlignment.Far;
                sf.LineAlignment = StringAlignment.Far;
                pevent.Graphics.DrawString(((int)KeyCode).ToString(), this.Font, Brushes.Green, rect, sf);

            }
        }

        /// <summary>
        /// Pressing a key while the button has focus tries to assign that key to it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            base.OnKeyDown(kevent);

            SetKey(kevent.KeyCode);
        }

        #endregion

        #region "方法"

        /// <summary>
        /// 设置键盘按键值
        /// </summary>
        /// <param name="key">键盘事件</param>
        public void SetKey(Keys key)
        {
            KeyButton kb;

            // Key 0 clears the assignment without any check. Any other key is checked against the
            // other buttons through the grandparent, which must be a w_keymap.
            if (key != 0)
            {
                //寻找已经定义了此键的按钮
                kb = (Parent.Parent as w_keymap).ValidateKeyCode(this, key);

                // If another button already holds the key, an error is shown and the old key is
                // kept.
                if (kb != null)
                {
                    MessageBox.Show("该键已经指派给 " + kb.Function + " 。", "收银机键位图", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            KeyCode = key;

            // Repaints the button so the new key appears at once.
            this.Invalidate();
        }

        #endregion
    }
}
