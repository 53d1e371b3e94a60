/*
 * Two bill windows built on shared bill base classes. The first sets up store counters. Its head
 * grid's provider column picks how detail codes are linked: by commodity, supplier or category.
 * The detail code column switches between a supplier drop-down and free entry to follow that
 * choice. A side picture grid shows a PNG that is fetched once per bill from a web service and
 * cached in the temp folder; moving to a bill in the tree loads it, while the review check and a
 * test-print action read the printer type and serial from the head row. The second window is a
 * joint-operation goods acceptance bill that only sets its names, tables, detail navigation
 * columns and a fixed commodity check setting.
 */
using Sybase.DataWindow; using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Windows.Forms; using System.IO; using g;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik.Forest.Maxpos.DeviceInterface;

namespace Jalmevik.Forest.Tiger
{
    //卖场档口设置单
    class w_bill_zgset: w_bill_adjust
    {
        /// <summary>
        /// Detail link kind last applied by ModifyChildStyle. It starts empty, so the first
        /// non-empty kind always restyles the code column, and a repeat of the same kind is
        /// skipped.
        /// </summary>
        public string is_type = string.Empty;
        /// <summary>
        /// Registers this window's settings list as ApplicationConfig under the class's own config
        /// entry. appconfig[ClassName] must already hold an xdic, or the as cast gives null and the
        /// assignment throws.
        /// </summary>
        public w_bill_zgset()
        {
            // In each value, options are split by a slash, and each option is a pair split by a
            // tab. The default must match one option's second part, here NO from the second
            // option.
            List<xdic> basecfg = new List<xdic>
            {
                new xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},
                    {"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},
                    {"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"} },
                new xdic{{"code","vipagio_kbfs"},{"title","保底毛利方式"},{"type","listbox"},
                    {"value","特供价优先\t特供价优先/低价优先\t低价优先"},
                    {"default","特供价优先"},{"tips",""}},
                new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}}
            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = basecfg;
        }
        /// <summary>
        /// After the base build, docks the picture grid into the right panel above the other
        /// controls with a fixed size and no border. ue_resize later places it at the panel's right
        /// edge.
        /// </summary>
        public override void CreateComponent()
        {
            base.CreateComponent();
            //保持原有的结构，在原有结构后面增加图片展示
            splitContainer1.Panel2.Controls.Add(dw_4);
            dw_4.Visible = true;
            dw_4.BringToFront();
            dw_4.BorderStyle = DataWindowBorderStyle.None;
            // The 300 width is also read by the padding below and by ue_resize, so changing it
            // moves the picture and the head grid's right margin together.
            dw_4.Width = 300;
            dw_1.Padding = new Padding(0, 0, dw_4.Width, 0); // the head's grid ends where the picture begins
            dw_4.Height = 160;
            // With scroll bars off, only what fits in 300 by 160 is visible.
            dw_4.ScrollBars = DataWindowScrollBars.ScrollBarsOff;
        }
        /// <summary>
        /// After the base layout, adds a one-button panel captioned 测试打印 near the top left of the
        /// right panel. RightMenuClicked takes a Button sender's Text as the action name and has a
        /// case for this caption.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            //增加测试打印按钮
            Panel panel = CreateHButtonPanel("测试打印", 3);
            splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new System.Drawing.Point(10, 25);
        }
        /// <summary>
        /// dw_4 is taken out of dw_chi after the base call; the picture grid gets its rows only
        /// from dw_tree_RowNumberFocusChanged.
        /// </summary>
        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
            dw_chi.Remove(dw_4);
        }
        /// <summary>
        /// Appends one item to the base menu. RightMenuClicked matches on the title 设置商品图片, not on
        /// the item name.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> menu = null;
            menu = base.CreateMenuList(as_menu);
            xdic mInitialize = new xdic { { "name", "m_movetoacc" }, { "title", "设置商品图片" } };
            menu.Add(mInitialize);
            return menu;
        }
        /// <summary>
        /// Bill code, procedures and tables are set before the base call, and the grids are bound
        /// to their objects after it.
        /// </summary>
        public override void ue_initializtion()
        {
            string strmessage = string.Empty;
            string ls_message = string.Empty;
            // Must be set before the title below, because the configured message is looked up
            // under this bill code.
            is_bill_code = "bill_091";
            is_bill_type = "卖场档口设置";
            // The title takes organ_code from its third character onward and the first two
            // characters of the configured message. Either part is shorter, or empty, if its string is shorter
            // than that.
            is_bill_title = new string(SYS.organ_code.Skip(2).ToArray()) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_zgset_verify";
            is_cancel_proc = "up_zgset_rollback";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            is_MenuItems += ",m_stop,m_postpone,"; // 停用按钮,启用按钮,
            // Assigned after the base call, so the treasurer procedure ends up empty whatever the
            // base step set.
            is_treasurer_proc = "";

            dw_1.DataWindowObject = "dw_bill_zgset_fath";
            dw_2.DataWindowObject = "dw_bill_zgset_chi";
            dw_4.DataWindowObject = "dw_commodity_image_set";
            dw_3.DataWindowObject = "dw_bill_zgset_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_zgset_fath_tree";
            // ShareData makes the tree and the footer show dw_1's rows, so a head row that is
            // inserted or edited appears in both.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // Row 0 appends a blank head row, so the head grid is not empty before any bill is
            // loaded or added.
            dw_1.InsertRow(0);
            // The picture grid gets its own right-click menus; RightMenuClicked has a case for
            // 图片另存为 from the second list.
            dw_4.RightMenu = "复制,-,查找,导出,打印";
            dw_4.RightMoreMenu = "SQL高级检索,-,图片另存为";
            dw_4.DoubleClick += dw_4_DoubleClick;
        }
        /// <summary>
        /// Keeps the picture grid flush with the right edge of the right panel after each resize.
        /// With a 1000 wide panel it sits at x = 1000 - 300 = 700, y = 0. The guards skip this
        /// while the form closes or before the split container exists.
        /// </summary>
        protected override void ue_resize()
        {
            base.ue_resize();
            if (IsFormClosing) return;
            if (splitContainer1 == null) return;
            int visiblew = splitContainer1.Panel2.Width;
            dw_4.Location = new System.Drawing.Point(visiblew - dw_4.Width, 0);
        }
        /// <summary>
        /// Fills defaults on a new head row once the base add succeeds; a false from base is passed
        /// on without touching the row.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_organlist = string.Empty;
            if (!base.ue_addtive()) return false;
            ls_organlist = UserInfo.GetString("organ");
            // The user's own organ list wins. Only when it is empty and the organ has a centre id
            // is the organ's full list used.
            if ((OrganInfo.GetString("centerid") != string.Empty) && ls_organlist == string.Empty)
                ls_organlist = OrganInfo.GetString("OrganList");
            if (ls_organlist != string.Empty)
                ls_organlist = "," + ls_organlist + ",";
            // Wrapping and then collapsing doubled commas leaves one comma on each side. "A01,A02"
            // becomes ",A01,A02,", and ",A01," becomes ",,A01,," and then ",A01,". An empty list
            // stays empty.
            ls_organlist = ls_organlist.Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_organlist);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // The new bill runs from today to seven days later, for example from the 1st to the
            // 8th.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        /// <summary>
        /// Only state 2 gets an extra check here. Every other state goes straight to the base
        /// check, as does state 2 once this check passes.
        /// </summary>
        public override bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
        {
            string ls_printerType = string.Empty;
            string ls_printerSn = string.Empty;
            switch (ai_state)
            {
                case 2: //复核需验证打印机类型、序列号是否配置
                    // Without a valid current head row the check fails before the printer fields
                    // are read.
                    if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return false;
                    ls_printerType = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                    ls_printerSn = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                    // Both the printer type and spfw, the value the test print sends as the
                    // serial, must be set. If either is empty, Yes lets the check go on and No
                    // ends it with false.
                    if (string.IsNullOrEmpty(ls_printerType) || string.IsNullOrEmpty(ls_printerSn))
                    {
                        if (MessageBox.Show("未设置专柜打印机，将无法打印小票！\r\n是否继续？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                            return false;
                    }
                    break;
            }
            return base.ue_CheckData(hc, as_billid, ai_state);
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject)
                return;
            switch (e.ColumnName)
            {
                case "provider":
                    // The new provider value is committed, and the detail layout follows the new
                    // link kind; the lines (a new bill's empty one) stay as they are.
                    if (!dw_1.AcceptText()) return;
                    // e.Data holds the new provider text; ModifyChildStyle does nothing for an
                    // empty value or for the kind already applied.
                    ModifyChildStyle(e.Data);
                    break;
            }
        }
        /// <summary>
        /// Handles detail edits only when the head has a current row, a saved bill id and a link
        /// kind. Otherwise the edit is rejected, with a message for the last two cases.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            System.DateTime ld_kbegin = new System.DateTime(1900, 1, 1), ld_kend = new System.DateTime(1900, 1, 1);
            string ls_prefix = string.Empty, ls_code, ls_cpm, ls_type, ls_sort, ls_legalperson, ls_id, ls_auto, ls_sku, ls_kd;
            string ls_provider,ls_que;
            int li_count, ll_row;
            int ll_currow = 0;
            string ls_provider_style = string.Empty;
            double ld_nd = 0, ld_tick = 0;
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }

            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ls_provider == string.Empty)
            {
                MessageBox.Show("请先设置折扣类型！");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code"://code存放的是商品编码、档口号、供应商编码、商品分类吗、品牌编码等，供应商的话是空的。以code(unit.id)+corpid+id(bill)+state(供应商、类别、商品)能够确定明细所关联的资料档案极其单据
                    try
                    {
                        ls_auto = dw_2.Describe("code.dddw_name");
                    }
                    catch
                    {
                    }
                    // For commodity links the base handler fills the line. For any other kind the
                    // line gets default keys, and the code must exist in the drop-down.
                    switch (ls_provider)
                    {
                        case "商品":
                            //-- 内部调整关联商品资料、资料修改是否需要重新税率处理
                            base.dw_2_ItemChanged(sender, e); // 继承的相关处理
                            if (e.Action == ItemChangedAction.Reject)
                                return;
                            //-- 修改关联标识及业务属性
                            e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                            dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                            dw_2.SetItemString(e.RowNumber, "id", ls_id);
                            dw_2.AcceptText();
                            break;
                        default:
                            ll_currow = e.RowNumber;
                            if (dw_2.DataWindowColumnExists("nd"))
                            {
                                ld_nd = dw_2.IsItemNull(ll_currow, "nd") ? 0 : dw_2.GetItemDouble(ll_currow, "nd");
                                if (ld_nd <= 0)
                                {
                                    // A missing or non-positive nd becomes the row number times
                                    // 100, so row 3 gets 300.
                                    ld_nd = ll_currow * 100;
                                    dw_2.SetItemDouble(ll_currow, "nd", ld_nd);
                                }
                            }
                            if (dw_2.DataWindowColumnExists("kd"))
                            {
                                ls_kd = dw_2.IsItemNull(ll_currow, "kd") ? string.Empty : dw_2.GetItemString(ll_currow, "kd");
                                // An empty kd gets a new lower-case GUID; later edits of the same
                                // line keep the key it already has.
                                if (ls_kd == string.Empty) dw_2.SetItemString(ll_currow, "kd", Guid.NewGuid().ToString().ToLower());
                            }
                            if (dw_2.DataWindowColumnExists("TICK"))
                            {
                                ld_tick = dw_2.IsItemNull(ll_currow, "TICK") ? 0 : dw_2.GetItemDouble(ll_currow, "TICK");
                                if (ld_tick <= 0)
                                {
                                    // TICK follows the same rule as nd, so row 3 also gets 300
                                    // here.
                                    ld_tick = ll_currow * 100;
                                    dw_2.SetItemDouble(ll_currow, "TICK", ld_tick);
                                }
                            }
                            DataWindowChild cr = dw_2.GetChild("code");
                            // Without a drop-down child the method returns before stamping the row
                            // and before ue_refresh.
                            if (cr == null) return;
                            ls_que = "code='" + e.Data + "'";
                            // The typed code must match a row in the drop-down's code column. A
                            // supplier code missing from the loaded supplier list is refused with
                            // a message and rejected.
                            ll_row = cr.FindRow(ls_que, 1, cr.RowCount);
                            if (ll_row <= 0)
                            {
                                MessageBox.Show("无效的数据输入");
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            break;
                    }
                    // Every accepted code, from either branch, gets corpid, the head's bill id and
                    // the link kind as state.
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    dw_2.SetItemString(e.RowNumber, "state", ls_provider);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Runs after any edit that did not return early, including other columns, whatever the
            // base handler decided.
            ue_refresh();
        }
        /// <summary>
        /// After the base call moves the head, exports the current head row; if it has a bill id,
        /// shows that bill's picture in dw_4. A row without an id leaves dw_4 showing its previous
        /// content.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type = string.Empty, datavalue = string.Empty, corpid = string.Empty, id = string.Empty;
            System.Collections.Generic.List<xdic> adjustdata;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            adjustdata = dw_1.ExportJson(dw_1.il_CurrentRow, dw_1.il_CurrentRow);
            xdic rowData = adjustdata.FirstOrDefault();
            if (rowData != null && rowData.GetString("id") != string.Empty)
            {
                // The request body is the head row plus these three fields; site_id repeats the
                // bill id.
                rowData["magic"] = "251230";
                rowData["organ"] = SYS.organ;
                rowData["site_id"] = rowData["id"];
                // The cache file sits in temp under the application folder, named by corp id,
                // underscore and bill id. For example, corp 01 and bill B100 give
                // temp\01_B100.png. Once the file exists, the service is not called again for that
                // bill.
                datavalue = Program.ApplicationPath + @"\temp\" + SYS.corpid + "_" + rowData.GetString("id") + ".png";
                if (!File.Exists(datavalue))
                {
                    string url = Jalmevik.ServerInfo.IotHost + "/bite/api/wxaqrcode";
                    try
                    {
                        // POSTs the row as JSON to the picture path on IotHost.
                        string result = n_httpobject.GetWebMethodResult(url, "POST", null, xjson.to_string(rowData));
                        xdic iotResult = xjson.to_object(result) as xdic;
                        string resultBuffer = iotResult.GetString("buffer");
                        // The service returns the PNG as base64 in the buffer field. If the reply is
                        // not a JSON object or buffer is missing, nothing is
                        // written to the cache.
                        byte[] filebytes = Convert.FromBase64String(resultBuffer);
                        File.WriteAllBytes(datavalue, filebytes);
                    }
                    catch (Exception)
                    {
                        // Any failure leaves localFile empty, so no picture is shown and
                        // double-click or save-as do nothing. Failures include a network error, a
                        // bad reply or bad base64, and writing the file, such as when the temp
                        // folder is missing.
                        datavalue = string.Empty;
                    }
                }
                rowData["localFile"] = datavalue;
                // The grid is cleared and refilled with this single row while redraw is off. It is
                // then marked unchanged, so the imported row carries no pending changes.
                dw_4.SetRedrawOff();
                dw_4.Reset();
                dw_4.ImportJson(rowData);
                dw_4.ResetUpdateStatus();
                dw_4.SetRedrawOn();
            }
        }
        /// <summary>
        /// Restyles the detail code column for a link kind. Only 供应商 maps to a drop-down. Every
        /// other non-empty kind, such as 商品 or 类别, gets a plain edit box 380 wide. is_type is
        /// updated before any restyling.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string ls_dddw_name = string.Empty,ls_datawindow=string.Empty;
            DataWindowChild cr = null;
            if (ls_type == is_type) return;
            if (ls_type == string.Empty) return;
            is_type = ls_type;
            switch (ls_type)
            {
                case "供应商":
                    ls_dddw_name = "d_dddw_provider";
                    break;
            }
            dw_2.SetRedrawOff();
            if (ls_dddw_name != string.Empty)
            {
                //编辑
                dw_2.Modify(string.Format("code.dddw.name='{0}'", ls_dddw_name));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                //修改宽度
                dw_2.Modify("code.width='896'");
                cr = dw_2.GetChild("code");
                cr.Reset();
                // Drop-down rows come from a locally cached text export per corp. If that file is
                // missing, the list is read from the server.
                ls_datawindow = Program.ApplicationPath + @"\temp\" + SYS.corpid + "_d_dddw_data\\" + ls_dddw_name + ".txt";
                if (File.Exists(ls_datawindow))
                {
                    cr.ImportFile(ls_datawindow, FileSaveAsType.Text);
                }
                else DataWindowChildLoadInfo(zg, dw_2, "code");
            }
            else
            {
                //-- i_datawindow_extended.uf_modifychild
                string[] style_arr = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string lsstyle in style_arr)
                {
                    if (lsstyle == string.Empty) continue;
                    dw_2.Modify("code." + lsstyle);
                }
                //修改宽度
                dw_2.Modify("code.width='380'");
            }
            dw_2.SetRedrawOn();
        }

        /// <summary>
        /// Maps a head column name to a chooser type. type and vip_type both give vip_type,
        /// moreitem gives organ, and any other name passes through unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            switch (ls_type)
            {
                case "vip_type":
                    ls_type = "vip_type";
                    break;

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
        /// Clicks act only on a saved, unreviewed bill with a valid current head row. Button b_1
        /// edits contractid through the date chooser, and any other button goes to the base
        /// handler.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {

            xdic ld_chooseinfo = null;
            string ls_str = string.Empty;
            string ls_CtlName = string.Empty;
            object datavalue = null;
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;
            ls_CtlName = dw_1.ObjectUnderMouse.Gob.Name;
            // Because && binds tighter than ||, b_1 is matched either from a string sender equal
            // to "b_1" or from the control under the mouse.
            if (sender is string && (sender as string) == "b_1" || ls_CtlName == "b_1")
            {
                ls_str = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
                w_basic_datechoose myChild = new w_basic_datechoose();
                ld_chooseinfo = new xdic();
                ld_chooseinfo["Column"] = "code";
                ld_chooseinfo["data"] = ls_str;
                ld_chooseinfo["ChooseType"] = ls_str.StartsWith("日期") ? "日期" : "星期";
                // This line replaces the one above. The type is 日期 when the text has none of
                // 一二三四五六日 or contains 日期, and 星期 otherwise. So "一,三,五" gives 星期, "日期:1,15" gives
                // 日期, and empty text gives 日期.
                ld_chooseinfo["ChooseType"] = !ls_str.Any(c => "一二三四五六日".Contains(c)) || ls_str.IndexOf("日期") >= 0 ? "日期" : "星期";
                myChild.is_LibraryList = is_LibraryList;
                myChild.zg = zg;
                myChild.Tag = ld_chooseinfo;
                DialogResult ls_result = myChild.ShowDialog();
                if (ls_result != DialogResult.OK) return;
                // The chooser hands the new text back in Tag. If Tag is not a string, contractid
                // is set to null.
                datavalue = myChild.Tag;
                ls_str = datavalue as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", ls_str);
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }

        //UE_MENUSELECTED
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // The action name is the clicked menu item's text or the button's caption. Any other
            // sender leaves it empty, which falls through to the base handler.
            string as_name = string.Empty, ltype = string.Empty, sn = string.Empty, ls_contractid, ls_billid = string.Empty;
            string image = string.Empty, hqr = string.Empty, ws_url = string.Empty, strmessage = string.Empty, saveas=string.Empty;
            List<xdic> sqljson = null;
            xdic paramter = new xdic();
            ToolStripMenuItem rc;
            if (sender is ToolStripMenuItem)
            {
                rc = sender as ToolStripMenuItem;
                as_name = rc.Text;
            }
            else if (sender is System.Windows.Forms.Button)
                as_name = (sender as System.Windows.Forms.Button).Text;
            switch (as_name)
            {
                case "设置商品图片":
                    if (is_billid == string.Empty) return;
                    ltype = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                    // Rows for the picture window depend on the link kind. 商品 sends all detail
                    // rows, 供应商 queries commodities of the current line's supplier code, and 类别
                    // queries commodities whose sort starts with that code, so 0102 matches
                    // 010201. Single quotes are doubled; any other kind sends null rows and an
                    // empty code.
                    switch (ltype)
                    {
                        case "商品":
                            sqljson = dw_2.ExportJson(1, dw_2.RowCount);
                            break;
                        case "供应商":
                            //商品信息、供应商、分类信息、品牌信息
                            ws_url = dw_2.IsItemNull(dw_2.il_CurrentRow, "code") ? string.Empty : dw_2.GetItemString(dw_2.il_CurrentRow, "code");
                            hqr = ws_url;
                            strmessage = string.Format("select * from commodity where provider='{0}'", hqr.Replace("'", "''"));
                            sqljson = zg.GetSQLJSon(strmessage) as List<xdic>;
                            break;
                        case "类别":
                            ws_url = dw_2.IsItemNull(dw_2.il_CurrentRow, "code") ? string.Empty : dw_2.GetItemString(dw_2.il_CurrentRow, "code");
                            hqr = ws_url;
                            strmessage = string.Format("select * from commodity where sort like '{0}%'", hqr.Replace("'", "''"));
                            sqljson = zg.GetSQLJSon(strmessage) as List<xdic>;
                            break;
                    }
                    // The child window gets the current line's code, which is empty for 商品, and
                    // the chosen rows.
                    OpenChildWindow("w_bill_commodity_picture", "M", "商品图片设置", hqr, sqljson);
                    return;

                case "测试打印":
                    n_device_printer mprint = null;
                    ltype = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                    sn = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                    ls_contractid = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
                    ls_billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "billid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "billid");
                    // A head row without billid falls back to the bill id of the open bill.
                    if (ls_billid == string.Empty) ls_billid = is_billid;
                    if (ltype == string.Empty)
                    {
                        MsgBox.ShowError("未设置打印机类型，无法打印");
                        return;
                    }
                    if (sn == string.Empty)
                    {
                        MsgBox.ShowError("未设置打印机序列号，无法打印");
                        return;
                    }
                    paramter["type"] = ltype;
                    paramter["sn"] = sn;
                    // The printer name is corp id followed by bill id, so 01 and B100 give 01B100.
                    // contractid is sent as the key.
                    paramter["name"] = SYS.corpid + ls_billid;
                    paramter["key"] = ls_contractid;
                    // Only two printer type strings have printer classes; any other type stops
                    // with a message.
                    switch (ltype)
                    {
                        case "芯烨XP-320B":
                            mprint = new n_device_printer_xhyun(sn);
                            break;

                        case "大趋TRENDIT-P7":
                            mprint = new n_device_printer_dqyun(sn);
                            break;
                    }
                    if (mprint == null)
                    {
                        MsgBox.ShowError("暂不支持的云打印机型号！");
                        return;
                    }
                    try
                    {
                        xdic maydata = null;
                        // The printer is registered first, and only a ReturnCode of OK leads to
                        // printing three test lines. Exceptions from registering or printing are
                        // shown as errors.
                        maydata = mprint.AddPrinter(new List<xdic> { paramter });
                        if (maydata.GetString("ReturnCode") != "OK")
                        {
                            MsgBox.ShowError("打印机添加失败：" + maydata.GetString("errmsg"));
                            return;
                        }
                        mprint.uf_print_text(string.Empty, string.Empty, "", "打印测试页1\r\n打印测试页2\r\n打印测试页3");
                    }
                    catch (Exception x)
                    {
                        MsgBox.ShowError(x.Message);
                        return;
                    }
                    break;
                case "图片另存为":
                    // Copies the current bill's cached picture to a file the user picks,
                    // overwriting it. The dialog starts in Program.CurrentDirectory when that
                    // folder exists, and on the desktop otherwise.
                    ltype = dw_4.IsItemNull(1, "localfile") ? string.Empty : dw_4.GetItemString(1, "localfile");
                    ls_contractid = ltype;
                    if (!dw_4.IsValid || dw_4.RowCount <= 0) return;
                    if (!File.Exists(ls_contractid)) return;
                    SaveFileDialog m_saveasdialog = new SaveFileDialog();
                    if (Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory))
                    {
                        m_saveasdialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        m_saveasdialog.InitialDirectory = Program.CurrentDirectory;
                    }
                    // The filter lists only .png files.
                    m_saveasdialog.Filter = "图片文件(*.*)|*.png";
                    if (m_saveasdialog.ShowDialog(this) != DialogResult.OK) return;
                    saveas = m_saveasdialog.FileName;
                    if (saveas == string.Empty) return;
                    File.Copy(ls_contractid,saveas, true);
                    break;
                default:

                    base.RightMenuClicked(sender, e);
                    break;
            }

        }
        /// <summary>
        /// Opens the cached picture with the system's default program for its file type. Nothing
        /// happens when the path is empty or the file is gone.
        /// </summary>
        private void dw_4_DoubleClick(object sender, EventArgs e)
        {
            int row=dw_4.il_CurrentRow;
            string checkStatus = string.Empty, IsChangeBillType = string.Empty,filename= string.Empty;
            if (row <= 0 || row > dw_4.RowCount) return;
            filename = dw_4.IsItemNull(row, "localfile") ? string.Empty : dw_4.GetItemString(row, "localfile");
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                System.Diagnostics.Process.Start(filename);
            }
        }

    }
    class w_bill_accept_ly : w_bill_accept
    {
        public w_bill_accept_ly()
        {
            // Adds the two business modes 联营 and 租赁 as jyfs in the class's config entry; the cast
            // must find an xdic there.
            g.xdic jyfs = appconfig[ClassName] as g.xdic;
            jyfs["jyfs"] = "联营,租赁";
        }
        public override void ue_initializtion()
        {
            // The base runs first here, so every value below replaces what it set. The bill code
            // is set before the title, which reads the message under that code.
            base.ue_initializtion();
            is_bill_code = "bill_114";
            is_bill_type = "联营商品验收单";
            is_bill_title = new string(SYS.organ_code.Skip(2).ToArray()) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_accept_ly_verify";
            is_cancel_proc = "up_accept_ly_rollback";
            is_treasurer_proc = string.Empty;
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_basic_bill_query";
            dw_1.DataWindowObject = "dw_bill_accept_ly_fath";
            dw_2.DataWindowObject = "dw_bill_accept_ly_chi";
            dw_3.DataWindowObject = "dw_bill_accept_ly_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_accept_ly_fath_tree";
            // Detail entry runs from code to remark. is_FindStr matches lines whose code is null
            // or empty.
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";
            // The print id is set to the name of the base accept window.
            is_print_id = "w_bill_accept";
        }
        /// <summary>
        /// Any cfg passed in is replaced by the fixed nature list 联营单品,联营号 and styles 0 to 4 before
        /// the base check runs.
        /// </summary>
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            
            cfg = new g.xdic { { "nature", "联营单品,联营号" }, { "style", "0,1,2,3,4" } };
            return base.VerifyCommodityInfo(rs, cfg, as_change);
        }
    }
}
