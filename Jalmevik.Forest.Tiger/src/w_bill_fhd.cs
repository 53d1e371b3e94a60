/*
 * Sets up the 商品分货单 bill on top of w_bill_stockout. The constructor and ue_initializtion choose
 * procedures and DataWindow objects. The header handlers check provider, import and contract
 * entries and filter the import and client dropdowns by the export department's organ.
 * AddCondition and GetDefaultCondition build SQL fragments for the bill query. Detail rows come
 * from verified 门店要货申请单 bills: txt_DoubleClick offers candidates in w_basic_multiple_choose and
 * hands the chosen ids, as a comma string, to PanelTxt_KeyDown, which also takes an id typed into
 * a text box and loads each requisition's lines into dw_2. That loader needs an open bill
 * (is_billid set, ib_verify false) whose current header row has an export department.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_fhd : w_bill_stockout
    {
        public w_bill_fhd()
        {
            is_bill_code = "bill_244";
            is_bill_type = "商品分货单";
            // Substring(2) throws if the organ code is shorter than 2 characters; a shorter or
            // unset message gives a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_fhd_verify";
            is_cancel_proc = "up_fhd_rollback";

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";
            // Detail rows are keyed by code plus acceptid, so the same product can appear once per
            // source requisition.
            dw_2.PrimaryKeyColumn = "code,acceptid";
            dw_2.RightMenu = "复制,查找,-,升序,降序,-,插入,删除,-,导入,检索,复核,导出,-,查看资料,显示库存,商品台帐,调价明细,-,更多操作->SQL高级检索&-&自定义显示风格&-&设置为我的显示风格&恢复系统默认风格";
        }
        /// <summary>
        /// After the base layout, adds a hidden button panel and a 批量分货条件 text panel to the right
        /// pane. The text panel shares the button panel's left edge, its top 12 pixels above that
        /// panel's bottom, and both are brought in front of the pane's existing controls.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel myButton = CreateHButtonPanel("aaaa", 5, 0);
            splitContainer1.Panel2.Controls.Add(myButton);
            myButton.BringToFront();
            myButton.Location = new Point(8, 18);
            myButton.Visible = false;

            Panel myPanel2 = CreateTextBox("批量分货条件", "V", 5, 0);
            splitContainer1.Panel2.Controls.Add(myPanel2);
            myPanel2.Top = myButton.Bottom - 12;
            myPanel2.Left = myButton.Left;

            myButton.BringToFront();
            myPanel2.BringToFront();
        }
        public override void ue_initializtion()
        {
            // Table names and the query window are set before the base initialization, so they are
            // in place while it runs; the DataWindow objects are assigned afterwards and override
            // any it chose.
            DSTable = "billdata_fath"; FathTable = "billdata_fath"; DetailTable = "billdata_chi";
            is_query_window = "dw_bill_move_query";
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_fhd_fath";
            dw_2.DataWindowObject = "dw_bill_fhd_chi";
            dw_3.DataWindowObject = "dw_bill_fhd_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_fhd_fath_tree";

            // The min_stock detail column stays visible only for corpids 500935, 502179 and
            // 502173.
            if (SYS.corpid != "500935" && SYS.corpid != "502179" && SYS.corpid != "502173")
            {
                dw_2.Modify("min_stock.visible=0");
            }
        }

        /// <summary>
        /// A rejected entry keeps the old value. The base handler is never called here, so columns
        /// not listed get no processing at all.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_find_row = 0;
            DataWindowChild ldw_temp;
            List<string> ls_imports = new List<string>();
            switch (e.ColumnName)
            {
                case "provider":
                    ldw_temp = dw_1.GetChild(e.ColumnName);
                    // The provider must exist in its dropdown. The contract dropdown is then
                    // narrowed to that provider and this organ, and its first row, if any, fills
                    // contractid; otherwise the previous contract stays.
                    li_find_row = ldw_temp.FindRow("code='" + e.Data + "'", 1, ldw_temp.RowCount);
                    if (li_find_row <= 0)
                    {
                        System.Windows.Forms.MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    DataWindowChild ldw_contractid = dw_1.GetChild("contractid");
                    string ls_filter = "provider='" + e.Data + "' and organ='" + SYS.organ_code + "'";
                    ldw_contractid.SetFilter(ls_filter);
                    ldw_contractid.Filter();
                    if (ldw_contractid.RowCount > 0)
                        dw_1.SetItemString(e.RowNumber, "contractid", ldw_contractid.GetItemString(1, "id"));
                    break;
                case "import":
                    // A blank import passes without lookup, and the value, blank or not, is copied
                    // to imdepart.
                    if (e.Data.Trim() != string.Empty)
                    {
                        ldw_temp = dw_1.GetChild(e.ColumnName);
                        li_find_row = ldw_temp.FindRow("code='" + e.Data + "'", 1, ldw_temp.RowCount);
                        if (li_find_row <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("无效的收货部门！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    dw_1.SetItemString(e.RowNumber, "imdepart", e.Data);
                    break;
                case "export":
                    // Export is copied to exdepart without any dropdown check.
                    dw_1.SetItemString(e.RowNumber, "exdepart", e.Data);
                    break;
                case "contractid":
                    // A blank contract is allowed; any other value must be an id in the contract
                    // dropdown.
                    if (e.Data.Trim() != string.Empty)
                    {
                        ldw_temp = dw_1.GetChild(e.ColumnName);
                        li_find_row = ldw_temp.FindRow("id='" + e.Data + "'", 1, ldw_temp.RowCount);
                        if (li_find_row <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("无效的合同号！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Skips when there is no current row or id, or while verifying. The export department's
        /// organ is looked up first because the import filter depends on it.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_organ = string.Empty, ls_id = string.Empty;
            int li_find_row = 0;
            if (dw_1.il_CurrentRow <= 0)
                return;

            string id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (id == string.Empty) return;
            if (ib_verify) return;

            DataWindowChild ldw_child = null;
            string ls_filter = string.Empty;

            // If export is unset or missing from its dropdown, ls_organ stays empty.
            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            if (ls_id != string.Empty)
            {
                ldw_child = dw_1.GetChild("export");
                li_find_row = ldw_child.FindRow("code='" + ls_id + "'", 1, ldw_child.RowCount);
                if (li_find_row > 0)
                    ls_organ = ldw_child.IsItemNull(li_find_row, "organ") ? string.Empty : ldw_child.GetItemString(li_find_row, "organ");
            }

            switch (e.ColumnName)
            {
                case "import":
                    ldw_child = dw_1.GetChild(e.ColumnName);
                    // Import offers departments graded 是 that belong to another organ, or the
                    // export organ's own departments with organ_nature 9 or nature S2. With an
                    // empty ls_organ the first test admits every department whose organ differs
                    // from ''.
                    ls_filter = string.Format("(organ<>'{0}' or (organ_code='{0}' and organ_nature=9) or (organ_code='{0}' and nature='S2')) and grade='是'", ls_organ);
                    break;
                case "client":
                    ldw_child = dw_1.GetChild(e.ColumnName);
                    // Clients are this organ code's M3 departments graded 是.
                    ls_filter = string.Format("organ_code='{0}' and nature='M3' and grade='是'", SYS.organ_code);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            if (ls_filter != string.Empty)
            {
                ldw_child.SetFilter(ls_filter);
                ldw_child.Filter();
            }
        }

        /// <summary>
        /// The js argument is ignored; the request is always built fresh by the base from as_type
        /// and then marked.
        /// </summary>
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            js = base.NewRequestJson(as_type);
            js["depart_ctrl"] = "YES"; // 分货检查出货是否停用
            return js;
        }
        /// <summary>
        /// Full-width spaces become ordinary ones before trimming, and an empty item or value
        /// yields "", so no condition is added. Every case that embeds the value uses the
        /// SqlText-escaped form; statu compares the normalized value directly.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_filter = string.Empty, ls_sql = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_filter;
            string ls_text = SqlText(ls_value);
            switch (ls_item.ToLower())
            {
                case "id":
                    // Prefix match: the value AB matches any id beginning with AB.
                    ls_filter = string.Format(" and billdata_fath.id like '{0}%' ", ls_text);
                    break;
                case "operator":
                    // The column name is ls_item as given, which matched "operator" only after
                    // lowercasing.
                    ls_filter = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_text, ls_item);
                    break;
                case "busdate1":
                    ls_filter = string.Format(" and billdata_fath.busdate>='{0}' ", ls_text);
                    break;
                case "recdate1":
                    ls_filter = string.Format(" and billdata_fath.recdate>='{0}' ", ls_text);
                    break;
                case "busdate2":
                    ls_filter = string.Format(" and billdata_fath.busdate<='{0}' ", ls_text);
                    break;
                case "recdate2":
                    // The upper receive date is exclusive of the following day, so an end date D
                    // includes records stamped at any time on D, while busdate2 compares with <=
                    // on the value itself.
                    ls_filter = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_text);
                    break;
                case "export_organ":
                    // Store filters keep bills whose department's organ starts with the value.
                    ls_filter = string.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ", ls_text);
                    break;
                case "import_organ":
                    ls_filter = string.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ", ls_text);
                    break;
                case "provider":
                    // The provider is matched on detail lines, so a bill qualifies if any of its
                    // lines matches.
                    ls_filter = string.Format(" and billdata_fath.id in (select id from billdata_chi where provider like '{0}%') ", ls_text);
                    break;
                case "export":
                case "import":
                    ls_filter = string.Format(" and billdata_fath.{0} like '{1}%' ", ls_item, ls_text);
                    break;
                case "statu":
                    // A value of 0 keeps bills with an empty treasurer and no state-1
                    // bill_treasurer row of the same id and type. A value of 1 keeps bills having
                    // either one. Any other value adds nothing.
                    if (ls_value == "0")
                    {
                        ls_filter = string.Format(" and ifnull(billdata_fath.treasurer,'')='' and not exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1) ");
                    }
                    else if (ls_value == "1")
                    {
                        ls_filter = string.Format(" and (ifnull(billdata_fath.treasurer,'')<>'' or exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1)) ");
                    }
                    break;
                default:
                    // Other items go to the base with the normalized, unescaped value.
                    ls_filter = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_filter;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a quoted SQL literal, e.g. a'b\c
        /// becomes a''b\\c; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// A string sender is a ready id list (from txt_DoubleClick, with e null). A TextBox sender
        /// reacts only to Enter, which loads its text, or Escape, which clears it.
        /// </summary>
        public override void PanelTxt_KeyDown(object sender, KeyEventArgs e)
        {
            string ls_potor_id = string.Empty, ls_sql = string.Empty, ls_temp = string.Empty, ls_export = string.Empty, ls_receiveid = string.Empty;

            if (sender is string)
            {
                ls_potor_id = sender as string;
            }
            else
            {
                if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Escape) return;

                if (e.KeyCode == Keys.Escape)
                {
                    (sender as TextBox).Text = string.Empty;
                    return;
                }

                ls_potor_id = (sender as TextBox).Text;
            }

            // Nothing loads without ids, while verifying, before the bill has an id, or when the
            // current header has no export department, since stock below is read from that
            // department.
            if (ls_potor_id == string.Empty) return;
            if (ib_verify) return;
            if (is_billid == string.Empty) return;

            ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            if (ls_export == string.Empty) return;

            ls_temp = ls_potor_id;
            // A single entered id is checked; a comma-joined list from the chooser holds only
            // offered requisitions and skips the check, as in w_bill_basic_move.
            ls_sql = string.Format("select 1 from billdata_fath where id='{0}' and bill_type='门店要货申请单'", SqlText(ls_temp));

            if (ls_temp.IndexOf(',') < 0 && zg.GetString(ls_sql) == string.Empty)
            {
                MsgBox.ShowError("无效的要货单号!");
            }
            else if (ls_temp.Length > 6)
            {
                string[] ls_receives;
                ls_receiveid = ls_potor_id;
                // args holds the acceptid list only during the load and is replaced with an empty
                // one afterwards.
                args = new g.xdic();
                args["acceptid"] = ls_receiveid;
                // The header's sourceid records the whole entered text, e.g. "A,B" for two chosen
                // ids.
                dw_1.SetItemString(dw_1.il_CurrentRow, "sourceid", ls_receiveid);
                ls_receives = ls_receiveid.Split(',');
                dw_2.SetRedrawOff();
                dw_2.DeleteEmptyRow("");
                foreach (string ls_acceptid in ls_receives)
                {
                    // Empty entries, such as one left by a trailing comma, are skipped.
                    if (ls_acceptid == string.Empty) continue;
                    ls_receiveid = ls_acceptid;
                    // Reads each requisition's lines with ID set to the current bill and stock
                    // taken from the export department. makedate is validate minus keepday, or
                    // null when validate is missing or before 2000. pack_amou divides the amount
                    // by the line conversion, else the commodity conversion, else 1: amount 24
                    // with line conversion 12 gives 2.00, and with line conversion 0 and commodity
                    // conversion 6 gives 4.00. MIN_STOCK copies the amount.
                    ls_sql = string.Format(@"SELECT 
	BILLDATA_CHI.CORPID,   
	'{0}' as ID,   
	BILLDATA_CHI.CODE,   
	COMMODITY.NAME,   
	COMMODITY.SPEC,   
	COMMODITY.UNIT,   
	BILLDATA_CHI.AMOUNT,   
	BILLDATA_CHI.COSTPRICE,   
	BILLDATA_CHI.PRICE,   
	BILLDATA_CHI.VALIDATE,   
	COMMODITY.NATURE,   
	BILLDATA_CHI.CONVERSION,   
	BILLDATA_CHI.REMARK,   
	BILLDATA_CHI.BARCODE,   
	BILLDATA_CHI.TAX,   
	(select sum(cur_stock.amount) from cur_stock where cur_stock.code=billdata_chi.code and cur_stock.depart='{2}') as STOCK_AMOU,   
	(case when iFnull(BILLDATA_CHI.VALIDATE,'1990-01-01') < '2000-01-01' then null else date_add(BILLDATA_CHI.VALIDATE,INTERVAL 0 - commodity.keepday day) end) as makedate,   
	BILLDATA_CHI.DrugCode,   
	BILLDATA_CHI.JYFS,   
	BILLDATA_CHI.PROVIDER,   
	BILLDATA_CHI.ACCEPTID,   
	BILLDATA_CHI.ACCTYPE,   
	BILLDATA_CHI.CONTRACTID,   
	BILLDATA_CHI.COST_STATU,
	commodity.keepday,
	uuid() as KD ,
	100 as TICK,
	BILLDATA_CHI.ACCKD,
	BILLDATA_CHI.ISPLU,
	COMMODITY.SORT,
	round(billdata_chi.amount / (case when ifnull(billdata_chi.conversion,0) <=0 and ifnull(commodity.conversion,0)<=0 then 1 when billdata_chi.conversion>0 then billdata_chi.conversion else commodity.conversion end),2) as pack_amou,
	BILLDATA_CHI.AMOUNT as MIN_STOCK,
	(select frame_comm.frame from frame_comm where frame_comm.code=billdata_chi.code and frame_comm.organ=(select organ from sys_depart where code='{2}') limit 1) as DrugCode
FROM BILLDATA_CHI,   
COMMODITY 
where billdata_chi.id='{1}'
	and commodity.code=billdata_chi.code
order by billdata_chi.tick,billdata_chi.nd", is_billid, SqlText(ls_receiveid), ls_export);

                    var dl = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    // Lines of every requisition are appended to the same grid in list order;
                    // redraw stays off until the loop ends.
                    dw_2.ImportJson(dl);
                }
                dw_2.SetRedrawOn();

                // Save is enabled once loading ends. The text box is emptied only after a load, so
                // an id that fails the checks stays visible.
                ue_setMenu("m_save", "enabled", "true");
                args = new g.xdic();

                if (sender is TextBox)
                    (sender as TextBox).Text = string.Empty;
            }
        }
        /// <summary>
        /// Lists this operator's own unverified bills (matched by op_name), plus bills with an
        /// empty treasurer whose import department belongs to this organ code and is not disabled
        /// for op_code. The whole is wrapped as " and (...)" for appending to a where clause.
        /// </summary>
        public override string GetDefaultCondition()
        {
            string ret = string.Empty;
            ret = string.Format(" ({0}.operator='{1}' and ({0}.verifier is null or {0}.verifier='')) ", FathTable, op_name);
            ret += string.Format(" or (billdata_fath.import not in (select subapp_id from operator_pur where operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用') and ifnull(billdata_fath.treasurer,'')='' and billdata_fath.import in (select code from sys_depart where organ_code='{2}') ) ", FathTable, op_code, SYS.organ_code);
            ret = " and (" + ret + ") ";
            return ret;
        }
        /// <summary>
        /// Requires an open, unverified bill with header rows and both export and import set. The
        /// import department's organ, looked up in its dropdown, selects the requisitions offered.
        /// </summary>
        public override void txt_DoubleClick(object sender, EventArgs e)
        {
            string ls_sql = string.Empty, ls_billids = string.Empty, ls_temp = string.Empty, ls_import = string.Empty;
            string ls_export = string.Empty, ls_organ = string.Empty;
            int li_find_row = 0;
            string ls_acceptid = string.Empty;

            if (is_billid == string.Empty) return;
            if (ib_verify) return;
            if (dw_1.RowCount == 0) return;

            ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");

            if (ls_export == string.Empty || ls_import == string.Empty)
            {
                MsgBox.Show("请先设置出货门店及收货门店才能进行！");
                return;
            }

            if (ls_import != string.Empty)
            {
                DataWindowChild ldw_child = dw_1.GetChild("import");
                li_find_row = ldw_child.FindRow("code='" + ls_import + "'", 1, ldw_child.RowCount);
                if (li_find_row > 0)
                    ls_organ = ldw_child.GetItemString(li_find_row, "organ");
            }

            // Offers up to 100 verified requisitions of the receiving department's store ({2})
            // from the last 3 days that no distribution bill cites as sourceid yet.
            ls_sql = string.Format(@"
  SELECT 
	0 as ifchoosed,
	billdata_fath.busdate as busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(select code from sys_depart where organ=billdata_fath.organ limit 1) as depart ,
	bc.amount as amount,
	bc.sum_cost as sum_cost,
	bc.sum_price as sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	concat('根据单据',billdata_fath.id,'生成') as remark,
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	0 as sum_paid,
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end) as state,
	bc.amount as stock_amou,
	bc.sum_cost as stock_cost,
	billdata_fath.organ as targetid
FROM billdata_fath inner join (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*price) as sum_price from billdata_chi group by corpid,id) as bc
	on bc.id=billdata_fath.id and bc.corpid=billdata_fath.corpid
where 
	billdata_fath.busdate>=date_add(now(),interval -3 day)
	and billdata_fath.bill_type in ('门店要货申请单')
	and billdata_fath.organ='{2}'
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
	and not exists(select 1 from billdata_fath b1 where b1.sourceid=billdata_fath.id and b1.bill_type='商品分货单') limit 100"
                                         , SYS.organ_code, ls_export, SqlText(ls_organ));
            // The candidate rows go to the chooser through its Tag, and the choice comes back
            // through Tag too.
            List<g.xdic> ldw = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            w_basic_multiple_choose w = new w_basic_multiple_choose();

            w.is_LibraryList = is_LibraryList;
            w.dataobject = "dw_acceptid_choose";
            w.Tag = ldw;
            DialogResult dr = w.ShowDialog();
            if (dr != DialogResult.OK) return;

            object ao_objs = w.Tag;
            // A string Tag is taken as the id list. A list yields the ids of rows with ifchoosed
            // 1, joined by commas, e.g. "A,B". Anything else leaves the list empty, and the loader
            // then returns at once.
            if (ao_objs is string)
            {
                ls_billids = ao_objs as string;
            }
            else if (ao_objs is List<g.xdic>)
            {
                List<g.xdic> ldw_return = ao_objs as List<g.xdic>;
                ls_billids = string.Join(",", ldw_return.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(rs => rs.GetString("id")));
            }

            // e is null here; the loader reads it only when the sender is a TextBox.
            PanelTxt_KeyDown(ls_billids, null);
        }
        /// <summary>
        /// For windows named w_bill_send or w_bill_move, the caller's cfg is replaced by a fixed
        /// nature list; in every other window cfg passes through unchanged.
        /// </summary>
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            if (WindowName == "w_bill_send" || WindowName == "w_bill_move")
            {
                cfg = new g.xdic(new object[] { "nature", "单品,散货,组装商品,散货进货码,产成品,服装商品明细" });
            }
            return base.VerifyCommodityInfo(rs, cfg, as_change);
        }
    }
}
