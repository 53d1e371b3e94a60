/*
 * A window for limited-quantity promotion requests, built on the adjust-bill base window.
 * Initialization sets the bill code, header and detail tables, approval procedures and DataWindow
 * objects, and the header DataWindow shares its rows with the tree and footer views. A new bill
 * gets a comma-wrapped store list and a default seven-day period. Entering a product code on a
 * detail row looks up a supplier and special cost. An added right-click entry reads an Excel
 * sheet, makes one bill per store and period, writes every header and detail in one transaction,
 * and then loads the new headers into the window.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using g;

    /// <summary>
    /// 工作窗口:促销活动申请
    /// </summary>
    internal class w_bill_xlcs : w_bill_adjust {
        /// <summary>
        /// 构造函数: 工作窗口:促销活动申请
        /// </summary>
        public w_bill_xlcs() {
            #region 设置单据配置表选项
            //例:设置配置表选项
            List<xdic> as_config = new List<xdic>() {
				new xdic("code", "AutoTre", "title", "单据自动复核", "type", "checkbox", "text", "单据自动复核", "value", "单据自动复核\tYES/单据自动复核\tNO", "default", "NO", "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"),
				new xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", "")
			};

            (appconfig[this.ClassName] as xdic)["ApplicationConfig"] = as_config;
            #endregion
        }

        /// <summary>
        /// Adds the Excel import entry to the base menu list.
        /// </summary>
        public override List<g.xdic> CreateMenuList(string as_menu) {
            List<xdic> ret = null;

            ret = base.CreateMenuList(as_menu);

            // This title is the same text as a case label in RightMenuClicked, which compares it
            // with the clicked item's text.
            xdic ret_dic = new xdic("name", "m_exceltobill", "title", "Excel分门店生成");

            ret.Add(ret_dic);

            return ret;
        }

        /// <summary>
        /// 窗口执行初始化, 继承后可初始化DW控件, 设置赋值等操作
        /// </summary>
        public override void ue_initializtion() {
            // The bill code is also the config key for the title message and the bill-type
            // argument for server bill-id generation during Excel import.
            this.is_bill_code = "bill_185";
            this.is_bill_type = "商品限量促销";
            // Bill title is the store code without its first two characters, followed by the first
            // two characters of the configured message. The store code must be at least 2 characters
            // long or Substring throws; a shorter message is used whole.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_agio_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";

            #region 基础数据赋值, 必须在调用父类前设置
            // 开启部分功能
            base.ue_initializtion();
            // Appended after the base call so the added items extend the list as the base leaves
            // it. The leading and trailing commas keep each name delimited.
            this.is_MenuItems += ",m_stop,m_postpone,";
            // 收银员审核过程
            this.is_treasurer_proc = "up_agio_treasurer";
            #endregion

            #region 设置工作窗口DW控件格式
            // The header, detail, footer and tree views each get their own DataWindow object here.
            this.dw_1.DataWindowObject = "dw_bill_xlcx_fath";
            this.dw_2.DataWindowObject = "dw_bill_xlcx_chi";
            this.dw_3.DataWindowObject = "dw_bill_xlcx_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_xlcx_fath_tree";

            // Sharing means rows imported into dw_1 in RightMenuClicked also appear in the tree
            // and footer views without a separate load.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            #endregion

            #region 数据初始化
            // Gives dw_1 a header row. dw_2_ItemChanged rejects detail edits while the current
            // header row is below 1.
            this.dw_1.InsertRow(0);
            #endregion
        }

        /// <summary>
        /// 新增单据
        /// </summary>
        public override bool ue_addtive() {
            // Builds the store list written to moreitem, falling back from the user's store to the
            // organization list.
            string ls_morergion = string.Empty;
            if (!base.ue_addtive()) return false;
            ls_morergion = this.UserInfo.GetString("organ");
            // The organization list is used only when a center id is set and the user has no store
            // of their own.
            if (this.OrganInfo.GetString("centerid") != string.Empty && ls_morergion == string.Empty) ls_morergion = this.OrganInfo.GetString("OrganList");

            // Wraps the list in commas and collapses one doubled comma. For example, "A,B,"
            // becomes ",A,B,," and then ",A,B,". The Excel import writes the same ",code," form.
            if (ls_morergion != string.Empty) ls_morergion = ("," + ls_morergion + ",").Replace(",,", ",");
            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", ls_morergion);
            // The default period runs from today to seven days later. The Excel import uses the
            // same fallback for dates that cannot be parsed.
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// 单据保存前进行最后检查(如: 改变状态, 最大最少检查等)
        /// </summary>
        /// <param name="ai_state"> 1:保存 2:检查 3:复核 4:取消复核</param>
        public override bool ue_CheckData(int ai_state) {

            // Passes the state code through unchanged, so checks for every state come from the
            // base window.
            return base.ue_CheckData(ai_state);
        }

        /// <summary>
        /// 标准DW控件ItemChanged事件 
        /// </summary>
        /// <param name="sender">Object类型的sender 事件调用者</param>
        /// <param name="e"> Sybase.DataWindow.ItemChangedEventArgs类型的参数 事件参数</param>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e) {
            // These placeholders are replaced in the "code" branch before any comparison.
            DateTime ldt_startdate = new DateTime(1900, 1, 1);
            DateTime ldt_enddate = new DateTime(1900, 1, 1);

            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_billid = string.Empty;
            string ls_provider = string.Empty;
            double ld_spec_price = 0;
            double ld_hq_spec_price = 0;
            string ls_lastprovider = string.Empty;

            // Rejects any detail edit while no header row is current.
            if (this.dw_1.il_CurrentRow < 1) {
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }
            // A null header id counts as empty, so detail rows can only be edited after a bill has
            // been added and has an id.
            ls_billid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
            if (ls_billid == string.Empty) {
                MessageBox.Show("请先新增票据!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName) {
                case "code":
                    // The base handler validates the code first. Its rejection ends this branch
                    // before any row values are written.
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;
                    // A null start date defaults to 1901 and a null end date to 1900. With no end
                    // date, 1900 < start, so the lookup is skipped. With no start date but an end
                    // date of 2024, 2024 >= 1901, so the lookup still runs.
                    ldt_startdate = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "startdate");
                    ldt_enddate = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "enddate");

                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;

                    // Stamps the detail row with the corporation and the header's bill id so it
                    // belongs to the current bill.
                    this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);

                    this.dw_2.SetItemString(e.RowNumber, "id", ls_billid);
                    this.dw_2.AcceptText();
                    // Clears any new member price and new cost left from an earlier product. If
                    // the lookup finds nothing, cost_new stays null.
                    this.dw_2.SetItemNull(e.RowNumber, "memp_new");
                    this.dw_2.SetItemNull(e.RowNumber, "cost_new");
                    ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");

                    if (ldt_enddate >= ldt_startdate && ls_code != string.Empty) {
                        // Picks the cheapest positive special cost for this code and store whose
                        // period starts within five days from now and has not ended. Backslashes
                        // and quotes are doubled so the values stay inside their literals; for
                        // example, O'N becomes O''N.
                        ls_sql = string.Format(
@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code.Replace("\\", "\\\\").Replace("'", "''"));

                        List<xdic> ret = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        if (ret.Count > 0) {
                            ls_provider = ret[0].GetItem("provider");
                            // Provider and cost are written only when the cheapest row names a
                            // provider.
                            if (ls_provider != string.Empty) {
                                this.dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
                                ld_spec_price = ret[0].GetItemDouble("spec_costprice");
                                this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_spec_price);
                            }
                        }
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Runs after any column change that was not rejected earlier, since those rejections
            // return before this point.
            this.ue_refresh();
        }

        /// <summary>
        /// DW上的按钮事件
        /// </summary>
        public override void ue_DataWindowButtonClicked() {
            // Routes every DataWindow button click with the "organ" type.
            ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// 各按键的类型
        /// </summary>
        /// <param name="as_name">按键名称</param>
        public override string GetButtonClickType(string as_name) {
            // Maps a column name to its lookup type. "type" becomes "vip_type" and "moreitem"
            // becomes "organ", while any other name passes through unchanged.
            string ls_type = as_name;

            switch (ls_type) {
                case "type":
                    ls_type = "vip_type";
                    break;
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }
        /// <summary>
        /// 菜单事件
        /// </summary>
        /// <param name="sender">sender 事件调用者</param>
        /// <param name="e">e 事件参数</param>
        public override void RightMenuClicked(object sender, EventArgs e) {
            string ls_Name = String.Empty;
            string ls_datetime = String.Empty;
            string ls_message = String.Empty;
            string ls_Flag = String.Empty;
            string ls_file = string.Empty;
            string ls_organ = string.Empty;
            string ls_morergion = string.Empty;
            string ls_sql = string.Empty;
            string ls_ret = string.Empty;

            List<xdic> jsonret = null;
            xdic lo_config = new xdic();
            string ls_DefaultExt = string.Empty;
            string ls_Filter = string.Empty;

            int li_pos1 = 0;
            int li_pos2 = 0;
            int li_row = 0;

            StringBuilder lsb_sql = new StringBuilder();
            List<string> llst_billids = new List<string>(); //记录所有单据编号
            string ls_inid = string.Empty;
            // Senders that are not menu items leave the name empty and fall through to the base
            // handler.
            if (sender is ToolStripMenuItem) {
                var mi = sender as ToolStripMenuItem;
                ls_Name = mi.Text;
            }
            switch (ls_Name) {
                case "Excel分门店生成":
                case "EXCEL分门店生成":
                    lo_config = new xdic();
                    // Maps sheet header text to column names. Several headers share a column, so
                    // sheets labelled "特价" or "促销价" both fill price_new.
                    lo_config["门店"] = "organ";
                    lo_config["商品编号"] = "code";
                    lo_config["申请数量"] = "amount";
                    lo_config["数量"] = "amount";
                    lo_config["售价"] = "price_new";
                    lo_config["特价"] = "price_new";
                    lo_config["促销价"] = "price_new";
                    lo_config["开始日期"] = "startdate";
                    lo_config["开始时间"] = "startdate";
                    lo_config["结束日期"] = "enddate";
                    lo_config["结束时间"] = "enddate";
                    lo_config["终止日期"] = "enddate";
                    OpenFileDialog ofd = new OpenFileDialog();
                    // Opens in the last used directory, or on the desktop when that directory is
                    // unset or no longer exists.
                    if (Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory)) {
                        ofd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                    } else {
                        ofd.InitialDirectory = Program.CurrentDirectory;
                    }

                    // The window's own import filter takes precedence over the default Excel
                    // filter.
                    if (this.ImportFilter == string.Empty) ls_Filter = "Excel文件)|*.xls;*.xlsx"; else ls_Filter = this.ImportFilter;
                    ofd.Filter = ls_Filter;
                    if (ofd.ShowDialog(this) != DialogResult.OK) return;

                    ls_file = ofd.FileName;
                    if (ls_file == string.Empty) return;

                    jsonret = this.ConvertExcelToJson(null, ls_file, lo_config, "商品编码,商品编号,商品条码,条码,品名编号");
                    // A missing or empty conversion result stops the import before any bill id is
                    // requested.
                    if (jsonret == null || !(jsonret.Count > 0)) {
                        MsgBox.ShowError("文件格式似乎不对!");
                        return;
                    }
                    // Groups rows by store text plus the first 10 characters of the start and end
                    // values, so "2024-05-01 00:00:00" and "2024-05-01" land in one bill.
                    // A start or end value shorter than 10 characters is used whole.
                    var query_result = from row in jsonret
                                       group row by new Tuple<string, string, string>(row.GetString("organ"), g.xapi.left(row.GetString("startdate"), 10), g.xapi.left(row.GetString("enddate"), 10)) into newGroup
                                       select newGroup;

                    foreach (var rowitem in query_result) {
                        // Gets one server bill id per group, passing the last two characters of
                        // the store code. A failure returns before any SQL is executed, because
                        // statements only accumulate in lsb_sql until the transaction.
                        ls_inid = zg.GetServerBillid(SYS.corpid, this.is_bill_code, xapi.right(SYS.organ_code, 2));
                        if (ls_inid == string.Empty) {
                            MsgBox.ShowError("单据号生成失败!");
                            return;
                        }
                        xdic lo_row_dic = new xdic();
                        lo_row_dic["corpid"] = SYS.corpid;
                        lo_row_dic["id"] = ls_inid;
                        lo_row_dic["organ"] = rowitem.Key.Item1;
                        lo_row_dic["busdate"] = System.DateTime.Today;
                        // The start and end keys hold the 10-character trimmed strings, which the
                        // row filter below compares against.
                        lo_row_dic["startdate"] = rowitem.Key.Item2;
                        lo_row_dic["enddate"] = rowitem.Key.Item3;
                        lo_row_dic["recdate"] = DateTime.Now;
                        lo_row_dic["operator"] = this.op_name;
                        lo_row_dic["organ_code"] = SYS.organ_code;
                        lo_row_dic["bill_type"] = "商品限量促销";
                        lo_row_dic["type"] = "档期限量";

                        // Collects the sheet rows of this group by the same three keys used for
                        // grouping, before any date is replaced.
                        List<xdic> injson = jsonret.FindAll(row => row.GetString("organ") == lo_row_dic.GetString("organ") && g.xapi.left(row.GetString("startdate"), 10) == lo_row_dic.GetString("startdate") && g.xapi.left(row.GetString("enddate"), 10) == lo_row_dic.GetString("enddate"));

                        // Extracts a store code written in brackets. "[0102]Main" cuts at "]" to
                        // "[0102" and then after "[" to "0102". Text without brackets is used
                        // whole.
                        ls_organ = lo_row_dic.GetString("organ");
                        li_pos1 = ls_organ.IndexOf("]");
                        if (li_pos1 > 0) ls_organ = ls_organ.Substring(0, li_pos1);
                        li_pos1 = ls_organ.IndexOf("[");
                        if (li_pos1 >= 0) ls_organ = ls_organ.Substring(li_pos1 + 1);
                        // Start and end values that are not dates fall back to today and today
                        // plus seven days. This happens after grouping, so differently written
                        // invalid values still form separate bills.
                        if (!base_function.IsDateTime(lo_row_dic.GetString("startdate"))) lo_row_dic["startdate"] = System.DateTime.Today;
                        if (!base_function.IsDateTime(lo_row_dic.GetString("enddate"))) lo_row_dic["enddate"] = System.DateTime.Today.AddDays(7);
                        // The organ key is not in the header column list, so the store reaches the
                        // header only through moreitem.
                        lo_row_dic["moreitem"] = "," + ls_organ + ",";
                        // Appends the header insert built from the listed columns, ending with a
                        // semicolon so all statements can run as one script.
                        ls_sql = ForestJson.to_sql(lo_row_dic, "adjust_fath", "", "corpid,id,busdate,startdate,enddate,recdate,operator,organ_code,bill_type,moreitem,type", "", ";");
                        lsb_sql.AppendLine(ls_sql);

                        foreach (xdic item in injson) {
                            item["corpid"] = SYS.corpid;
                            item["id"] = ls_inid;
                            // Zero placeholders, overwritten by the update below for codes found
                            // in commodity. Codes with no commodity row keep 0.
                            item["costprice"] = 0;
                            item["price"] = 0;
                            item["memprice"] = 0;
                            item["tick"] = li_row * 100;
                            // Gives each detail row its own lowercase GUID key.
                            item["kd"] = base_function.GenerateGUID().ToLower();
                        }

                        ls_sql = ForestJson.to_sql(injson, "adjust_chi", "", "corpid,id,code,amount,costprice,price,memprice,price_new,tick,kd", "", ";");
                        lsb_sql.AppendLine(ls_sql);

                        // Copies the current cost, price and member price into both the working
                        // and the old-price columns. A missing main barcode is written as an empty
                        // string.
                        ls_sql = string.Format(
@"update adjust_chi inner join commodity on commodity.code=adjust_chi.code
								set adjust_chi.costprice=commodity.costprice,
									adjust_chi.price=commodity.price,
									adjust_chi.memprice=commodity.memprice,
									adjust_chi.price_old=commodity.price,
									adjust_chi.memp_old=commodity.memprice,
									adjust_chi.barcode=ifnull(commodity.main_barcode,'')
								where adjust_chi.id='{0}';", ls_inid);
                        lsb_sql.AppendLine(ls_sql);

                        llst_billids.Add(ls_inid);
                    }
                    if (llst_billids.Count > 0) {
                        // Every header, detail and price update for every bill runs in one
                        // transaction. On failure, the error is shown and the window is left
                        // unchanged.
                        if (!zg.ExecuteSQLTransaction(lsb_sql.ToString())) {
                            MsgBox.ShowError(zg.ErrorMessage);
                            return;
                        }
                        // Quotes each new bill id for the IN list; for example, ids A and B become
                        // 'A','B'.
                        ls_morergion = "'" + string.Join("','", llst_billids) + "'";
                        ls_sql = string.Format("select * from adjust_fath where id in ({0});", ls_morergion);
                        jsonret = zg.GetSQLJSon(ls_sql) as List<xdic>;

                        // Redraw stays off while both views are reset and reloaded, and the
                        // retrieved-bill record is cleared with them.
                        this.dw_1.SetRedrawOff();
                        this.dw_2.SetRedrawOff();

                        this.dw_1.Reset();
                        this.dw_2.Reset();
                        this.BillRetrieved.Clear();

                        this.dw_1.ImportJson(jsonret);
                        // Marks the imported headers as unchanged, since they already exist in the
                        // database.
                        this.dw_1.ResetUpdateStatus();
                        this.dw_1.ScrollToRow(1);

                        this.dw_2.SetRedrawOn();
                        this.dw_1.SetRedrawOn();
                    }
                    // Returns so the base handler does not also process the import entry.
                    return;
            }
            // Menu names not handled above are passed to the base window.
            base.RightMenuClicked(sender, e);
        }
    }
}
