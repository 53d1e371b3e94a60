/*
 * Maintains a commodity request bill made of a header row in dw_1 and detail rows in dw_2, stored
 * in commodity_req_fath and commodity_req_chi. Detail rows can be filled from a remote catalogue
 * by barcode, imported from Excel, text or JSON, or cleaned of duplicate barcodes. Editing the
 * sale price, member price or margin keeps the other two consistent. Verification saves the bill,
 * runs up_bill_commodity_process on the server, then reloads the details. A separate action writes
 * sell_data rows and a verified adjust bill for the chosen departments in one transaction.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

    /// <summary>
    /// Bill window built on w_basic_zgbill; most members are overrides of that base, and the base
    /// keeps the bill id, verified flag and DataWindows they share.
    /// </summary>
    internal class w_bill_commodity : w_basic_zgbill
    {
        /// <summary>
        /// Cache of catalogue entries returned by the remote commodity service, searched by their
        /// "barcode" key. A background thread appends to it under a lock on the list itself.
        /// </summary>
        List<g.xdic> CommodityList = new List<g.xdic>();
        /// <summary>
        /// Sets the detail DataWindow rules and records this window's configurable options under
        /// appconfig[ClassName], so that GetWindowConfig can read them later.
        /// </summary>
        public w_bill_commodity()
        {
            // Entry on a detail row starts at main_barcode.
            this.dw_2.is_FirstColumn = "main_barcode";
            // A detail row counts as empty only when both main_barcode and name are null or blank.
            // The same test is used by ImportJson and reset in ue_initializtion.
            this.dw_2.is_FindStr = "(isnull(main_barcode) or main_barcode='') and (isnull(name) or name='')";
            // Adds the Excel export and import menu items to the ones the base already shows.
            this.is_MenuItems = this.is_MenuItems + ",m_savexls,m_import";
            this.dw_2.GotFocus += new EventHandler(this.dw_2_GotFocus);
            // Keeps a blank code from marking a row as empty, so rows are judged by barcode and
            // name only.
            this.dw_2.CodeIsEmptyRowCondition = false;
            // Each option is an xdic with code, title, type, default and display fields. A
            // checkbox "value" holds two choices separated by "/", each a label and a YES or NO
            // value joined by a tab.
            List<g.xdic> @this = new List<g.xdic>();
            // MxSortInclude checkbox, off (NO) by default.
            @this.Add(new g.xdic {
                {
                    "code",
                    "MxSortInclude"
                },
                {
                    "title",
                    "明细类别校验"
                },
                {
                    "type",
                    "checkbox"
                },
                {
                    "text",
                    "明细类别校验"
                },
                {
                    "value",
                    "明细类别必须为大类下级\tYES/明细类别必须为大类下级\tNO"
                },
                {
                    "default",
                    "NO"
                },
                {
                    "tips",
                    "明细类别必须为大类下级！"
                }
            });
            // NoSyncMemp checkbox, off by default; dw_2_ItemChanged reads it to decide whether a
            // new sale price is also copied to memprice.
            @this.Add(new g.xdic {
                {
                    "code",
                    "NoSyncMemp"
                },
                {
                    "title",
                    "不同步会员价"
                },
                {
                    "type",
                    "checkbox"
                },
                {
                    "text",
                    "不同步会员价"
                },
                {
                    "value",
                    "修改售价不同步会员价\tYES/修改售价同步会员价\tNO"
                },
                {
                    "default",
                    "NO"
                },
                {
                    "tips",
                    "修改售价不同步会员价！"
                }
            });
            // Free text remark option with an empty default.
            @this.Add(new g.xdic {
                {
                    "code",
                    "remark"
                },
                {
                    "title",
                    "备注"
                },
                {
                    "type",
                    "text"
                },
                {
                    "value",
                    ""
                },
                {
                    "default",
                    ""
                }
            });
            (base.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = @this;
        }

        /// <summary>
        /// Runs after the base load, then narrows the header's sort dropdown, turns on auto-select
        /// for most detail columns and adds JSON to the import file types.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            base.ue_setMenu("m_custom", "text", "处理");
            DataWindowChild dataWindowChild = this.dw_1.GetChild("sort");
            // Only sort codes two characters long stay in the header's dropdown. For example, "01"
            // is kept and "0101" is hidden.
            dataWindowChild.SetFilter("len(code)=2");
            dataWindowChild.Filter();
            this.dw_2.SetRedrawOn();
            // The listed dropdown-style columns are skipped. Any Modify error on the rest is
            // ignored, so a column that rejects the setting leaves the others unaffected.
            foreach (DataWindowColumn column in this.dw_2.dwColumn)
            {
                if (column.ColumnName != "sort" && column.ColumnName != "style" && column.ColumnName != "season" && column.ColumnName != "class" && column.ColumnName != "sex" && column.ColumnName != "size" && column.ColumnName != "color")
                {
                    try
                    {
                        this.dw_2.Modify(column.ColumnName + ".edit.autoselect=yes");
                    }
                    catch
                    {
                    }
                }
            }
            // Sets the "dataxy" option of this window to NO.
            this.CurrentOption["dataxy"] = "NO";
            // Adds a JSON choice to the existing filter string, which base.ImportJson can then
            // load.
            this.ImportFilter = this.ImportFilter + "|json数据(*.json)|*.json";
        }

        /// <summary>
        /// Adds the "删除重复" and "商品校验" buttons beside the detail grid. Their captions come back as
        /// Tag values in RightMenuClicked.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Only a window with no CenterID that is not named w_bill_shop_commodity gets the
            // panel.
            if ((this.CenterID == string.Empty) && (this.ClassName != "w_bill_shop_commodity"))
            {
                Panel panelh = base.CreateHButtonPanel("删除重复,商品校验", 5, 0);
                this.splitContainer1.Panel2.Controls.Add(panelh);
                panelh.BringToFront();
                panelh.Location = new Point(20, 10);
            }
        }

        /// <summary>
        /// Sets the bill code, type, tables and verify procedure, then lets the base initialise,
        /// then binds the four DataWindow objects and adds one blank header row.
        /// </summary>
        public override void ue_initializtion()
        {
            // With a CenterID the window is read-only here: new, save, delete, verify and cancel
            // are removed from the menu.
            if (this.CenterID != string.Empty)
            {
                this.RemoveMenuItems = this.RemoveMenuItems + ",m_new,m_save,m_delete,m_verify,m_cancel,";
            }
            // All of these fields are assigned before base.ue_initializtion() is called.
            this.is_bill_code = "bill_001";
            this.is_bill_type = "建档申请单";
            // The title is organ_code from its third character on, followed by the first two
            // characters of the bill_001 "message" config. Organ_code must have at least two
            // characters or Substring throws.
            this.is_bill_title = this.SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_bill_commodity_verify";
            this.DSTable = "commodity_req_fath";
            this.FathTable = "commodity_req_fath";
            this.DetailTable = "commodity_req_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // The DataWindow objects are bound only after the base call has run.
            this.dw_1.DataWindowObject = "dw_bill_commodity_fath";
            this.dw_2.DataWindowObject = "dw_bill_commodity_chi";
            this.dw_3.DataWindowObject = "dw_bill_commodity_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_commodity_fath_tree";
            this.dw_2.is_FindStr = "(isnull(main_barcode) or main_barcode='') and (isnull(name) or name='')";
            // The tree and footer share the header's rows, so a header change shows in all three
            // views.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            // Adds one blank header row.
            this.dw_1.InsertRow(0);
            // The provider column in the details stays visible only for that one corpid. For any
            // other corpid it is hidden, and a failing Modify is ignored.
            if (this.SYS.corpid != "502341")
            {
                try
                {
                    this.dw_2.Modify("provider.visible=0");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets how many characters the detail code column accepts, using the length of config
        /// "08".
        /// </summary>
        public override void SetMainDataWindow()
        {
            base.SetMainDataWindow();
            string item = string.Empty;
            item = Program.GetSystemConfig("08", "message", "");
            // Only a config value of three or four characters changes ai_masklen. For example,
            // "0000" gives 4, while "" or "00000" keeps the value already in ai_masklen.
            if ((item.Length > 2) && (item.Length < 5))
            {
                this.ai_masklen = item.Length;
            }
            // The detail code edit limit follows ai_masklen.
            this.dw_2.Modify("code.edit.limit=" + this.ai_masklen.ToString());
        }

        /// <summary>
        /// Dispatches the custom actions by name. The name is a Button's Tag or a string passed as
        /// sender, as dw_1_ButtonClicked does for "部门设置". Names not handled here go to the base.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string vs = string.Empty;
            string sql = string.Empty;
            string barcodelist = string.Empty;
            string err = string.Empty;
            string li_code = string.Empty;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            int rcnt = 1;
            int li_row = 1;
            string ls_main_barcode = string.Empty;
            string ls_billid = string.Empty;
            string ls_reason = string.Empty;
            bool li_ret = false;
            StringBuilder bigsql = new StringBuilder();
            // Nothing runs without a loaded bill, not even the base handler.
            if (this.is_billid == string.Empty)
            {
                return;
            }
            // Any other sender type leaves vs empty, which falls through to the base.
            if (sender is Button)
            {
                Button mnu = sender as Button;
                vs = mnu.Tag.ToString();
            }
            else if (sender is string)
            {
                vs = sender as string;
            }
            switch (vs)
            {
                // Removes later detail rows whose main_barcode repeats an earlier row, so the
                // first occurrence is kept. It is not allowed on a verified bill.
                case "删除重复":
                    if (this.ib_verify)
                    {
                        return;
                    }
                    this.dw_2.SetRedrawOff();
                    // The bound is re-read on every pass, so it follows RowCount as rows are
                    // deleted. The last row is never the starting row of a search, because a later
                    // duplicate is always found from an earlier row.
                    for (li_row = 1; li_row < this.dw_2.RowCount; li_row++)
                    {
                        ls_main_barcode = this.dw_2.IsItemNull(li_row, "main_barcode") ? string.Empty : this.dw_2.GetItemString(li_row, "main_barcode");
                        if (ls_main_barcode != string.Empty)
                        {
                            rcnt = 1;
                            // Searches from the row after li_row and deletes matches until FindRow
                            // stops returning a positive row. For example, with barcodes A,B,A,A,
                            // the pass at row 1 deletes row 3 twice, which removes both later A
                            // rows, and leaves A,B.
                            while (rcnt > 0)
                            {
                                rcnt = this.dw_2.FindRow("main_barcode='" + ls_main_barcode + "'", li_row + 1, this.dw_2.RowCount);
                                if (rcnt > 0)
                                {
                                    this.dw_2.DeleteRow(rcnt);
                                }
                            }
                        }
                    }
                    this.dw_2.SetRedrawOn();
                    return;

                // Saves, warns about names that already exist in commodity, then runs the
                // processing procedure and reloads the bill.
                case "商品校验":
                    if (this.ib_verify)
                    {
                        return;
                    }
                    // The procedure reads the saved rows from the database, so it cannot run
                    // unless the save succeeds.
                    li_ret = this.ue_save();
                    if (!li_ret)
                    {
                        MessageBox.Show("单据保存失败！");
                        return;
                    }
                    // Picks up to 10 detail rows with no barcode whose name matches an active
                    // commodity, so the user can confirm before duplicates are created.
                    sql = string.Format("select name,kd from commodity_req_chi where id='{0}' and ifnull(main_barcode,'')='' and exists(select 1 from commodity where commodity.name=commodity_req_chi.name and commodity.state='正常') limit 10", QuoteSql(this.is_billid));
                    var interfacejson = this.zg.GetSQLJSon(sql) as List<g.xdic>;
                    if ((interfacejson != null) && (interfacejson.Count > 0))
                    {
                        ls_reason = string.Join("\r\n", (from row in interfacejson
                                                         select row.GetString("name")).ToArray<string>());
                        // The prompt appears only when the joined names are longer than five
                        // characters; a shorter list proceeds without asking.
                        if ((ls_reason.Length > 5) && (MessageBox.Show("以下资料已存在,是否继续?\r\n" + ls_reason, "提示", MessageBoxButtons.YesNo) != DialogResult.Yes))
                        {
                            return;
                        }
                    }
                    // Every value placed in the SQL text is escaped with QuoteSql.
                    sql = string.Format("execute up_bill_commodity_process '{0}','{1}','{2}'", QuoteSql(this.SYS.corpid), QuoteSql(this.is_billid), QuoteSql(this.op_name));
                    try
                    {
                        if (!this.zg.ExecuteProc(sql))
                        {
                            MessageBox.Show("商品校验失败：" + this.zg.ErrorMessage);
                            return;
                        }
                        // Clears the details and BillRetrieved, then refires the tree focus change
                        // with IsAppEvent set so the current bill is fetched again. The flag is
                        // cleared in finally even if that handler throws.
                        this.dw_2.Reset();
                        this.BillRetrieved = null;
                        try
                        {
                            this.IsAppEvent = true;
                            this.dw_tree_RowNumberFocusChanged(this.dw_tree, new RowFocusChangedEventArgs(this.dw_1.il_CurrentRow), true);
                        }
                        finally
                        {
                            this.IsAppEvent = false;
                        }
                        this.ue_refresh();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("商品校验失败：" + ex.Message);
                        return;
                    }

                    return;

                // Lets the user pick departments, then for each chosen department creates
                // sell_data rows for every commodity on this bill that the department's organ does
                // not yet sell. It records them as a verified adjust bill, all in one transaction.
                case "部门设置":
                    {
                        // Lists active departments flagged grade '是', with the display name shown
                        // as "[code]name".
                        sql = @"select sys_depart.*,concat('[',code,']',name) as name from sys_depart where state='正常' and grade='是' order by code";
                        var ls_interfacejson = this.zg.GetSQLJSon(sql) as List<g.xdic>;
                        w_basic_choose chooseWindow = new w_basic_choose();
                        chooseWindow.is_corpid = this.SYS.corpid;
                        chooseWindow.is_LibraryList = this.is_LibraryList;
                        chooseWindow.dwobject = "dw_organ_choose";
                        chooseWindow.ReturnType = "all";
                        // The chooser receives the list in Tag and returns it, marked with
                        // ifchoosed=1 on selected rows, in Tag on OK.
                        chooseWindow.Tag = ls_interfacejson;
                        DialogResult dialogResult = chooseWindow.ShowDialog();
                        if (dialogResult != DialogResult.OK)
                        {
                            return;
                        }
                        ls_interfacejson = chooseWindow.Tag as List<g.xdic>;
                        // The organ and depart of the first chosen row become the header organ and
                        // depart of the generated bill.
                        var ls_organ_code = ls_interfacejson.FindAll(row => row.GetInt32("ifchoosed") == 1);
                        g.xdic ls_choosed = ls_organ_code?.FirstOrDefault();

                        if (ls_choosed != null)
                        {
                            ls_organ = ls_choosed.GetString("organ");
                            ls_depart = ls_choosed.GetString("depart");
                        }
                        // Builds a quoted IN list from the chosen codes. For example, "01" and
                        // "02" give '01','02'; choosing nothing gives ''.
                        li_code = "'" + string.Join("','", from row in ls_interfacejson.FindAll(row => row.GetInt32("ifchoosed") == 1) select QuoteSql(row.GetString("code"))) + "'";
                        // Any row returned means two chosen departments share an organ, which is
                        // refused.
                        sql = string.Format("select 1 from sys_depart where code in ({0}) group by organ having count(*)>1", li_code);
                        err = this.zg.GetString(sql);
                        if (err != string.Empty)
                        {
                            MsgBox.ShowError("门店不能重复!");
                            return;
                        }
                        // The unquoted chosen codes, joined by commas, are stored in moreitem of
                        // the generated header.
                        barcodelist = string.Join(",", from row in ls_interfacejson.FindAll(row => row.GetInt32("ifchoosed") == 1) select row.GetString("code"));
                        // The current header row, exported as JSON, becomes the template for the
                        // adjust_fath header.
                        ls_interfacejson = this.dw_1.ExportJson(this.dw_1.il_CurrentRow, this.dw_1.il_CurrentRow);
                        if ((ls_interfacejson == null) || (ls_interfacejson.Count() <= 0))
                        {
                            return;
                        }
                        // Pairs each commodity with each chosen department. A commodity is
                        // included if its code is on this bill, or it is a child code in
                        // commodity_chi of a '服装商品' row on this bill. Pairs already present in
                        // sell_data for that department's organ are dropped, and each result row
                        // gets a fresh uuid as kd.
                        sql = string.Format(@"select 
							commodity.corpid,
							sys_depart.organ,
							sys_depart.code as depart,
							commodity.code,
							commodity.price,
							commodity.memprice,
							commodity.main_barcode as barcode,
							uuid() as kd
						from commodity,sys_depart
						where (commodity.code in (select code from commodity_req_chi where commodity_req_chi.id='{0}')
							or commodity.code in (select commodity_chi.code from commodity_req_chi,commodity_chi where commodity_req_chi.id='{0}' and commodity_req_chi.nature='服装商品' and commodity_req_chi.code=commodity_chi.id))
							and sys_depart.code in ({1})
							and not exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ=sys_depart.organ);", QuoteSql(this.is_billid), li_code);
                        var ls_sell_data = this.zg.GetSQLJSon(sql) as List<g.xdic>;
                        if ((ls_sell_data == null) || (ls_sell_data.Count <= 0))
                        {
                            MsgBox.Show("无资料需要下放部门");
                            return;
                        }
                        // The sell_data statements are generated before the rows gain id and tick,
                        // using only the listed columns.
                        sql = ForestJson.to_sql(ls_sell_data, "sell_data", "", "corpid,organ,depart,code,price,memprice,kd", "", ";");
                        bigsql.AppendLine(sql);
                        // A new server bill id of type bill_046 numbers the generated adjust bill.
                        // An empty result stops before anything is written.
                        ls_billid = this.zg.GetServerBillid(this.SYS.corpid, "bill_046");
                        if (ls_billid == string.Empty)
                        {
                            MsgBox.ShowError("单据号获取失败:" + this.zg.ErrorMessage);
                            return;
                        }
                        // rcnt is still 1 here, so ticks run 10, 20, 30 in row order.
                        foreach (g.xdic row in ls_sell_data)
                        {
                            row["corpid"] = this.SYS.corpid;
                            row["id"] = ls_billid;
                            row["barcode"] = row.GetString("barcode");
                            row["tick"] = rcnt * 10;
                            rcnt++;
                        }
                        // The same rows, now carrying the new id and tick, become adjust_chi rows
                        // written with "replace".
                        sql = ForestJson.to_sql(ls_sell_data, "adjust_chi", "replace", "corpid,id,code,barcode,costprice,price,memprice,kd,tick", "", ";");
                        bigsql.AppendLine(sql);
                        // Turns the exported header into the adjust bill. The old id is kept in
                        // remark, and operator and verifier are both the current user, so the bill
                        // is stored as already verified.
                        var fath = ls_interfacejson.FirstOrDefault();
                        fath["moreitem"] = barcodelist;
                        fath["bill_type"] = "商品部门设置单";
                        fath["remark"] = fath.GetString("id") + "自动生成";
                        fath["id"] = ls_billid;
                        fath["operator"] = this.op_name;
                        fath["verifier"] = this.op_name;
                        fath["ver_date"] = DateTime.Now;
                        fath["rec_date"] = DateTime.Now;
                        fath["organ"] = ls_organ;
                        fath["depart"] = ls_depart;
                        sql = ForestJson.to_sql(fath, "adjust_fath", "", "corpid,id,billid,provider,contractid,type,busdate,organ,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type", "", ";");
                        bigsql.AppendLine(sql);
                        // All three statement groups run in one transaction, so a failure writes
                        // no sell_data, adjust_chi or adjust_fath rows.
                        if (!this.zg.ExecuteSQLTransaction(bigsql.ToString()))
                        {
                            MsgBox.ShowError("商品部门设置失败:" + this.zg.ErrorMessage);
                        }
                        else
                        {
                            MsgBox.Show("商品部门设置成功!");
                        }
                        return;
                    }
            }
            // Reached only for names not handled above.
            base.RightMenuClicked(sender, e);
        }

        /// <summary>
        /// Validates each detail edit against the header, stamps the row's keys, then applies the
        /// column rules below. The window is refreshed afterwards, except when a margin edit
        /// returns early.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_id = string.Empty;
            double ld_tick = 0.0;
            int li_row = 0;
            string ls_provider = string.Empty;
            string ls_kd = string.Empty;
            string ls_nature = string.Empty;
            string ls_name = string.Empty;
            double ls_price = 0.0;
            double ls_mlv = 0.0;
            string ls_result = string.Empty;
            int rc = 0;
            bool li_ret = false;
            double ld_costprice = 0.0;
            double ld_price = 0.0;
            double ld_mlv = 0.0;
            string ls_barcode = string.Empty;
            string ls_nosyncmemp = string.Empty;
            g.xdic CommodityJson;
            // With no current header row the edit is rejected.
            if (base.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
            }
            else
            {
                ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
                ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
                // The header must have an id before any detail can be entered.
                if (ls_id == string.Empty)
                {
                    MessageBox.Show("请先新增票据!");
                    e.Action = ItemChangedAction.Reject;
                }
                else
                {
                    // Every edited row is tied to the bill id and the company.
                    this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    this.dw_2.SetItemString(e.RowNumber, "corpid", this.SYS.corpid);
                    li_row = e.RowNumber;
                    if (this.dw_2.DataWindowColumnExists("kd"))
                    {
                        // A row without kd gets a new lower-case GUID, so each detail row has a
                        // key before it is saved.
                        ls_kd = this.dw_2.IsItemNull(li_row, "kd") ? string.Empty : this.dw_2.GetItemString(li_row, "kd");
                        if (ls_kd == string.Empty)
                        {
                            this.dw_2.SetItemString(li_row, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                    }
                    if (this.dw_2.DataWindowColumnExists("TICK"))
                    {
                        // A missing or non-positive TICK becomes the row number times 100, so row
                        // 3 gets 300.
                        ld_tick = this.dw_2.IsItemNull(li_row, "TICK") ? 0.0 : this.dw_2.GetItemDouble(li_row, "TICK");
                        if (ld_tick <= 0.0)
                        {
                            ld_tick = li_row * 100;
                            this.dw_2.SetItemDouble(li_row, "TICK", ld_tick);
                        }
                    }
                    // Read before the switch; the margin branches use these values.
                    ld_costprice = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
                    ls_nature = this.dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "nature");
                    switch (e.ColumnName)
                    {
                        // Code edits are accepted with no extra handling and are not passed to the
                        // base.
                        case "code":
                            break;
                        // Fills the row from the catalogue unless the GetCouldCommodityInfo option
                        // is set to NO.
                        case "main_barcode":
                            if (this.GetWindowConfig("", "GetCouldCommodityInfo", "message", "").ToUpper() != "NO")
                            {
                                ls_barcode = e.Data;
                                // A barcode already in the cache is applied at once; otherwise the
                                // catalogue service is queried on a background thread.
                                CommodityJson = this.CommodityList.FirstOrDefault(row => row.GetString("barcode") == ls_barcode);
                                if (CommodityJson == null)
                                {
                                    // The thread captures e and the row number. The UI is not
                                    // blocked, so the row may change before the reply arrives.
                                    Thread workingThread = new Thread(new ParameterizedThreadStart((System.Object obj1) =>
                                    {
                                        int li_row1 = e.RowNumber;
                                        string la = ServerInfo.CatalogHost + "/v4_1/lion/GetCommodityInfo";
                                        try
                                        {
                                            string Secrect = Program.GetSystemConfig("AppSecrect", "message", "");
                                            // Barcodes shorter than 8 characters are not sent to
                                            // the service.
                                            if ((obj1 as string).Length < 8) return;
                                            g.xdic PostJson = new g.xdic();
                                            PostJson["corpid"] = this.SYS.corpid;
                                            PostJson["organ_code"] = this.SYS.organ_code;
                                            PostJson["barcode"] = new string[] { obj1 as string };
                                            // Signs the request body with the AppSecrect config
                                            // value before it is posted.
                                            ForestJson.GenerateSign(PostJson, Secrect);
                                            ls_result = n_httpobject.GetWebMethodResult(la, "POST", null, g.xjson.to_string(PostJson));
                                            PostJson = g.xjson.to_object(ls_result) as g.xdic;
                                            // A reply whose ReturnCode is not "OK" ends the thread
                                            // without a message. Any exception in the thread is
                                            // also swallowed by the empty catch.
                                            if (PostJson.GetString("ReturnCode") != "OK") return;
                                            var cjs = PostJson["CommodityList"] as object[];
                                            // Lock on the list guards the appends against another
                                            // lookup thread started by a later barcode edit.
                                            lock (CommodityList)
                                            {
                                                foreach (g.xdic js in cjs)
                                                {
                                                    // Removes the listed fields from each returned item
                                                    // before it is cached, so applying it never
                                                    // overwrites those detail columns.
                                                    js.Remove("corpid");
                                                    js.Remove("code");
                                                    js.Remove("nature");
                                                    js.Remove("provider");
                                                    js.Remove("ifstock");
                                                    js.Remove("recdate");
                                                    js.Remove("operator");
                                                    js.Remove("ifsale");
                                                    js.Remove("moditime");
                                                    js.Remove("state");
                                                    js.Remove("style");
                                                    js.Remove("sort");
                                                    CommodityList.Add(js);
                                                }
                                                // Only a row whose name is still blank is filled, so
                                                // a name typed while the request ran is kept.
                                                ls_name = this.dw_2.IsItemNull(li_row1, "name") ? string.Empty : this.dw_2.GetItemString(li_row1, "name");
                                                if (ls_name == string.Empty)
                                                {
                                                    // Looks the barcode up again in the refreshed cache
                                                    // and stamps the same keys as the cached path below.
                                                    Action act = new Action(() =>
                                                    {
                                                        var commdityjson = CommodityList.FirstOrDefault(row => row.GetString("barcode") == ls_barcode);
                                                        if (commdityjson != null)
                                                        {
                                                            commdityjson["corpid"] = SYS.corpid;
                                                            commdityjson["id"] = is_billid;
                                                            commdityjson["tick"] = 100;
                                                            commdityjson["kd"] = base_function.GenerateGUID();
                                                            dw_2.UpdateFromJson(commdityjson, "main_barcode", "", "main_barcode", li_row1, li_row1);
                                                        }
                                                    });
                                                    // Invoke runs the update on the UI thread, because
                                                    // DataWindow controls must be changed from the
                                                    // thread that owns them.
                                                    Invoke(act);
                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    ));
                                    // A background thread does not keep the process alive when the
                                    // window closes.
                                    workingThread.IsBackground = true;
                                    workingThread.Start(ls_barcode);
                                }
                                else
                                {
                                    // Cached path: stamps corpid, id, tick 100 and a new kd, then
                                    // copies the item into this row matched on main_barcode.
                                    CommodityJson["corpid"] = this.SYS.corpid;
                                    CommodityJson["id"] = this.is_billid;
                                    CommodityJson["tick"] = 100;
                                    CommodityJson["kd"] = base_function.GenerateGUID();
                                    base.dw_2.UpdateFromJson(CommodityJson, "main_barcode", "", "main_barcode", e.RowNumber, e.RowNumber);
                                }
                            }
                            break;
                        case "price":
                        case "memprice":
                            // A new sale price comes from e.Data, since the row still holds the
                            // old value during ItemChanged.
                            if (e.ColumnName == "price")
                            {
                                ls_price = Math.Round(string.IsNullOrEmpty(e.Data) ? 0.0 : double.Parse(e.Data), 2);
                                // Unless NoSyncMemp is YES, memprice is set to the same rounded
                                // price.
                                ls_nosyncmemp = this.GetWindowConfig("w_bill_commodity", "NoSyncMemp", "message", "");
                                if (ls_nosyncmemp != "YES")
                                    this.dw_2.SetItemDouble(e.RowNumber, "memprice", Math.Round(ls_price, 2));
                                ld_costprice = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
                                ls_price = Math.Round(string.IsNullOrEmpty(e.Data) ? 0.0 : double.Parse(e.Data), 2);
                            }
                            else
                            {
                                // A member price edit recomputes the margin from the row's stored
                                // sale price, not from the new member price.
                                double ld_rowprice;
                                if (this.dw_2.IsItemNull(e.RowNumber, "price"))
                                {
                                    ld_rowprice = 0;
                                }
                                else
                                {
                                    ld_rowprice = this.dw_2.GetItemDouble(e.RowNumber, "price");
                                }
                                ls_price = ld_rowprice;
                            }
                            ls_nature = this.dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "nature");
                            // For rows whose nature starts with '联营', mlv holds costprice itself
                            // rather than a percentage.
                            if (ls_nature.StartsWith("联营"))
                            {
                                this.dw_2.SetItemDouble(e.RowNumber, "mlv", ld_costprice);
                            }
                            else if (ls_price == 0.0)
                            {
                                // A zero price would divide by zero, so the margin is set to null.
                                this.dw_2.SetItemNull(e.RowNumber, "mlv");
                            }
                            else
                            {
                                // Margin percentage is (price - costprice) / price * 100. For
                                // example, price 10 and cost 8 give 20.
                                this.dw_2.SetItemDouble(e.RowNumber, "mlv", ((ls_price - ld_costprice) / ls_price) * 100.0);
                            }
                            break;
                        // A margin edit recomputes the sale price from costprice.
                        case "mlv":
                            // 100 or more is rejected, because 1 - mlv/100 would be zero or
                            // negative.
                            if (double.Parse(e.Data) >= 100)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            // Rows whose nature starts with '联营' accept the new mlv without
                            // changing the price.
                            if (ls_nature.StartsWith("联营"))
                            {
                                return;
                            }
                            // Price = costprice / (1 - mlv/100), rounded to one decimal. For
                            // example, cost 8 and mlv 20 give 8 / 0.8 = 10.0. A non-numeric entry
                            // makes double.Parse throw.
                            ls_price = Math.Round((double)(ld_costprice / (1 - (double.Parse(e.Data) * 0.01))), 1);
                            this.dw_2.SetItemDouble(e.RowNumber, "price", ls_price);
                            break;
                        // Other columns are left to the base rules.
                        default:
                            base.dw_2_ItemChanged(sender, e);
                            break;
                    }
                    ue_refresh();
                }
            }
        }

        /// <summary>
        /// When the detail grid gains focus, picks the column where entry ends, based on the
        /// header's type.
        /// </summary>
        public void dw_2_GotFocus(object sender, EventArgs e)
        {
            string ls_todowhat = string.Empty;
            if (this.is_billid == string.Empty)
            {
                return;
            }
            if (this.dw_1.il_CurrentRow < 1)
            {
                return;
            }
            ls_todowhat = this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "type");
            // For a '素材导入' bill, entry ends at main_barcode, since only barcodes are typed and the
            // rest is fetched. Other types end at remark.
            if (ls_todowhat == "素材导入")
            {
                this.dw_2.is_LastColumn = "main_barcode";
            }
            else
            {
                this.dw_2.is_LastColumn = "remark";
            }
        }

        /// <summary>
        /// Checks provider, import and contractid entries against their dropdown rows, and fills
        /// the contract and the header sort from the chosen contract.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_row = 0;
            DataWindowChild dw_child;
            List<string> ls_interfacejson = new List<string>();
            string ls_filter = string.Empty;
            string ls_contractid = string.Empty;
            string ls_sort = string.Empty;
            string ls_sort_current = string.Empty;
            switch (e.ColumnName)
            {
                // A provider code must exist in its dropdown, or the edit is rejected.
                case "provider":
                    dw_child = base.dw_1.GetChild(e.ColumnName);
                    li_row = dw_child.FindRow("code='" + e.Data + "'", 1, dw_child.RowCount);
                    if (li_row <= 0 )
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    dw_child = base.dw_1.GetChild("contractid");
                    // The contract dropdown is filtered to this provider's contracts.
                    ls_filter = "provider='" + e.Data + "'";
                    dw_child.SetFilter(ls_filter);
                    dw_child.Filter();
                    // Only a single matching contract is filled in, with its bigsort as the
                    // candidate sort. With none or several the method returns, and sort stays as
                    // it was.
                    if (dw_child.RowCount == 1)
                    {
                        ls_contractid = dw_child.GetItemString(1, "id");
                        ls_sort = dw_child.IsItemNull(1, "bigsort") ? string.Empty : dw_child.GetItemString(1, "bigsort");
                        this.dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // A receiving department code must exist in its dropdown; nothing else is changed.
                case "import":
                    dw_child = base.dw_1.GetChild(e.ColumnName);
                    li_row = dw_child.FindRow("code='" + e.Data + "'", 1, dw_child.RowCount);
                    if (li_row <= 0 )
                    {
                        MessageBox.Show("无效的收货部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    return;
                // A contract id must exist in its dropdown. Its bigsort then becomes the candidate
                // sort.
                case "contractid":
                    dw_child = base.dw_1.GetChild(e.ColumnName);
                    li_row = dw_child.FindRow("id='" + e.Data + "'", 1, dw_child.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ls_contractid = e.Data;
                    ls_sort = dw_child.IsItemNull(li_row, "bigsort") ? string.Empty : dw_child.GetItemString(li_row, "bigsort");
                    break;
                default:
                    return;
            }
            // A sort the user already set is never replaced; only an empty header sort takes the
            // contract's bigsort.
            ls_sort_current = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "sort") ? string.Empty : dw_1.GetItemString(this.dw_1.il_CurrentRow, "sort");
            if (ls_sort_current == string.Empty)
                base.dw_1.SetItemString(base.dw_1.il_CurrentRow, "sort", ls_sort);
        }

        /// <summary>
        /// Runs verification with up_bill_commodity_process as the verify procedure, then restores
        /// the previous procedure name and clears the verifier.
        /// </summary>
        public override bool ue_costom()
        {
            // Stops when the base check fails, before any state is changed.
            if (!base.ue_costom())
            {
                return false;
            }
            string li_code = string.Empty;
            string li_filter = string.Empty;
            if (this.is_billid == string.Empty)
            {
                return false;
            }
            if (this.dw_1.il_CurrentRow <= 0)
            {
                return false;
            }
            if (this.ib_verify)
            {
                return false;
            }
            // The old name is restored after ue_verify returns or throws, because the exception is
            // caught here.
            string oldproc = this.is_verify_proc;
            this.is_verify_proc = "up_bill_commodity_process";
            bool li_ret = false;
            try
            {
                li_ret = this.ue_verify();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                li_ret = false;
            }
            // Clears the verifier on the current header row after the run.
            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "verifier", "");
            this.is_verify_proc = oldproc;
            return li_ret;
        }

        /// <summary>
        /// Button b_2 opens the department setup. Any other button saves the bill and fills
        /// nameless detail rows from the remote catalogue by barcode.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            string controlname = string.Empty;
            string sql = string.Empty;
            string errmsg = string.Empty;
            string li_barcode = string.Empty;
            int row = 0;
            string li_ret;
            bool update = false;
            string li_code = string.Empty;
            string li_filter = string.Empty;

            if (this.is_billid == string.Empty)
            {
                return;
            }
            // The clicked button is identified by the name of the object under the mouse.
            controlname = base.dw_1.ObjectUnderMouse.Gob.Name;
            // Department setup is allowed on a verified bill; the catalogue fill below is not.
            if (controlname == "b_2")
            {
                RightMenuClicked("部门设置", null);
                return;
            }
            if (this.ib_verify)
            {
                return;
            }
            // The query below reads the saved rows, so a failed save stops here.
            li_ret = ue_save().ToString();
            if (!Convert.ToBoolean(li_ret))
            {
                MessageBox.Show("单据保存失败！");
                return;
            }
            // Distinct barcodes of at least 8 characters from nameless rows that are not already
            // in comm_barcode.
            sql = string.Format(@"select main_barcode from commodity_req_chi where id='{0}' and ifnull(name,'')=''
					and main_barcode not in (select barcode from comm_barcode)  and length(main_barcode)>= 8
						group by main_barcode", QuoteSql(this.is_billid));
            var interfacejson = this.zg.GetSQLJSon(sql) as List<g.xdic>;
            if (interfacejson != null)
            {
                try
                {
                    this.dw_2.SetRedrawOff();
                    string da = ServerInfo.CatalogHost + "/v4_1/lion/GetCommodityInfo";
                    string Secrect = Program.GetSystemConfig("AppSecrect", "message", "");
                    g.xdic PostJson = new g.xdic();
                    PostJson["corpid"] = this.SYS.corpid;
                    PostJson["organ_code"] = this.SYS.organ_code;
                    // All barcodes go in one request, signed the same way as the single-barcode
                    // lookup in dw_2_ItemChanged.
                    PostJson["barcode"] = from row1 in interfacejson
                                          select row1.GetString("main_barcode");
                    ForestJson.GenerateSign(PostJson, Secrect);
                    li_code = n_httpobject.GetWebMethodResult(da, "POST", null, g.xjson.to_string(PostJson));
                    PostJson = g.xjson.to_object(li_code) as g.xdic;
                    // A reply that is not "OK" returns silently; redraw is still restored in
                    // finally.
                    if (PostJson.GetString("ReturnCode") != "OK")
                    {
                        return;
                    }
                    var itemjson = PostJson["CommodityList"] as object[];
                    foreach (g.xdic js in itemjson)
                    {
                        if (js == null)
                        {
                            continue;
                        }
                        li_barcode = ForestJson.GetItem(js, "barcode");
                        if (li_barcode == string.Empty)
                        {
                            continue;
                        }
                        // Only the first row with this barcode and a blank name is filled; FindRow
                        // returns 0 when none is left.
                        row = this.dw_2.FindRow(string.Format("main_barcode='{0}' and (isnull(name) or name='')", li_barcode), 1, this.dw_2.RowCount);
                        if (row == 0)
                        {
                            continue;
                        }
                        this.dw_2.SetItemString(row, "name", ForestJson.GetItem(js, "name"));
                        this.dw_2.SetItemString(row, "spec", ForestJson.GetItem(js, "spec"));
                        this.dw_2.SetItemString(row, "unit", ForestJson.GetItem(js, "unit"));
                        this.dw_2.SetItemString(row, "package", ForestJson.GetItem(js, "package"));
                        this.dw_2.SetItemString(row, "producer", ForestJson.GetItem(js, "producer"));
                        this.dw_2.SetItemString(row, "nature", ForestJson.GetItem(js, "nature"));
                        this.dw_2.SetItemString(row, "mark", ForestJson.GetItem(js, "mark"));
                        this.dw_2.SetItemDouble(row, "conversion", ForestJson.GetItemDouble(js, "conversion"));
                        this.dw_2.SetItemDouble(row, "costprice", ForestJson.GetItemDouble(js, "costprice"));
                        this.dw_2.SetItemDouble(row, "price", ForestJson.GetItemDouble(js, "price"));
                        // Member price is set to the catalogue sale price.
                        this.dw_2.SetItemDouble(row, "memprice", ForestJson.GetItemDouble(js, "price"));
                        // Margin percentage is computed from the catalogue price and costprice, as
                        // in dw_2_ItemChanged.
                        this.dw_2.SetItemDouble(row, "mlv", (ForestJson.GetItemDouble(js, "price") - ForestJson.GetItemDouble(js, "costprice")) / ForestJson.GetItemDouble(js, "price") * 100.0);
                        this.dw_2.SetItemDouble(row, "keepday", ForestJson.GetItemDouble(js, "keepday"));
                        this.dw_2.SetItemDouble(row, "incometax", ForestJson.GetItemDouble(js, "incometax"));
                        this.dw_2.SetItemDouble(row, "rate", ForestJson.GetItemDouble(js, "rate"));
                        update = true;
                    }
                    // The save menu is enabled only when at least one row was filled.
                    if (update)
                    {
                        this.ue_setMenu("m_save", "enabled", "true");
                        MsgBox.Show("素材已提取成功!");
                    }
                    else
                    {
                        MsgBox.Show("素材库中没有这些素材!");
                    }
                }
                catch (Exception error)
                {
                    // Errors are rethrown with an empty message, and the original exception is
                    // kept as the inner exception.
                    throw new Exception("", error);
                }
                finally
                {
                    // Redraw is turned back on whether the fill succeeded, returned early or
                    // threw.
                    this.dw_2.SetRedrawOn();
                }
            }
        }


        /// <summary>
        /// Double-clicking the detail sort column opens the same sort picker as the header.
        /// </summary>
        public override void dw_2_DoubleClick(object sender, EventArgs e)
        {
            ObjectAtPointer objectAtPointer = base.dw_2.ObjectUnderMouse;
            string controlname = objectAtPointer.Gob.Name;
            // Passes a null EventArgs, which tells dw_1_DoubleClick to use the sender's current
            // column instead of the object under the mouse.
            if (controlname.ToLower() == "sort" || dw_2.is_CurrentColumn == "sort")
            {
                dw_1_DoubleClick(sender, null);
            }
            else
            {
                base.dw_2_DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Opens a sort tree chooser for the sort column of whichever DataWindow sent the event,
        /// and writes back the chosen code. Other columns go to the base.
        /// </summary>
        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string li_wide = string.Empty;
            string ls_sort = string.Empty;
            int li_wide_int = 0;
            n_dwobject dwo = sender as n_dwobject;
            if (dwo == null)
            {
                return;
            }
            ObjectAtPointer objectAtPointer = dwo.ObjectUnderMouse;
            string controlname = objectAtPointer.Gob.Name;
            // A null EventArgs marks a call forwarded from dw_2_DoubleClick.
            if (e == null)
            {
                controlname = dwo.is_CurrentColumn;
            }
            else if (controlname.ToUpper() == "DATAWINDOW")
            {
                return;
            }
            // Both the sort column and its header text open the chooser.
            switch (controlname.ToLower())
            {
                case "sort_t":
                case "sort":
                    if (this.ib_verify)
                    {
                        return;
                    }
                    // The chooser opens only on an unverified bill, when the DataWindow is not
                    // read-only and the sort column's tab sequence is a number from 1 to 999,
                    // meaning it can be edited.
                    li_wide = dwo.Describe("DataWindow.Readonly").ToLower();
                    if (li_wide == "yes")
                    {
                        return;
                    }
                    li_wide = dwo.Describe("sort.tabsequence");
                    if (!base_function.IsNumber(li_wide))
                    {
                        return;
                    }
                    try
                    {
                        li_wide_int = int.Parse(li_wide);
                    }
                    catch
                    {
                        break;
                    }
                    // A tab sequence of 0 or over 999 leaves the column as it is.
                    if ((li_wide_int <= 0) || (li_wide_int > 999))
                    {
                        return;
                    }
                    // Turns off the sender's OnDoubleClickClipboard setting before the chooser
                    // opens.
                    dwo.OnDoubleClickClipboard = false;
                    string ls_sort_org = dwo.IsItemNull(dwo.il_CurrentRow, "sort") ? string.Empty : dwo.GetItemString(dwo.il_CurrentRow, "sort");
                    ObjectHandle w_sort_tree_dynamic;
                    try
                    {
                        // The chooser is created by its type name, so if the type cannot be loaded
                        // a warning is shown instead.
                        w_sort_tree_dynamic = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_sort_tree_choose");
                    }
                    catch (TypeLoadException)
                    {
                        MsgBox.ShowWarning("请稍待，此功能(" + this.WindowName + ")正在开发中。。。");
                        break;
                    }
                    object w_sort_tree = w_sort_tree_dynamic.Unwrap();
                    ((Form)w_sort_tree).Tag = ls_sort_org;
                    DialogResult ldr_return = ((Form)w_sort_tree).ShowDialog();
                    if (ldr_return != DialogResult.OK)
                    {
                        return;
                    }
                    object item = ((Form)w_sort_tree).Tag;
                    // An empty code leaves the sort unchanged; otherwise save is enabled.
                    if (item is g.xdic)
                    {
                        ls_sort = ForestJson.GetItem(item as g.xdic, "code");
                        if (ls_sort != string.Empty)
                        {
                            dwo.SetItemString(dwo.il_CurrentRow, "sort", ls_sort);
                            SetMenuEnabled("m_save");
                        }
                    }
                    break;
                default:
                    base.dw_1_DoubleClick(sender, e);
                    break;
            }
        }

        /// <summary>
        /// After the base JSON import, stamps keys on each new non-empty detail row.
        /// </summary>
        public override bool ImportJson(n_dwobject dwo, object as_jsonfile = null)
        {
            bool ii_ret = false;
            string li_id = this.is_billid;
            int rc = 0;
            string js_filter = string.Empty;
            string js_kd = string.Empty;
            string js_barcode = string.Empty;
            double js_plu = 0.0;
            ii_ret = base.ImportJson(dwo, as_jsonfile);
            if (!ii_ret)
            {
                return ii_ret;
            }
            // Same empty-row test as dw_2's FindStr.
            js_filter = "(isnull(main_barcode) or main_barcode='') and (isnull(name) or name='')";
            this.dw_2.SetRedrawOff();
            for (int i = 1; i <= this.dw_2.RowCount; i++)
            {
                // Searching only row i tells whether that row is empty; empty rows are skipped.
                rc = this.dw_2.FindRow(js_filter, i, i);
                js_kd = base_function.GenerateGUID().ToLower();
                js_barcode = dw_2.IsItemNull(i, "main_barcode") ? string.Empty : dw_2.GetItemString(i, "main_barcode");
                js_plu = dw_2.IsItemNull(i, "plu") ? 0.0 : dw_2.GetItemDouble(i, "plu");
                if (rc > 0)
                {
                    continue;
                }
                // Only rows added by this import, in NewModified status, are changed. Code is
                // cleared and tick is row times 100, so row 2 gets 200.
                if (dw_2.GetRowStatus(i, DataBuffer.Primary) == RowStatus.NewModified)
                {
                    this.dw_2.SetItemString(i, "corpid", this.SYS.corpid);
                    this.dw_2.SetItemString(i, "id", li_id);
                    this.dw_2.SetItemString(i, "code", "");
                    this.dw_2.SetItemDouble(i, "tick", i * 100);
                    this.dw_2.SetItemString(i, "kd", js_kd);
                    // A positive plu value is copied into remark as text.
                    if (js_plu > 0)
                        this.dw_2.SetItemString(i, "remark", js_plu.ToString());
                }
            }
            this.dw_2.SetRedrawOn();
            return ii_ret;


        }

        /// <summary>
        /// Saves the bill, runs up_bill_commodity_process if any detail row is still unprocessed,
        /// runs the base verification, then reloads the details.
        /// </summary>
        public override bool ue_verify()
        {
            bool li_ret = false;
            string sql = string.Empty;
            string errmsg = string.Empty;
            string body = string.Empty;

            if (this.is_billid == string.Empty)
            {
                return false;
            }
            if (this.ib_verify)
            {
                return false;
            }
            // The server checks read saved rows, so a failed save ends verification.
            li_ret = this.ue_save();
            if (!li_ret)
            {
                MessageBox.Show("单据保存失败！");
                return false;
            }
            // A row with an empty state has not been processed; the procedure runs only while such
            // a row exists.
            sql = string.Format("select 1 from commodity_req_chi where id='{0}'  and ifnull(state,'')=''", QuoteSql(this.is_billid));
            if (this.zg.GetString(sql) != string.Empty)
            {
                // Same existing-name warning as the "商品校验" action.
                sql = string.Format("select name,kd from commodity_req_chi where id='{0}' and ifnull(main_barcode,'')='' and exists(select 1 from commodity where commodity.name=commodity_req_chi.name and commodity.state='正常') limit 10", QuoteSql(this.is_billid));
                var interfacejson = this.zg.GetSQLJSon(sql) as List<g.xdic>;
                if ((interfacejson != null) && (interfacejson.Count > 0))
                {
                    body = string.Join("\r\n", (from row in interfacejson
                                                select row.GetString("name")).ToArray<string>());
                    // The prompt appears only when the joined names are longer than five
                    // characters.
                    if ((body.Length > 5) && (MessageBox.Show("以下资料已存在,是否继续?\r\n" + body, "提示", MessageBoxButtons.YesNo) != DialogResult.Yes))
                    {
                        return false;
                    }
                }
                // A false result or an exception from the procedure stops verification before the
                // base runs.
                sql = string.Format("execute up_bill_commodity_process '{0}','{1}','{2}'", QuoteSql(this.SYS.corpid), QuoteSql(this.is_billid), QuoteSql(this.op_name));
                try
                {
                    if (!this.zg.ExecuteProc(sql))
                    {
                        MessageBox.Show("商品校验失败：" + this.zg.ErrorMessage);
                        return false;
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show("商品校验失败：" + error.Message);
                    return false;
                }
            }
            // Reload happens only when the base verification succeeds.
            li_ret = base.ue_verify();
            if (!li_ret)
            {
                return li_ret;
            }
            this.dw_2.SetRedrawOff();
            // Clears the details and gives BillRetrieved a new empty list before refiring the tree
            // focus change, so the current bill's rows are fetched again.
            this.dw_2.Reset();
            this.BillRetrieved = new List<string>();
            this.dw_tree_RowNumberFocusChanged(this.dw_tree, new RowFocusChangedEventArgs(base.dw_1.il_CurrentRow), true);
            this.dw_2.SetRedrawOn();
            return li_ret;
        }

        /// <summary>
        /// Imports detail rows from a text file through the base, or from Excel through
        /// w_commodity_import, stamping keys on each imported row.
        /// </summary>
        public override bool ue_import(n_dwobject n_dwo, string as_text = "", string as_column = "")
        {
            string li_filter = string.Empty;
            string li_file = string.Empty;
            int row = 0;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Starts in the last used folder, or on the desktop when none is stored or it no
            // longer exists.
            if ((Program.CurrentDirectory == string.Empty) || !Directory.Exists(Program.CurrentDirectory))
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                openFileDialog.InitialDirectory = Program.CurrentDirectory;
            }
            li_filter = "Excel文件)|*.xls;*.xlsx|文本文件(*.txt)|*.txt";
            openFileDialog.Filter = li_filter;
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return false;
            }
            li_file = openFileDialog.FileName;
            if (li_file == string.Empty)
            {
                return false;
            }
            Program.CurrentDirectory = base_function.GetFileInfo(li_file).path;
            // Text files use the base import; every other chosen file goes to the Excel importer.
            if (li_file.ToLower().EndsWith(".txt"))
            {
                return base.ue_import(n_dwo, li_file);
            }
            else
            {
                // The importer gets the detail DataWindow object name and the file path in Tag. On
                // OK it returns the rows in Tag.
                w_commodity_import lw_import = new w_commodity_import(this.dw_2.DataWindowObject);
                lw_import.Tag = li_file;
                lw_import.is_LibraryList = is_LibraryList;
                if (lw_import.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                var liu_json = lw_import.Tag as List<g.xdic>;
                if (liu_json == null)
                {
                    return false;
                }
                // Rows get tick and nd of 0, 100, 200 and so on in list order, with a new
                // lower-case kd each.
                foreach (var row0 in liu_json)
                {
                    row0["corpid"] = SYS.corpid;
                    row0["id"] = is_billid;
                    row0["kd"] = base_function.GenerateGUID().ToLower();
                    row0["tick"] = row * 100;
                    row0["nd"] = row * 100;
                    row++;
                }
                this.dw_2.SetRedrawOff();
                // Empty detail rows are removed before the new rows are added.
                dw_2.DeleteEmptyRow();
                dw_2.ImportJson(liu_json);
                this.dw_2.SetRedrawOn();
                this.ue_setMenu("m_save", "enabled", "true");
                return true;
            }
        }

        /// <summary>
        /// Batch edit of one detail row. It validates the value, updates the derived margin or
        /// price, then writes the value itself. It returns false, and writes nothing, for other
        /// columns or rejected values.
        /// </summary>
        public override bool BatchSetDataWindowData(int ai_row, string as_column, string as_data)
        {
            decimal ll_costprice = 0M;
            decimal ll_price = 0M;
            decimal ll_memprice = 0M;
            decimal ll_mlv = 0M;
            decimal ll_hymlv = 0M;
            string ls_nature = string.Empty;
            // Current values are read as decimals; a null counts as zero.
            ls_nature = this.dw_2.IsItemNull(ai_row, "nature") ? string.Empty : this.dw_2.GetItemString(ai_row, "nature");
            ll_costprice = this.dw_2.IsItemNull(ai_row, "costprice") ? 0M : this.dw_2.GetItemDecimal(ai_row, "costprice");
            ll_price = this.dw_2.IsItemNull(ai_row, "price") ? 0M : this.dw_2.GetItemDecimal(ai_row, "price");
            ll_memprice = this.dw_2.IsItemNull(ai_row, "memprice") ? 0M : this.dw_2.GetItemDecimal(ai_row, "memprice");
            ll_mlv = this.dw_2.IsItemNull(ai_row, "mlv") ? 0M : this.dw_2.GetItemDecimal(ai_row, "mlv");
            switch (as_column)
            {
                // A sale price must be positive. Margin is (price - cost) / price * 100, so price
                // 10 and cost 8 give 20; rows whose nature starts with '联营' store costprice
                // instead.
                case "price":
                    ll_price = decimal.Parse(as_data);
                    if (ll_price <= 0)
                    {
                        return false;
                    }
                    if (ls_nature.StartsWith("联营"))
                        ll_mlv = ll_costprice;
                    else
                        ll_mlv = ((ll_price - ll_costprice) / ll_price) * 100;
                    this.dw_2.SetItemDecimal(ai_row, "mlv", ll_mlv);
                    break;
                // The member price margin goes to hymlv by the same rule as the sale price margin.
                case "mempricex":
                    ll_memprice = decimal.Parse(as_data);
                    if (ll_memprice <= 0)
                    {
                        return false;
                    }
                    if (ls_nature.StartsWith("联营"))
                        ll_hymlv = ll_costprice;
                    else
                        ll_hymlv = ((ll_memprice - ll_costprice) / ll_memprice) * 100;
                    this.dw_2.SetItemDecimal(ai_row, "hymlv", ll_hymlv);
                    break;
                // Margin edits are refused for '联营' rows and for values of 100 or more.
                case "mlv":
                    ll_mlv = decimal.Parse(as_data);
                    if (ls_nature.StartsWith("联营"))
                    {
                        return false;
                    }
                    if (ll_mlv >= 100)
                    {
                        return false;
                    }
                    // Price = cost / (1 - mlv/100), rounded to one decimal. For example, cost 8
                    // and mlv 20 give 10.0.
                    ll_price = Math.Round(ll_costprice / (decimal.One - ((ll_mlv) * 0.01M)), 1);
                    this.dw_2.SetItemDecimal(ai_row, "price", ll_price);
                    break;
                default:
                    return false;
            }
            // Reached only after a case succeeds. A value that is not a number makes decimal.Parse
            // throw rather than return false.
            this.dw_2.SetItemDecimal(ai_row, as_column, decimal.Parse(as_data));
            return true;
        }

        /// <summary>
        /// For state 2, asks the user to confirm when nameless detail rows match active commodity
        /// names. Other states are left to the base.
        /// </summary>
        public override bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
        {
            string li_name = string.Empty;
            string li_result = string.Empty;
            switch (ai_state)
            {
                // hc and as_billid are not used in this branch; the query uses this window's
                // is_billid.
                case 2:
                    {
                        // Lists up to 10 names as a single result text from GetSQLResult.
                        li_name = string.Format("select name from commodity_req_chi where id='{0}' and ifnull(main_barcode,'')='' and exists(select 1 from commodity where commodity.name=commodity_req_chi.name and commodity.state='正常') limit 10", QuoteSql(this.is_billid));
                        li_result = this.zg.GetSQLResult(li_name);
                        // Results of five characters or fewer pass without a prompt; "No" stops
                        // the check.
                        if ((li_result.Length > 5) && (MessageBox.Show("以下资料已存在,是否继续?\r\n" + li_result, "提示", MessageBoxButtons.YesNo) != DialogResult.Yes))
                        {
                            return false;
                        }

                        return true;
                    }
            }
            // Every state other than 2 is passed on with the original arguments.
            return base.ue_CheckData(hc, as_billid, ai_state);
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal; null gives an empty string.
        /// </summary>
        private static string QuoteSql(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Backslashes are doubled first, then single quotes. For example, O'Neil gives O''Neil
            // and a\b gives a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
