/*
 * Edits a goods-allocation bill. The header is in dw_1 and the detail in dw_2, with one row per
 * commodity and receiving organ. Detail rows are filled from a source bill, or per organ through a
 * picker, and receiving organs are chosen from sys_organ. Stock per organ is read through the hc
 * connection, and wholesale prices come from a configured markup rate. On verify, the bill is
 * saved, detail departments are synced through hc, and up_moveapply_verify runs before the bill is
 * reloaded. The hc field is created on first need and then shared by menu actions, item changes,
 * double clicks and verify. Stock lookups that run off the UI thread hand their result back
 * through ReadFinishEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Stock-out bill form specialised for allocation. It overrides layout, initialisation, verify
    /// and several data window handlers, and defers to the base class for anything it does not
    /// handle.
    /// </summary>
    class w_bill_moveapply : w_bill_stockout
    {

        #region  自定义变量

        /// <summary>
        /// Pricing basis chosen for "批发价生成", either cost price or client price. It stays empty
        /// until the user picks one, and then is reused for the life of the form, so the choice
        /// dialog appears only once.
        /// </summary>
        string BatchPriceFs = string.Empty;
        /// <summary>
        /// Connection used for stock queries and department sync. It is null until first use, then
        /// either a clone of zg or a new HttpConnection to the configured centre server. Callers
        /// lock on it so that only one query runs on it at a time.
        /// </summary>
        IForestConnection hc = null;
        #endregion

        #region  自己事件

        /// <summary>
        /// Runs on the UI thread through Invoke. Its ProgressEventArgs.Object must be an object[]
        /// of two elements: the original ItemChangedEventArgs and an xdic holding "amount".
        /// </summary>
        private event EventHandler<ProgressEventArgs> ReadFinishEvent;
        #endregion

        #region   方法
        /// <summary>
        /// Registers this form's configurable options and wires the stock result handler before any
        /// data window event can fire.
        /// </summary>
        public w_bill_moveapply()
        {
            // Three options read back later through GetWindowConfig. GenerateType switches between
            // the plain and the wholesale delivery mode, MoveRate is the markup percentage, and
            // remark is free text.
            List<xdic> applicationconfig = new List<xdic>()
            {
                 new xdic(new object[]
                    {
                        "code","GenerateType","title", "审核操作","type", "listbox","value", "生成配送单\t生成配送单/生成批发配送单\t生成批发配送单","default", "生成配送单","tips", ""
                    })
                 ,new xdic(new object[]
                    {
                        "code","MoveRate","title", "加点率","type", "text","value", "","tips", ""
                    }),

                  new xdic(new object[]
                    {
                        "code","remark","title", "备注","type", "text","value", "","default", ""
                    })

            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = applicationconfig;
            // Writes a stock figure computed in the background into the row that triggered the
            // lookup.
            this.ReadFinishEvent = new EventHandler<ProgressEventArgs>((sender, e) =>
                {
                    // Any payload that is not the expected two-element array is ignored silently.
                    object[] readfinish = e.Object as object[];
                    if (readfinish == null)
                        return;
                    if (readfinish.Length != 2)
                        return;
                    Sybase.DataWindow.ItemChangedEventArgs e_new = readfinish[0] as Sybase.DataWindow.ItemChangedEventArgs;
                    xdic row_new = readfinish[1] as xdic;
                    //这个地方有可能出现异步问题:比如先下了门店1，快速更换为门店2;datawindow门店2已经下来了，这个时候触发门店1的下库值，是比较危险的
                    if (dw_2.RowCount < e_new.RowNumber)
                        return;
                    // A missing result leaves stock_fd as it was.
                    if (row_new == null)
                        return;


                    // Writes amount into stock_fd of the row number carried by the original event.
                    // The row-count check above only stops writes past the end of dw_2.
                    dw_2.SetItemDecimal(e_new.RowNumber, "stock_fd", row_new.GetDecimal("amount"));
                }
                );
            // ue_initializtion assigns dw_2.PrimaryKeyColumn again to "code,organ,acceptid".
            dw_2.PrimaryKeyColumn = "nd,kd";
        }

        /// <summary>
        /// Escapes a value for use inside single-quoted SQL. Backslashes are doubled, then single
        /// quotes are doubled, so ab'c\ becomes ab''c\\. Null is returned unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Adds a horizontal button panel labelled "生成验收单" on top of the lower split panel.
        /// RightMenuClicked accepts a Button sender and dispatches on its Tag, and it has a case
        /// with this same text.
        /// </summary>
        public override void SetFormLayout()
        {
            string errmsg = string.Empty;
            base.SetFormLayout();

            // BringToFront keeps the panel above the controls the base layout already placed in
            // Panel2. The location then pins it near the top left.
            Panel panel_acceptstock = this.CreateHButtonPanel("生成验收单", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(panel_acceptstock);
            panel_acceptstock.BringToFront();
            panel_acceptstock.Location = new Point(10, 25);
        }

        /// <summary>
        /// After the base load, restricts the "export" drop-down of the header to rows of the
        /// current organ.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            string ls_options2 = string.Empty;
            base.OnLoad(e);
            Sybase.DataWindow.DataWindowChild dwc_line = dw_1.GetChild("export");
            // Builds a data window filter expression, for example organ_code='0101', rather than
            // SQL.
            ls_options2 = string.Format("organ_code='{0}'", SYS.organ_code);
            dwc_line.SetFilter(ls_options2);
            dwc_line.Filter();
        }

        /// <summary>
        /// Binds the form to its bill type, tables, procedures and data window objects. The base
        /// initialisation runs first so these assignments override its defaults.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();


            this.is_bill_code = "bill_030";
            this.is_bill_type = "商品分货单";
            // Drops the first two characters of the organ code and appends the first two
            // characters of the configured message. For example, organ "010203" and message "FHxx"
            // give "0203FH".
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // Data window expression that identifies a detail row with no commodity code yet.
            dw_2.is_FindStr = "(isnull(code) or code='')";


            // ue_verify builds its own execute statement for this procedure. The cancel and
            // treasurer procedures are left empty.
            this.is_verify_proc = "up_moveapply_verify";
            this.is_cancel_proc = "";
            this.is_treasurer_proc = "";

            // Header and detail rows are stored in billapply_fath and billapply_chi. ue_verify
            // also uses these tables directly by bill id.
            this.DSTable = "billapply_fath";
            this.FathTable = "billapply_fath";
            this.DetailTable = "billapply_chi";

            this.is_query_window = "dw_bill_moveapply_query";
            this.dw_1.DataWindowObject = "dw_bill_moveapply_fath";
            this.dw_2.DataWindowObject = "dw_bill_moveapply_chi";
            this.dw_3.DataWindowObject = "dw_bill_moveapply_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_moveapply_fath_tree";



            // A detail row is identified by commodity, receiving organ and acceptid. The
            // double-click allocation relies on code plus organ to avoid duplicate rows.
            this.dw_2.PrimaryKeyColumn = "code,organ,acceptid";
            // The wholesale price and sell total columns are shown only in "生成批发配送单" mode. "批发价生成"
            // refuses to run outside that mode.
            if (GetWindowConfig("GenerateType", "message", "") != "生成批发配送单")
            {
                this.dw_2.Modify("batch_price.visible=0");
                this.dw_2.Modify("sum_sell.visible=0");
            }
            // Gives the current detail row a light grey background through a data window colour
            // expression.
            this.dw_2.Modify("DataWindow.Detail.color='536870912~tif(currentRow()=getrow(),rgb(233,233,233),536870912)'");


        }
       


        /// <summary>
        /// 通过barcode获取商品信息
        /// </summary>
        /// <param name="dw_target"></param>
        /// <param name="ai_row"></param>
        /// <param name="obj"></param>
        /// <param name="ab_refresh"></param>
        /// <param name="as_dropcolumn"></param>
        /// <returns></returns>
        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
        {
            // Adds depart to the drop-column list passed to the base lookup, wrapped in commas.
            // For example, "" becomes ",depart," and "price" becomes "price,depart,". After a
            // successful lookup, depart is cleared in that row.
            bool ok = false;
            as_dropcolumn = as_dropcolumn + "," + "depart" + ",";
            ok = base.SetDataWindowCommodityInfo(dw_target, ai_row, obj, ab_refresh, as_dropcolumn);
            if (!ok) return false;
            // Writes to dw_2 whatever dw_target was passed in. On failure the method returns
            // before this line.
            dw_2.SetItemString(ai_row, "depart", "");

            return ok;
        }

        /// <summary>
        /// 菜单点操作后执行的菜单动作
        /// </summary>
        public override void RightMenuClicked(object sender, System.EventArgs e)
        {
            // Dispatches on a command text taken either from a string sender or from a Button's
            // Tag. Any other sender leaves the text empty, so it falls to the base handler.
            string ls_null = string.Empty;
            string ls_depart = string.Empty;
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            string ls_option = string.Empty;
            string ls_isadddot = string.Empty;
            decimal dec_rate = 0;
            decimal sum_dot = 0;
            decimal dec_temp = 0;
            string ls_sourceid = string.Empty;
            string ls_appid = string.Empty;
            string ls_billnode_code = string.Empty;

            string ls_batchpricefs = string.Empty;
            string ls_chooseitems = string.Empty;
            string errmsg = string.Empty;
            List<xdic> list = null;
            xdic xd = null;
            List<string> bill_wait_verify = new List<string>();
            string ls_verifyfilter = string.Empty;
            string ls_rate = string.Empty;
            if (sender is string)
            {
                ls_null = sender as string;
            }
            else if(sender is Button)
            {
                Button item = sender as Button;
                ls_null = item.Tag.ToString();
            }
            switch (ls_null)
            {
                // Opens the auxiliary allocation dialog. This works only for a saved bill that is
                // not yet verified, and passes all detail rows plus the header export and
                // moreorgan values.
                case "辅助分货":
                    if (is_billid == string.Empty) return;
                    if (ib_verify) return;
                    // Null header fields are turned into empty strings so the dialog always gets
                    // string values.
                    ls_option = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                    ls_chooseitems = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                    w_moveapply_batch w_window = new w_moveapply_batch();
                    w_window.zg = this.zg;
                    w_window.is_corpid = SYS.corpid;
                    w_window.is_LibraryList = is_LibraryList;
                    // ExportJson from row 1 to RowCount hands over every detail row. With no rows
                    // this is an empty range.
                    w_window.bf = dw_2.ExportJson(1, dw_2.RowCount);
                    w_window.Tag = new xdic()
                    {
                        {"id",is_billid},
                        {"export",ls_option},
                        {"moreorgan",ls_chooseitems},
                        {"organ_code",SYS.organ_code}
                    };

                    // The dialog is modal. Nothing is read back here after it closes.
                    w_window.ShowDialog(this);
                    break;
                // Same preconditions and payload as "辅助分货", but this opens the commodity
                // allocation dialog. The payload goes into its bc property, and the form is set as
                // Owner.
                case "商品分货":
                    if (is_billid == string.Empty) return;
                    if (ib_verify) return;
                    ls_option = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                    ls_chooseitems = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                    w_commodity_fh w_window_fh = new w_commodity_fh();
                    w_window_fh.zg = this.zg;
                    w_window_fh.is_corpid = SYS.corpid;
                    w_window_fh.is_LibraryList = is_LibraryList;
                    w_window_fh.bc = dw_2.ExportJson(1, dw_2.RowCount);
                    w_window_fh.Tag = new xdic
                    {
                        {"id",is_billid},
                        {"export",ls_option},
                        {"moreorgan",ls_chooseitems},
                        {"organ_code",SYS.organ_code}
                    };
                    w_window_fh.Owner = this;
                    w_window_fh.ShowDialog();
                    break;
                // Computes wholesale price and sell total per detail row from a markup percentage.
                // It runs only in wholesale mode and only for a saved, unverified bill.
                case "批发价生成":
                    if (GetWindowConfig("GenerateType", "message", "") != "生成批发配送单")
                        return;

                    if (is_billid == string.Empty) return;
                    if (ib_verify) return;
                    //加价方法选择
                    if (BatchPriceFs == string.Empty)
                    {

                        // Builds the two choices shown by the selection dialog. The chosen item's
                        // "text" decides which price column is marked up.
                        xd = new xdic();
                        List<xdic> list_updatetype = new List<xdic>()
                        {
                            new xdic
                            {
                                {"text","成本价加点"},
                                {"tips",""}
                            },
                            new xdic
                            {
                                {"text","客户供价加点"},
                                {"tips",""}
                            }

                        };
                        xd["list"] = list_updatetype;
                        xd["title"] = "选择文本格式";
                        xd["text"] = "根据实际需求,选择合适的方式";
                        w_basic_choice win = new w_basic_choice();
                        win.Tag = xd;
                        if (win.ShowDialog() != DialogResult.OK) return;
                        xd = win.Tag as xdic;
                        if (xd == null) return;
                        // Cancelling the dialog, or getting no xdic back, returns before anything
                        // is stored, so the choice is asked for again next time.
                        BatchPriceFs = xd.GetString("text");
                    }
                    if (BatchPriceFs == string.Empty) return;
                    ls_rate = GetWindowConfig("MoveRate", "message", "");
                    // MoveRate must parse as a decimal, otherwise the action ends. A rate of 0
                    // changes no rows and leaves the save menu as it is.
                    if (!decimal.TryParse(ls_rate, out dec_rate))
                        return;
                    if (dec_rate != 0)
                    {
                        // Redraw is switched off for the row loop and switched back on after it.
                        dw_2.SetRedrawOff();
                        for (int i = 1; i <= dw_2.RowCount; i++)
                        {
                            dec_temp = dw_2.GetItemDecimal(i, "amount");
                            if (BatchPriceFs == "成本价加点")
                                sum_dot = dw_2.GetItemDecimal(i, "costprice");
                            else
                                sum_dot = dw_2.GetItemDecimal(i, "client_price");
                            // Rows whose base price or quantity is zero or negative keep their
                            // existing values.
                            if (sum_dot > 0 && dec_temp > 0)
                            {
                                // The price is rounded to 4 places and the total to 2. For
                                // example, with a base price of 10, a rate of 8 and an amount of
                                // 5, batch_price is 10.8000 and sum_sell is 54.00.
                                dw_2.SetItemDecimal(i, "batch_price", Math.Round(sum_dot * (1 + (dec_rate / 100)), 4));
                                dw_2.SetItemDecimal(i, "sum_sell", Math.Round(sum_dot * (1 + (dec_rate / 100)) * dec_temp, 2));
                            }
                        }
                        dw_2.SetRedrawOn();
                        // Marks the bill as changed so the recalculated prices can be saved.
                        ue_setMenu("m_save", "enable", "true");
                    }
                    break;
                // Refreshes stock_fd for every detail row from cur_stock, grouped by department
                // and commodity, for the organs listed in moreorgan.
                case"刷新门店库存":
                    //在线数据库
                    if (this.hc == null)
                    {
                        if (CenterID == string.Empty)
                        {
                            // Without a centre id, hc is an opened clone of zg.
                            this.hc = this.zg.Clone() as HttpConnection;
                            this.hc.Open();

                        }
                        else
                        {

                            // A configured server gets a port appended, taken from options with
                            // 7295 as the default, so "host" becomes "host:7295". The ZBSERVER
                            // fallback is used as stored.
                            string ls_server = opt.GetString(CenterID, "Server");
                            string ls_port = string.Empty;
                            if (ls_server == string.Empty)
                            {
                                ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                            }
                            else
                            {
                                ls_port = opt.GetString(CenterID, "Port", "7295");
                                ls_server = ls_server + ":" + ls_port;
                            }
                            // If no server can be found, the action ends and hc stays null, so a
                            // later call tries again.
                            if (ls_server == string.Empty) return;
                            this.hc = new HttpConnection();
                            this.hc.Database = "db" + SYS.corpid;
                            this.hc.Connect(ls_server);
                        }
                    }
                    if (!this.hc.IsConnected) return;
                    // The lock keeps this batch query from running on hc at the same time as a
                    // background lookup from dw_2_ItemChanged or a double-click allocation.
                    lock (hc)
                    {
                        // Only the code column is exported, because it is all that is needed to
                        // build the IN list.
                        list = dw_2.ExportJson(1, dw_2.RowCount, "exportcolumn=code", "");
                        ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                        if (ls_organ == string.Empty) return;
                        // Builds a quoted, escaped code list. Codes A and B give 'A','B', and no
                        // rows give ''.
                        ls_sql = string.Join("','", list.Select(row => SqlEscape(row.GetString("code"))));
                        ls_sql = "'" + ls_sql + "'";
                        // Membership test by comma wrapping. With moreorgan "01,02" the pattern is
                        // ',01,02,', which matches depart 01 through like '%,01,%' but not depart
                        // 1.
                        ls_depart = string.Format("select depart,code,sum(amount) as stock_fd from cur_stock where code in ({0}) and ',{1},' like concat('%,',cur_stock.depart,',%') group by depart,code ", ls_sql, SqlEscape(ls_organ));
                        list = hc.GetSQLJSon(ls_depart) as List<xdic>;
                        dw_2.SetRedrawOff();
                        // The call is given depart,code as the match columns and stock_fd as the
                        // column to write from the query result.
                        dw_2.UpdateFromJson(list, "depart,code", "stock_fd", "", 0, 0);
                        dw_2.SetRedrawOn();
                    }
                    break;
                // Lets the user tick tree rows, then calls up_moveapply_toacc for each ticked bill
                // and opens the resulting acceptance bills.
                case "生成验收单":
                    //选择要生成的行背
                    w_basic_multiple_choose multiplechoice_filter = new w_basic_multiple_choose();
                    multiplechoice_filter.is_LibraryList = is_LibraryList;
                    multiplechoice_filter.dataobject = dw_tree.DataWindowObject;
                    multiplechoice_filter.SelectColumn = "ifchoosed";
                    // The tree rows are passed in through Tag. The dialog returns its edited list
                    // through Tag, with ifchoosed set on the ticked rows.
                    multiplechoice_filter.Tag = dw_tree.ExportJson(1, dw_tree.RowCount);
                    if (multiplechoice_filter.ShowDialog() != DialogResult.OK) return;
                    list = multiplechoice_filter.Tag as List<xdic>;
                    if (list == null || list.Count() <= 0) return;
                    foreach (xdic xd_temp in list)
                    {
                        // Unticked rows are skipped.
                        if (xd_temp.GetInt32("ifchoosed") != 1)
                            continue;
                        xd_temp["operator"] = op_name;
                        // The procedure is sent the row's id under the key billid, along with the
                        // operator name.
                        xd_temp["billid"] = xd_temp["id"];
                        errmsg = zg.GetProcResult("up_moveapply_toacc", xd_temp);
                        // Results shorter than 10 characters are treated as producing no bill and
                        // are skipped.
                        if (errmsg.Length < 10) continue;
                        // Newlines are removed and the result is split on commas. For example,
                        // "A1,A2\n" gives two ids.
                        string[] errlist = errmsg.Replace("\n", "").Split(new char[] { ',' });
                        bill_wait_verify.AddRange(errlist);
                    }
                    if (bill_wait_verify.Count > 0)
                    {
                        // Builds an extra filter clause for the acceptance window that lists every
                        // collected id.
                        ls_verifyfilter = " and billdata_fath.id in ('" + string.Join("','", bill_wait_verify) + "') ";
                        this.OpenChildWindow("w_bill_accept", "M", "商品验收单", ls_verifyfilter);
                    }
                    else
                    {
                        // Shown when no ticked bill produced an id.
                        System.MsgBox.Show("无数据生成!");
                        return;
                    }
                    break;
                // Any other command, including an empty one, goes to the base menu handler.
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Runs in this order: purchase check "V", save, business-date check, department sync, the
        /// verify procedure, the log, then a reload. Any failure before the procedure returns
        /// false.
        /// </summary>
        public override bool ue_verify()
        {
            bool ls_result = false;
            string ls_null = string.Empty;
            string ls_verify_result = string.Empty;
            string ls_sql = string.Empty;
            string ls_billdate = string.Empty;
            string genertype = string.Empty;
            string errmsg = string.Empty;
            // A failed check with an empty message returns false without showing anything.
            ls_result = uf_pur("V", ref errmsg);
            if (!ls_result)
            {
                if (errmsg != string.Empty)
                    MessageBox.Show(errmsg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Saving first ensures the detail rows exist in billapply_chi before the id-based SQL
            // below runs.
            if (!(ls_result = ue_save())) return false;
            if (!ue_busdate_check()) return false;
            string hc_errmsg = string.Empty;
            {
                // Without a centre id, hc falls back to zg itself when it is still null.
                // Department values are then copied from sell_data by matching code and organ.
                if (CenterID == string.Empty)
                {
                    if (this.hc == null)
                        this.hc = this.zg;
                    ls_sql = string.Format(@"update billapply_chi inner join sell_data on sell_data.code=billapply_chi.code and sell_data.organ=billapply_chi.organ
						set billapply_chi.depart=sell_data.depart
						where billapply_chi.id='{0}';", is_billid);
                    if (!this.hc.ExecuteSQL(ls_sql))
                    {
                        MsgBox.ShowError(this.hc.ErrorMessage);
                        return false;
                    }
                }
                else
                {
                    // Resolves the centre server the same way the other lookups do, except that
                    // the port is read up front.
                    string ls_server = Program.Options.GetString(CenterID, "Server");
                    string ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                    if (ls_server == string.Empty)
                    {
                        ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                    }
                    else
                    {
                        ls_server = ls_server + ":" + ls_port;
                    }
                    // A new connection is made only when hc is null. An hc created earlier by a
                    // stock lookup is reused.
                    if (this.hc == null)
                    {
                        this.hc = new HttpConnection();
                        this.hc.Database = "db" + SYS.corpid;
                        this.hc.Connect(ls_server);
                    }
                    // Reads this bill's detail rows through zg and writes them to hc as replace
                    // statements, so the centre database has them before the update.
                    ls_sql = string.Format(@"select * from billapply_chi where id='{0}'", is_billid);
                    List<xdic> upline = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_sql = ForestJson.to_sql(upline, "billapply_chi", "replace", "", "nd");
                    if (!this.hc.ExecuteSQL(ls_sql))
                    {
                        MsgBox.ShowError(this.hc.ErrorMessage);
                        return false;
                    }
                    // Fills depart on the centre copy from sell_data, matched by code and organ.
                    ls_sql = string.Format(@"update billapply_chi inner join sell_data on sell_data.code=billapply_chi.code and sell_data.organ=billapply_chi.organ
						set billapply_chi.depart=sell_data.depart
						where billapply_chi.id='{0}';", is_billid);
                    if (!this.hc.ExecuteSQL(ls_sql))
                    {
                       MsgBox.ShowError(this.hc.ErrorMessage);
                        return false;
                    }
                    // Reads kd and depart back from hc and writes depart through zg, keyed by kd,
                    // so both sides agree.
                    ls_sql = string.Format(@"select kd,depart from billapply_chi where id='{0}'", is_billid);
                    upline = hc.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_sql = ForestJson.to_updatesql(upline, "billapply_chi", "kd", "depart", "");
                    if (!zg.ExecuteSQL(ls_sql))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return false;
                    }
                }
            }
            // The generate type is used here only in progress and result messages.
            genertype = GetWindowConfig("GenerateType", "message", "");
            List<string> logaction = new List<string>();
            try
            {
               u_infobox.setinfo("正在" + genertype + "...");
                // Passes the corp id, the bill id and the escaped operator name as quoted
                // arguments.
                ls_sql = string.Format("execute up_moveapply_verify '{0}','{1}','{2}'", SYS.corpid, is_billid, SqlEscape(op_name));
                ls_verify_result = zg.GetProcResult(ls_sql);
                // The end-of-processing hook runs only when the procedure call does not throw.
                ue_dataproc_end("verify");
            }
            catch (Exception exx)
            {
                logaction.Add("审核" + this.Text + is_billid + "失败!" + Errmsg.Replace("'", "").Replace("\"", ""));
                // An exception shows the generate type and the error text, then returns false. The
                // info box is cleared in finally either way.
                MessageBox.Show(genertype + "失败：" + exx.Message);
                return false;
            }
            finally
            {
                u_infobox.setinfo("");
            }
            // A result longer than 5 characters is treated as the generated bill number. Only in
            // that case is the success log written and the number shown.
            if (ls_verify_result.Length > 5)
            {
                //增加日志操作
                logaction.Add("审核" + this.Text + is_billid + "成功!");
                ls_sql = GenerateOperatorLogSQL(null, logaction);
                CommitOperatoLog(ls_sql);
                MsgBox.Show(genertype + "成功,单号：" + ls_verify_result);  
            }
            else
            {
                MsgBox.ShowWarning("无数据生成!");
            }


            // Reloads the bill by id so the form reflects its verified state. The method then
            // returns true, even when the message was "无数据生成!".
            ue_query(new xdic("id", is_billid), null, true);
            return ls_result;

        }
        /// <summary>
        /// 直接通过json赋值到dw_2中
        /// </summary>
        /// <param name="list"></param>
        public void ExecJsonImport(List<xdic> list)
        {
            // Loads the given rows into dw_2 and enables saving. It is public so that other
            // windows can push rows into this form.
            this.dw_2.ImportJson(list);
            ue_setMenu("m_save", "enable", "true");
        }
        /// <summary>
        /// The base handler runs first. A rejected change stops here. A change to depart or organ
        /// starts a background stock lookup for that row.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_depart = string.Empty;
            string ls_code = string.Empty;
            base.dw_2_ItemChanged(sender, e);
            if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject)
                return;
            switch (e.ColumnName)
            {
                case "depart":
                case "organ":
                    ls_depart = e.Data;
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    // Both the row's commodity code and the new value are needed. Otherwise no
                    // lookup is made.
                    if (ls_code == string.Empty || ls_depart == string.Empty) return;
                    // The event args are passed as the work item state. The closure also captures
                    // e, which the result handler uses to find the row.
                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        string ls_meservice = string.Empty;
                        string ls_port = string.Empty;
                        string ls_sql = string.Empty;
                        string ls_result = string.Empty;
                        Sybase.DataWindow.ItemChangedEventArgs readfinsh_1 = o as Sybase.DataWindow.ItemChangedEventArgs;
                        xdic xd_new = null;
                        try
                        {
                            // Creates hc lazily in the same way as "刷新门店库存". This can run on a
                            // pool thread while another caller also sees hc as null.
                            if (this.hc == null)
                            {
                                if (CenterID == string.Empty)
                                {
                                    this.hc = this.zg.Clone() as HttpConnection;
                                    this.hc.Open();
                                }
                                else
                                {

                                    ls_meservice = opt.GetString(CenterID, "Server");
                                    if (ls_meservice == string.Empty)
                                    {
                                        ls_meservice = Program.GetSystemConfig("ZBSERVER", "message", "");
                                    }
                                    else
                                    {
                                        ls_port = opt.GetString(CenterID, "Port", "7295");
                                        ls_meservice = ls_meservice + ":" + ls_port;
                                    }
                                    if (ls_meservice == string.Empty) return;
                                    this.hc = new HttpConnection();
                                    this.hc.Database = "db" + SYS.corpid;
                                    this.hc.Connect(ls_meservice);
                                }
                            }
                            // An unconnected hc ends the lookup quietly.
                            if (!this.hc.IsConnected) return;
                            // The lock serialises hc use. Inside it, a background thread runs the
                            // query while this thread waits on the signal.
                            lock (hc)
                            {
                                System.Threading.AutoResetEvent signal = new System.Threading.AutoResetEvent(false);
                                new System.Threading.Thread(delegate()
                                {
                                    System.Threading.Thread.CurrentThread.IsBackground = true;
                                    try
                                    {
                                        // The column name is e.ColumnName, which the switch limits
                                        // to depart or organ. The code and the value are escaped.
                                        ls_sql = string.Format("select sum(amount) from cur_stock where code='{0}' and {1}='{2}'", SqlEscape(ls_code), e.ColumnName, SqlEscape(ls_depart));
                                        ls_result = hc.GetString(ls_sql);
                                    }
                                    catch
                                    { }
                                    finally
                                    {
                                        // The signal is set in finally so the waiting thread is
                                        // released even when the query throws.
                                        if (signal != null)
                                            signal.Set();
                                    }
                                }).Start();
                                // After 2000 ms without a signal, the lookup gives up and no stock
                                // is written. The inner thread keeps running on its own.
                                if (!signal.WaitOne(2000))
                                {
                                    return;
                                }
                                // Only a numeric result is passed on. An empty or non-numeric
                                // result leaves stock_fd untouched.
                                if (base_function.IsNumber(ls_result))
                                {
                                    xd_new = new xdic() { 
                                    {"amount",ls_result}
                                    };
                                    // Invoke hands the result to ReadFinishEvent on the UI thread,
                                    // because the data window must not be written from a pool
                                    // thread.
                                    this.Invoke(ReadFinishEvent, null, new ProgressEventArgs() { Object = new object[] { e, xd_new } });
                                }
                            }
                        }
                        catch(Exception  dd)
                        {
                            
                        }
                    }, e);
                    break;
            }
        }

        /// <summary>
        /// A string sender names the object directly and skips all checks. A mouse click requires a
        /// valid current row, a saved and unverified bill, and a header organ_code equal to the
        /// current organ when that column exists.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
        {
            string ls_buynewbill = string.Empty;
            string ls_organ1 = string.Empty;
            string ls_organ = "aaaaa";
            string ls_sql = string.Empty;
            string ls_object = string.Empty;
            List<xdic> list = null;
            string ls_depart = string.Empty;
            string ls_ismain = string.Empty;
            if (!dw_1.IsValid) return;
            if (sender is string)
            {
                ls_object = sender as string;
            }
            else
            {
                ls_object = dw_1.ObjectUnderMouse.Gob.Name;
                if (dw_1.il_CurrentRow < 1) return;
                if (!(dw_1.RowCount > 0)) return;
                if (dw_1.il_CurrentRow > dw_1.RowCount) return;
                if (is_billid == string.Empty) return;
                if (ib_verify) return;
                if (dw_1.DataWindowColumnExists("organ_code"))
                {
                    ls_buynewbill = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
                    if (ls_buynewbill != SYS.organ_code)
                        return;
                }
            }
            switch (ls_object)
            {
                // Lets the user pick receiving organs other than the current organ. Organs already
                // listed in moreorgan come back pre-ticked.
                case "b_moredepart":
                    ls_organ1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                    // With moreorgan "02,05", organs 02 and 05 get ifchoosed 1 and all others get
                    // 0. Only organs whose state is "正常" are listed.
                    ls_sql = string.Format(@"select (case when ',{1},' like concat('%,',code,',%') then 1 else 0 end) as ifchoosed,code,concat('[',code,']', name) as name from sys_organ 
				where state='正常' and code<>'{0}' order by code", SYS.organ_code, SqlEscape(ls_organ1));
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    w_basic_choose win = new w_basic_choose();
                    win.is_corpid = SYS.corpid;
                    win.is_LibraryList = is_LibraryList;
                    win.dwobject = "dw_organ_choose";
                    win.ReturnType = "json";
                    win.Tag = list;
                    win.zg = zg;
                    var result = win.ShowDialog();
                    if (result != DialogResult.OK)
                        return;
                    list = win.Tag as List<xdic>;
                    // Joins the ticked codes in list order, for example "02,05". Ticking none
                    // stores an empty string.
                    ls_organ = string.Join(",", list.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(row => row.GetString("code")));
                    dw_1.SetItemString(dw_1.il_CurrentRow, "moreorgan", ls_organ);
                    break;

            }
            ue_setMenu("m_save", "enabled", "true");
        }

        /// <summary>
        /// For sourceid, looks up the source bill and builds one detail row per source commodity
        /// and receiving organ. Every other column goes to the base handler.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_reference = string.Empty;
            string ls_cbm_dept = string.Empty;
            string ls_depart = string.Empty;
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            string ls_options = string.Empty;
            string ls_sourceid = string.Empty;
            string ls_appid = string.Empty;
            string ls_querysql = string.Empty;
            string arr = string.Empty;
            int row = 0;

            List<xdic> list = null;
            switch (e.ColumnName)
            {
                case "sourceid":
                    if (ib_verify) return;
                    if (is_billid == string.Empty) return;
                    ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                    ls_sourceid = e.Data;
                    // appid on the source bill is treated as a comma-separated list of bill ids.
                    ls_sql = string.Format(@"select appid from billdata_fath where id='{0}'", SqlEscape(ls_sourceid));
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    if (list == null || list.Count <= 0)
                    {
                        System.MsgBox.ShowError("无效的单据号!");
                        return;
                    }
                    ls_querysql = "(not isnull(code)) and code<>''";
                    row = dw_2.FindRow(ls_querysql, 1, dw_2.RowCount);
                    ls_appid = list.FirstOrDefault().GetString("appid");
                    // A moreorgan shorter than 3 characters counts as unset. When appid is
                    // present, the organs of those bills fill it and are written back to the
                    // header.
                    if (ls_organ.Length < 3 && ls_appid != string.Empty)
                    {
                        // Turns a comma list into a quoted IN list, so appid "A,B" becomes
                        // 'A','B'.
                        arr = "'" + SqlEscape(ls_appid).Replace(",", "','") + "'";
                        ls_sql = string.Format(@"select organ from billdata_fath where id in ({0}) group by organ", arr);
                        list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        arr = string.Join(",", list.Select(row1 => row1.GetString("organ")));
                        dw_1.SetItemString(dw_1.il_CurrentRow, "moreorgan", arr);
                        ls_organ = arr;
                    }
                    ls_options = "'" + SqlEscape(ls_organ).Replace(",", "','") + "'";
                    // With no usable organs and no appid to derive them from, the change is
                    // rejected.
                    if (ls_organ.Length < 3 && ls_appid == string.Empty)
                    {
                        System.MsgBox.ShowError("请先设置正确的收货门店!");
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    // With appid, AMOUNT is the summed quantity of this commodity in those bills
                    // for the row's organ. Without appid, it is summed from sendapply_data by
                    // commodity and organ.
                    if (ls_appid != string.Empty)
                    {
                        arr = "'" + SqlEscape(ls_appid).Replace(",", "','") + "'";
                        // The query returns one row per commodity and organ. Each row gets tick
                        // 100 and a fresh uuid kd, and rows are ordered by the source bill's first
                        // tick, then nd, then organ code.
                        ls_sql = string.Format(@"select
								commodity.corpid,
								'{1}' as ID,
								COMMODITY.CODE,
								COMMODITY.MAIN_BARCODE AS BARCODE,
								COMMODITY.NAME,
								COMMODITY.SPEC,
								COMMODITY.UNIT,
								SUM(BILLDATA_CHI.AMOUNT) AS STOCK_AMOU,
								SYS_ORGAN.CODE AS organ,
								(select sum(bc.amount) from billdata_chi bc,billdata_fath bf where bf.id in ({3})
										and bf.id in ({3}) and bc.id=bf.id and bc.code=commodity.code
										and bf.organ=sys_organ.code) AS AMOUNT,
								COMMODITY.COSTPRICE,
								COMMODITY.PRICE,
								100 as tick,
								uuid() as kd
							FROM COMMODITY,SYS_ORGAN,BILLDATA_CHI
							WHERE BILLDATA_CHI.ID='{0}' 
								AND BILLDATA_CHI.CODE=COMMODITY.CODE
								AND SYS_ORGAN.CODE in ({2}) 
								AND SYS_ORGAN.STATE='正常'
							GROUP BY
								commodity.corpid,
								COMMODITY.CODE,
								COMMODITY.MAIN_BARCODE,
								COMMODITY.NAME,
								COMMODITY.SPEC,
								COMMODITY.UNIT,
								SYS_ORGAN.CODE,
								COMMODITY.COSTPRICE,
								COMMODITY.PRICE
							order by
								min(billdata_chi.tick),
								min(billdata_chi.nd),
								sys_organ.code
							", SqlEscape(ls_sourceid), is_billid, ls_options, arr);
                    }
                    else
                    {
                        ls_sql = string.Format(@"select
								commodity.corpid,
								'{1}' as ID,
								COMMODITY.CODE,
								COMMODITY.MAIN_BARCODE AS BARCODE,
								COMMODITY.NAME,
								COMMODITY.SPEC,
								COMMODITY.UNIT,
								SUM(BILLDATA_CHI.AMOUNT) AS STOCK_AMOU,
								SYS_ORGAN.CODE AS organ,
								(select sum(s1.amount) from sendapply_data s1 where s1.code=commodity.code and s1.organ=sys_organ.code) AS AMOUNT,
								COMMODITY.COSTPRICE,
								COMMODITY.PRICE,
								100 as tick,
								uuid() as kd
							FROM COMMODITY,SYS_ORGAN,BILLDATA_CHI
							WHERE BILLDATA_CHI.ID='{0}' 
								AND BILLDATA_CHI.CODE=COMMODITY.CODE
								AND SYS_ORGAN.CODE in ({2}) 
								AND SYS_ORGAN.STATE='正常'
							GROUP BY
								commodity.corpid,
								COMMODITY.CODE,
								COMMODITY.MAIN_BARCODE,
								COMMODITY.NAME,
								COMMODITY.SPEC,
								COMMODITY.UNIT,
								SYS_ORGAN.CODE,
								COMMODITY.COSTPRICE,
								COMMODITY.PRICE
							order by
								min(billdata_chi.tick),
								min(billdata_chi.nd),
								sys_organ.code
							", SqlEscape(ls_sourceid), is_billid, ls_options);
                    }
                    // The result is imported into dw_2 with redraw off. It is not saved here.
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    dw_2.SetRedrawOff();
                    dw_2.ImportJson(list);
                    dw_2.SetRedrawOn();
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// 双击分货动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_2_DoubleClick(object sender, EventArgs e)
        {
            string ls_organ = string.Empty;
            int ll_row = 0;
            Sybase.DataWindow.ObjectAtPointer ptr = dw_2.ObjectUnderMouse;

            string ls_null = ptr.Gob.Name;
            string ls_reference = string.Empty;
            string ls_cbm_accomp = string.Empty;
            string ls_code = string.Empty;
            string ls_accomp = string.Empty;
            string ls_depart = string.Empty;
            string ls_organ_ls = string.Empty;
            string ls_meservice = string.Empty;
            string errmsg = string.Empty;
            string ls_port = string.Empty;
            string ls_sql = string.Empty;
            string ls_name = string.Empty;

            #region 增加多门店的分配
            ll_row = ptr.RowNumber;
            if (ls_null.ToLower() == "organ")
            {
                // Clipboard copy on double click is turned off for the organ column only.
                dw_2.OnDoubleClickClipboard = false;
                if (!(ll_row > 0)) return;
                if (ib_verify) return;
                ls_code = dw_2.IsItemNull(ll_row, "code") ? string.Empty : dw_2.GetItemString(ll_row, "code");
                if (ls_code == string.Empty) return;
                // ls_depart holds the header moreorgan list here.
                ls_depart = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
                ls_name = dw_2.IsItemNull(ll_row, "name") ? string.Empty : dw_2.GetItemString(ll_row, "name");
                if (ls_depart == string.Empty)
                {
                    MsgBox.ShowToast("请选择要分货的门店!");
                    return;
                }
                //创建半模型
                List<xdic> list_dw2 = dw_2.ExportJson(ll_row, ll_row);
                // The clicked row is exported as a template for the new rows.
                if (list_dw2 == null || !(list_dw2.Count > 0)) return;
                xdic xd_cur_element = list_dw2[0];
                try
                {
                    if (hc == null)
                    {
                        if (CenterID == string.Empty)
                        {
                            hc = zg.Clone() as HttpConnection;
                            hc.Open();
                        }
                        else
                        {

                            ls_meservice = opt.GetString(CenterID, "Server");
                            if (ls_meservice == string.Empty)
                            {
                                ls_meservice = Program.GetSystemConfig("ZBSERVER", "message", "");
                            }
                            else
                            {
                                ls_port = opt.GetString(CenterID, "Port", "7295");
                                ls_meservice = ls_meservice + ":" + ls_port;
                            }
                            if (ls_meservice == string.Empty) return;
                            hc = new HttpConnection();
                            hc.Database = "db" + SYS.corpid;
                            hc.Connect(ls_meservice);
                        }
                    }
                    // An existing but unconnected hc is replaced by an opened clone of zg.
                    if (!hc.IsConnected)
                    {
                        hc = zg.Clone() as HttpConnection;
                        hc.Open();
                    }
                    lock (hc)
                    {
                        // Lists each organ in moreorgan with its summed stock of this commodity.
                        // The left join keeps organs that have no stock row.
                        ls_sql = string.Format(@"select 
								sys_depart.code as organ,
								sys_depart.code,
								concat('[',sys_depart.code,']',sys_depart.name) as name,
								sum(cur_stock.amount) as stock_fd
							from sys_organ sys_depart left join cur_stock on cur_stock.code='{0}' and cur_stock.organ=sys_depart.code
							where ',{1},' like concat('%,',sys_depart.code,',%')
							group by sys_depart.code,sys_depart.name
							order by sys_depart.code", SqlEscape(ls_code), SqlEscape(ls_depart));
                        list_dw2 = hc.GetSQLJSon(ls_sql) as List<xdic>;
                        w_basic_choose win = new w_basic_choose();
                        win.is_corpid = SYS.corpid;
                        win.is_LibraryList = is_LibraryList;
                        win.dwobject = "dw_depart_schoose";
                        win.ReturnType = "json";
                        win.Text = "[" + ls_code + "] " + ls_name;
                        win.Tag = list_dw2;
                        win.zg = zg;
                        var result = win.ShowDialog();
                        if (result != DialogResult.OK)
                            return;
                        // Every row the dialog returns is processed below, and the loop does not
                        // test ifchoosed.
                        list_dw2 = win.Tag as List<xdic>;
                        dw_2.SetRedrawOff();
                        //判断有没这个门店的模型
                        foreach (xdic tempxd in list_dw2)
                        {
                            ls_sql = string.Format("code='{0}' and organ='{1}'", ls_code, tempxd.GetString("code"));
                            // An organ that already has a row for this code is skipped, so no
                            // duplicate code-and-organ rows are created.
                            ll_row = dw_2.FindRow(ls_sql, 1, dw_2.RowCount);
                            if (ll_row > 0)
                            { continue; }
                            else
                            {
                                // A row of the same code with a blank organ is filled first.
                                // Otherwise InsertRow(0) appends a new row.
                                ls_sql = string.Format("code='{0}' and (organ='' or isnull(organ))", ls_code);
                                ll_row = dw_2.FindRow(ls_sql, 1, dw_2.RowCount);
                                if (ll_row <= 0)
                                    ll_row = dw_2.InsertRow(0);
                                // The template gets this organ's stock and code and a new
                                // lowercase GUID kd. amount is removed, so the quantity is not
                                // copied into the new row.
                                xd_cur_element["stock_fd"] = tempxd["stock_fd"];
                                xd_cur_element["organ"] = tempxd["code"];
                                xd_cur_element["kd"] = base_function.GenerateGUID().ToLower();
                                xd_cur_element.Remove("amount");
                                // The same template xdic is changed in each loop pass and written
                                // into the target row.
                                dw_2.UpdateFromJson(xd_cur_element, "", "", "", ll_row, ll_row);
                            }
                        }
                        dw_2.SetRedrawOn();
                    }
                }
                catch (Exception ex)
                {
                    // Redraw is restored on error, because the normal SetRedrawOn is skipped when
                    // an exception is thrown.
                    dw_2.SetRedrawOn();
                    MsgBox.ShowError(ex.Message);
                }
            }
            else
            {
                // Other columns keep clipboard copy and the base report double-click handling.
                dw_2.OnDoubleClickClipboard = true;
                base.dw_report_DoubleClick(sender, e);
            }
            #endregion
        }

        #endregion
    }
}
