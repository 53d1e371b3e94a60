/*
 * Runs a store goods-request bill window on top of the stock-apply bill. It sets the bill's codes,
 * procedures and DataWindow objects, adds a quick-replenish button, and fills detail rows with
 * today's sales and current stock. When a detail row's code changes, today's sales for the header
 * organ are summed at once into min_stock. A pool thread then reads the export organ's stock over
 * a shared connection and raises ReadFinishEvent through Invoke, so that max_stock is written on
 * the UI thread. Quick replenish imports the lines of a chosen verified template, and clothing
 * items are resolved to size and colour variant codes before they are accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Replaces the parent's bill identity, layout and detail handling while keeping the base
    /// behaviour for every column and button it does not match.
    /// </summary>
    class w_bill_sendapply : w_bill_stockapply
    {
        #region 事件定义
        /// <summary>
        /// Carries e.Object as a two-element array holding the original ItemChangedEventArgs and a
        /// g.xdic with "amount". The handler attached in the constructor turns it into max_stock.
        /// </summary>
        private event EventHandler<ProgressEventArgs> ReadFinishEvent;
        #endregion
        #region HttpConnection对象
        /// <summary>
        /// Created on first need by the code-change lookup and reused by later lookups. It also
        /// serves as the lock that lets only one pool thread query it at a time.
        /// </summary>
        private HttpConnection hc = null;
        #endregion
        public w_bill_sendapply()
        {
            List<g.xdic> lsx_setting;

            // Declares the window's options: two YES/NO checkboxes that default to NO, a time
            // field defaulting to 4, and a free remark. appconfig must already hold a g.xdic under
            // ClassName for the assignment below to store them as ApplicationConfig.
            lsx_setting = new List<g.xdic> {
                new g.xdic{ {"code","AutoSendapply"},{"title","自动生成补货建议"},{"type","checkbox"}, {"text","自动生成补货建议"}, {"value","自动生成补货建议\tYES/自动生成补货建议\tNO"}, {"default","NO"},  {"tips","每天凌晨5点根据日均销售,生成补货建议!"} },
                new g.xdic{ {"code","AutoTre"},{"title","自动复核门店要货单"},{"type","checkbox"}, {"text","自动复核门店要货单"}, {"value","自动复核门店要货单\tYES/自动复核门店要货单\tNO"}, {"default","NO"},  {"tips",""} },
				new g.xdic{ {"code","ProcTime"},{"title","自动生成时间"},{"type","text"},{"value","4"},{"default","4"} }, 
                new g.xdic{ {"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""} }, 
            };
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = lsx_setting;

            // Reached only through Invoke, so it runs on the UI thread. Anything other than an
            // array of exactly two entries is ignored.
            this.ReadFinishEvent += (sender, e) =>
            {
                object[] la_param = e.Object as object[];
                if (la_param == null) return;
                if (la_param.Length != 2) return;
                ItemChangedEventArgs ld_temp = la_param[0] as ItemChangedEventArgs;
                g.xdic lrs_param = la_param[1] as g.xdic;

                // Rows may be deleted while the lookup runs, so the stored row number is checked
                // against the current count. For example, row 5 is skipped when only 4 rows
                // remain.
                if (dw_2.RowCount < ld_temp.RowNumber) return;
                if (lrs_param == null) return;
                dw_2.SetItemDecimal(ld_temp.RowNumber, "max_stock", lrs_param.GetDecimal("amount"));
            };
        }

        /// <summary>
        /// The base runs first, so every value assigned below replaces what the base class set.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_019";
            is_bill_type = "门店要货申请单";
            // The title is the organ code minus its first two characters, plus the first two
            // characters of the bill's "message" config. Substring throws if the organ code is
            // shorter than 2.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
            is_verify_proc = "up_sendapply_verify";
            is_treasurer_proc = "up_sendapply_treasurer";
            DSTable = "billdata_fath";
            // The header and the data source share billdata_fath, while detail rows go to
            // billdata_chi. Quick replenish checks billdata_chi to skip codes already on the bill.
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_basic_bill_query";
            dw_1.DataWindowObject = "dw_bill_sendapply_fath";
            // These three corp ids get the _costume detail layout; every other corp gets the
            // standard one.
            if (SYS.corpid == "502179" || SYS.corpid == "500935" || SYS.corpid=="502173")
                dw_2.DataWindowObject = "dw_bill_sendapply_chi_costume";
            else
                dw_2.DataWindowObject = "dw_bill_sendapply_chi";
            dw_3.DataWindowObject = "dw_bill_sendapply_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_sendapply_fath_tree";
        }

        /// <summary>
        /// Must run after the base layout exists, because the panel is added to
        /// splitContainer1.Panel2. BringToFront keeps it above the controls already there, and it
        /// is pinned at 10,25 in that panel. Its button text is what RightMenuClicked matches.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            Panel lp_3 = CreateHButtonPanel("快捷补货", 3);

            splitContainer1.Panel2.Controls.Add(lp_3);
            lp_3.BringToFront();
            lp_3.Location = new System.Drawing.Point(10, 25);
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_sqlx = string.Empty;
            string ls_organ = string.Empty;
            string ls_result = string.Empty;
            decimal ld_temp = 0;
            

            // The base handles the change first; if it rejected the value, no figures are
            // computed.
            base.dw_2_ItemChanged(sender, e);
            
            if (e.Action == ItemChangedAction.RejectData) return;

            switch (e.ColumnName)
            {
                case "code":
                    // An empty code stops here, so neither min_stock nor the stock lookup is
                    // touched.
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_code == string.Empty) return;
                    // Sales are limited to departments of the header's current organ.
                    ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    
                    //sell_waste_day+退货  
                    ls_sqlx = string.Format(@"select sum(sell_waste_day.amount) from sell_waste_day where sell_waste_day.code='{0}' 
							and sell_waste_day.selldate>=date_format(now(),'%Y-%m-%d') and sell_waste_day.type in ('单品销售','退货')  
							and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{1}') ", SqlText(ls_code), SqlText(ls_organ));
                    // A sum over no rows is not numeric, so IsNumber makes that part add 0. The
                    // second query adds child-item sales weighted by commodity_chi.amount. For
                    // example, 3 units sold directly plus 2 child units with amount 6 gives 3 + 12
                    // = 15.
                    ls_result = zg.GetString(ls_sqlx);
                    if (base_function.IsNumber(ls_result)) ld_temp += decimal.Parse(ls_result);

                    //以散量楷商品为销售商品+退货
                    ls_sqlx = string.Format(@"select sum(sell_waste_day.amount * commodity_chi.amount) from sell_waste_day,commodity_chi 
							where commodity_chi.code='{0}' and sell_waste_day.code=commodity_chi.id
								and sell_waste_day.selldate>=date_format(now(),'%Y-%m-%d') and sell_waste_day.type in ('单品销售','退货')  
								and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{1}') ", SqlText(ls_code), SqlText(ls_organ));
                    ls_result = zg.GetString(ls_sqlx);
                    if (base_function.IsNumber(ls_result)) ld_temp += decimal.Parse(ls_result);
                    
                    // This is written before the remote lookup starts, so min_stock is set even
                    // when the stock query fails or times out.
                    dw_2.SetItemDecimal(e.RowNumber, "min_stock", ld_temp);

                    // Runs off the UI thread so the network call does not block the grid. e is
                    // passed as the work item's state, and ls_code is captured from the enclosing
                    // call.
                    ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        string ls_center_info = string.Empty;
                        string ls_str = string.Empty;
                        string ls_sqlxx = string.Empty;
                        string ls_resultx = string.Empty;
                        string ls_export = string.Empty;
                        ItemChangedEventArgs e_Value = obj as ItemChangedEventArgs;
                        g.xdic lrs_param = null;
                        try
                        {

                            // The first lookup builds the connection. Without a CenterID, a clone
                            // of zg is opened. Otherwise the center's Server option is used with
                            // its Port, which defaults to 7295. If no Server is set, the ZBSERVER
                            // config value is used as given, without adding a port.
                            if (this.hc == null)
                            {
                                if (CenterID == string.Empty)
                                {
                                    hc = zg.Clone() as HttpConnection;
                                    hc.Open();
                                }
                                else
                                {
                                    ls_center_info = opt.GetString(CenterID, "Server");
                                    if (ls_center_info == string.Empty)
                                    {
                                        ls_center_info = Program.GetSystemConfig("ZBSERVER", "message", "");
                                    }
                                    else
                                    {
                                        ls_str = opt.GetString(CenterID, "Port", "7295");
                                        ls_center_info = ls_center_info + ":" + ls_str;
                                    }

                                    // With no server known, hc stays null, so the next code change
                                    // tries to build it again.
                                    if (ls_center_info == string.Empty) return;
                                    hc = new HttpConnection();
                                    // The database name is "db" plus the corp id; for example,
                                    // corp 500935 gives db500935.
                                    hc.Database = "db" + SYS.corpid;
                                    hc.Connect(ls_center_info);
                                }
                            }
                            if (!this.hc.IsConnected) return;
                            // Stock is read for the header's export organ; without one, max_stock
                            // is left unchanged.
                            ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                            if (ls_export == string.Empty) return;


                            // The query runs on its own background thread so the wait below can be
                            // capped while the lock on the shared connection is held.
                            lock (this.hc)
                            {
                                AutoResetEvent signal = new AutoResetEvent(false);
                                new Thread(() =>
                                {
                                    Thread.CurrentThread.IsBackground = true;
                                    try
                                    {
                                        
                                        ls_sqlxx = string.Format("select sum(amount) from cur_stock where code='{0}' and organ='{1}'", SqlText(ls_code), SqlText(ls_export));
                                        ls_resultx = hc.GetString(ls_sqlxx);

                                    }
                                    catch { }
                                    finally
                                    {
                                        if (signal != null) signal.Set();
                                    }
                                }).Start();
                                // Waits at most 2000 ms. On timeout the work item returns, and a
                                // result that arrives later is not used.
                                if (!signal.WaitOne(2000))
                                {
                                    return;
                                }


                                // Only a numeric sum reaches the UI, so an item with no cur_stock
                                // rows leaves max_stock as it was.
                                if (base_function.IsNumber(ls_resultx))
                                {
                                    lrs_param = new g.xdic { { "amount",ls_resultx} };
                                    // Invoke blocks this pool thread until the UI handler has
                                    // written max_stock. The handler receives a null sender and
                                    // the original e with the amount.
                                    this.Invoke(this.ReadFinishEvent, new object[] { null, new ProgressEventArgs { Object = new object[] { e, lrs_param } } });
                                    return;
                                }
                            }//lock
                        }
                        catch { }
                    }, e);

                    break;

            }
        }

        /// <summary>
        /// Only a Button sender supplies text. Any other sender falls through with empty text to
        /// the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string buttontext = string.Empty;
            string fathid = string.Empty;
            string sqlx = string.Empty;
            g.xdic rs = new g.xdic();
            string ls_id = string.Empty;
            StringBuilder lsb_temp = new StringBuilder();
            string li_corpid = string.Empty;
            List<g.xdic> lsx_DW;
            string ls_export = string.Empty;

            if (sender is Button)
            {
                buttontext = (sender as Button).Text;
            }
            switch (buttontext)
            {
                    #region 快捷补货
                case "快捷补货":
                    // An added, unverified bill is required, because is_billid becomes the ID of
                    // the imported rows and decides which codes are already present.
                    if (is_billid == string.Empty || ib_verify)
                    {
                        System.MsgBox.ShowToast("请先新增票据");
                        return;
                    }
                    // The header organ is the store being replenished. It drives both STOCK_AMOU
                    // and min_stock in the import query.
                    ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    if (ls_export == string.Empty)
                    {
                        System.MsgBox.ShowToast("请设置补货门店");
                        return;
                    }
                    dw_excel.DataWindowObject = "dw_bill_commodity_mov_fath_tree";
                    sqlx = dw_excel.is_sql;
                    // Offers only verified templates of this bill type that belong to the
                    // logged-in organ or list it in moreitem. moreitem is matched as ",code,", so
                    // organ 0102 matches ",0102,0305," but not "0102,0305".
                    fathid = string.Format(" and adjust_fath.bill_type='生鲜快捷补货商品设置' and ifnull(adjust_fath.verifier,'')<>'' and (adjust_fath.organ_code='{0}' or adjust_fath.moreitem like '%,{0},%') ", SqlText(SYS.organ_code));
                    sqlx = base_function.gf_add_where(sqlx, fathid);
                    lsx_DW = zg.GetSQLJSon(sqlx) as List<g.xdic>;

                    w_data_choose w_open = new w_data_choose();
                    w_open.is_LibraryList = is_LibraryList;
                    w_open.as_dwobject = "dw_bill_commodity_mov_fath_tree";
                    w_open.as_retType = "json";
                    w_open.Tag = lsx_DW;
                    // The chooser hands back the picked row in Tag as a g.xdic. Its id selects the
                    // template lines, and its billid is copied to the header remark.
                    DialogResult result = w_open.ShowDialog();
                    if (result != DialogResult.OK) return;
                    if (w_open.Tag == null) return;
                    if (!(w_open.Tag is g.xdic)) return;
                    rs = w_open.Tag as g.xdic;
                    if (rs == null) return;
                    ls_id = rs.GetString("id");
                    if (ls_id == string.Empty) return;

                    dw_1.SetItemString(dw_1.il_CurrentRow, "remark", rs.GetString("billid"));

                    // Returns one row per template line whose code is not yet on this bill,
                    // ordered by template TICK and then nd. AMOUNT and pack_amou start at 0, TICK
                    // is 100, and KD is a fresh UUID. STOCK_AMOU is the organ's current stock, and
                    // min_stock is today's sales computed as in dw_2_ItemChanged, with null sums
                    // turned into 0.
                    sqlx = string.Format(@"SELECT
	COMMODITY.CORPID,
	'{1}' AS ID,
	COMMODITY.CODE,
	commodity.NAME,
	commodity.SPEC,
	commodity.UNIT,
	0 AS AMOUNT,
	COMMODITY.COSTPRICE,
	COMMODITY.PRICE,
	commodity.NATURE,
	COMMODITY.CONVERSION,
	COMMODITY.MAIN_BARCODE AS BARCODE,
	COMMODITY.INCOMETAX AS TAX,
	(SELECT SUM(CUR_STOCK.AMOUNT) FROM CUR_STOCK WHERE CUR_STOCK.CODE=COMMODITY.CODE AND CUR_STOCK.ORGAN='{2}') AS STOCK_AMOU,
	commodity.keepday,
	COMMODITY.PROVIDER,
	UUID() AS KD,
	100 AS TICK,
	COMMODITY.SORT,
	0 AS pack_amou,
	ifnull((select sum(sell_waste_day.amount) from sell_waste_day where sell_waste_day.selldate>=date_format(now(),'%Y-%m-%d') and sell_waste_day.code=adjust_chi.code and sell_waste_day.type in ('单品销售','退货')  and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{2}') ),0)
		+ ifnull((select sum(sell_waste_day.amount * commodity_chi.amount) from sell_waste_day,commodity_chi where sell_waste_day.selldate>=date_format(now(),'%Y-%m-%d') and sell_waste_day.code=commodity_chi.id and commodity_chi.code=adjust_chi.code and sell_waste_day.type in ('单品销售','退货') and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{2}') ), 0) as min_stock
FROM COMMODITY,ADJUST_CHI
WHERE ADJUST_CHI.ID='{0}'
	AND COMMODITY.CODE=ADJUST_CHI.CODE
	and not exists(select 1 from billdata_chi a1 where a1.id='{1}' and a1.code=commodity.code)
order by ADJUST_CHI.TICK,adjust_chi.nd", SqlText(ls_id), SqlText(is_billid), SqlText(ls_export));

                    lsx_DW = zg.GetSQLJSon(sqlx) as List<g.xdic>;

                    // An empty or failed result leaves the grid and the save button untouched.
                    if (lsx_DW != null && lsx_DW.Count() > 0)
                    {
                        dw_2.SetRedrawOff();
                        // Rows with a null or empty code are removed before the import, all with
                        // redraw paused. Saving is enabled afterwards.
                        dw_2.DeleteEmptyRow("isnull(code) or code=''");
                        dw_2.ImportJson(lsx_DW);

                        dw_2.SetRedrawOn();
                        ue_setMenu("m_save", "enabled", "true");
                    }

                    break;
                    #endregion
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// When focus enters sort, its dropdown is limited to codes two characters long. That case
        /// does not call the base, while every other column does.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {

            switch (e.ColumnName)
            {
                case "sort":
                    Sybase.DataWindow.DataWindowChild ldw_child = dw_1.GetChild("sort");
                    ldw_child.SetFilter("len(code)=2");
                    ldw_child.Filter();
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// For each incoming row of nature 组装商品 whose code has a commodity_chi row, it finds the
        /// first detail row with that code and replays a code change on it. This recomputes
        /// min_stock and starts the stock lookup. It returns true for every input, including a
        /// non-list obj.
        /// </summary>
        public override bool SetDataWindowCommodityExInfo(object obj = null)
        {
            string ls_code = string.Empty;
            string ls_name = string.Empty;
            string ls_sqlx = string.Empty;
            string ls_fathid = string.Empty;
            string ls_nature = string.Empty;
            int RowNumber = 0;
            List<g.xdic> lsx_param = null;

            if (obj is List<g.xdic>)
            {
                lsx_param = obj as List<g.xdic>;
                foreach (g.xdic row in lsx_param)
                {
                    ls_code = ForestJson.GetItemString(row, "code");
                    ls_nature = ForestJson.GetItemString(row, "nature");

                    if (ls_nature == "组装商品")
                    {
                        ls_sqlx = "select code from commodity_chi where id='" + SqlText(ls_code) + "'";
                        ls_fathid = zg.GetSQLString(ls_sqlx);

                        RowNumber = dw_2.FindRow(string.Format("code='{0}'", ls_code), 1, dw_2.RowCount);
                        if (RowNumber > 0 && ls_fathid != string.Empty)
                        {
                            dw_2.SetItemString(RowNumber, "code", ls_code);
                            ItemChangedEventArgs args = new ItemChangedEventArgs(RowNumber, "code", ls_code, 0);
                            dw_2_ItemChanged(this, args);
                        }
                    }
                }
            }
            else
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Items of nature 服装商品 become a variant code. The user picks a size (class SZ) and a
        /// colour (class CL) from the item's active commodity_size entries. The code becomes base +
        /// size + colour, for example A100 + 38 + RD gives A10038RD, and spec becomes the size
        /// name, "/", and the colour name. 服装商品明细 items keep their code. Any other nature goes to
        /// the base check. A false result means the item was rejected or the user cancelled.
        /// </summary>
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            bool result = false;
            List<g.xdic> lsx_DW = null;
            string sqlx = string.Empty;
            string ls_class_sz = string.Empty;
            string ls_class_cl = string.Empty;
            string ls_code = string.Empty;
            string ls_oldcode = string.Empty;
            string ls_status = string.Empty;
            string barcode = string.Empty;
            // Only the base check reads cfg; the two clothing branches ignore it.
            if (cfg == null) cfg = new g.xdic { 
                { "nature",       "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品,服装商品明细"}, 
                { "style",     "0,1,2,3,4"},
                { "MastMinUnit",  "YES"}
            };
            if (as_change == null) as_change = "YES";
            if(rs.GetString("nature")=="服装商品")
            {
                //1,选择SZ
                //2,选择CL
                sqlx = string.Format(@"select code_list.* from code_list inner join commodity_size on commodity_size.code='{0}' and commodity_size.size=code_list.code and commodity_size.state='正常' 
						where code_list.class='SZ' and code_list.state='正常'
					union all
					select code_list.* from code_list inner join commodity_size on commodity_size.code='{0}' and commodity_size.color=code_list.code and commodity_size.state='正常' 
						where code_list.class='CL' and code_list.state='正常'
					order by code", SqlText(rs.GetString("code")));
                lsx_DW = zg.GetSQLJSon(sqlx) as List<g.xdic>;

                List<g.xdic> lsx_temp = lsx_DW.FindAll(row => row.GetString("class").ToLower() == "sz");

                // With one option it is taken without asking. With none, the item is rejected.
                if (lsx_temp.Count == 0) return false;
                if (lsx_temp.Count>1)
                {
                    w_basic_single_choose lw_temp = new w_basic_single_choose();
                    lw_temp.is_LibraryList = is_LibraryList;
                    lw_temp.DataWindowObject = "dw_code_list_choose";
                    lw_temp.Tag = lsx_temp;

                    if (lw_temp.ShowDialog() != DialogResult.OK) return false;

                    g.xdic temp = lw_temp.Tag as g.xdic;
                    if (temp == null) return false;
                    ls_class_sz = temp.GetString("code");
                    rs["spec"] = temp.GetString("name");
                    if (ls_class_sz == string.Empty) return false;
                }
                else
                {
                    ls_class_sz = lsx_temp[0]["code"].ToString();
                    rs["spec"] = lsx_temp[0]["name"].ToString();
                    if (ls_class_sz == string.Empty) return false;
                }

                // A colour is required like a size. A single option is taken without a dialog, and
                // its name is appended after a slash, so "M" and "Red" give "M/Red".
                lsx_temp = lsx_DW.FindAll(row => row.GetString("class").ToLower() == "cl");
                if (lsx_temp.Count == 0) return false;

                if (lsx_temp.Count > 1)
                {
                    w_basic_single_choose lw_temp = new w_basic_single_choose();
                    lw_temp.is_LibraryList = is_LibraryList;
                    lw_temp.DataWindowObject = "dw_code_list_choose";
                    lw_temp.Tag = lsx_temp;

                    if (lw_temp.ShowDialog() != DialogResult.OK) return false;

                    g.xdic temp = lw_temp.Tag as g.xdic;
                    if (temp == null) return false;
                    ls_class_cl = temp.GetString("code");
                    rs["spec"] = rs["spec"].ToString() + "/" + temp.GetString("name");
                    if (ls_class_cl == string.Empty) return false;
                }
                else
                {
                    ls_class_cl = lsx_temp[0]["code"].ToString();
                    rs["spec"] = rs["spec"].ToString() + "/" + lsx_temp[0]["name"].ToString();
                    if (ls_class_cl == string.Empty) return false;
                }

                ls_code = rs.GetString("code") + ls_class_sz + ls_class_cl;

                // The composed variant must exist with state 正常. An unknown code returns an empty
                // state and is rejected with the message.
                sqlx = string.Format("select state from commodity where code='{0}'", SqlText(ls_code));
                ls_status = zg.GetString(sqlx);
                if (ls_status != "正常")
                {
                    System.MsgBox.ShowError("该型号已" + ls_status + "!");
                    return false;
                }
                    

                rs["code"] = ls_code;
                sqlx = string.Format("select barcode from comm_barcode where code='{0}'", SqlText(ls_code));
                barcode=zg.GetString(sqlx);
                // The variant's own barcode, or empty if it has none, is stored under DrugCode.
                rs["DrugCode"] = barcode;
                result = true;
            }
            else if (rs.GetString("nature") == "服装商品明细")
            {
                ls_code = rs.GetString("code");
                sqlx = string.Format("select state from commodity where code='{0}'", SqlText(ls_code));
                ls_status = zg.GetString(sqlx);
                if (ls_status != "正常")
                {
                    System.MsgBox.ShowError("该型号已" + ls_status + "!");
                    return false;
                }

                rs["code"] = ls_code;
                // For a detail item, barcode comes from the child ids listed under this code in
                // commodity_chi. DrugCode comes from the code's own barcode entry.
                sqlx = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", SqlText(ls_code));
                barcode=zg.GetString(sqlx);
                rs["barcode"] = barcode;
                rs["code"] = ls_code;
                sqlx = string.Format("select barcode from comm_barcode where code='{0}'", SqlText(ls_code));
                barcode = zg.GetString(sqlx);
                rs["DrugCode"] = barcode;
                result = true;
            }
            else
            {
                result = base.VerifyCommodityInfo(rs, cfg, as_change);
            }
            return result;
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling backslashes and then single
        /// quotes, so a'b\c becomes a''b\\c. Null is returned as null, and string.Format then
        /// inserts it as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }

}
