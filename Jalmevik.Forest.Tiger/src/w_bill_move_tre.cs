/*
 * Handles a bill-transfer window with a header list (dw_tree), a detail grid (dw_2) and a
 * bill-review action, building on w_bill_basic_move. Initialization, row-focus changes and refresh
 * each switch dw_2 back to editable. ue_treasurer walks the header rows in order and, for each
 * bill it accepts, may first write a transfer difference bill from the detail grid before it runs
 * the review stored procedure. On failure it deletes that difference bill again; on success it
 * removes the row from the list. LoadDataWindowData starts a background thread that copies missing
 * detail lines from a central server into the local database and then reloads the current bill's
 * details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using g;
using System.Text;

//Imported NameSpaces
using Sybase.DataWindow;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger 
{
	/// <summary>
	/// Window that reviews transfer bills, or cancels their review, and records receiving
	/// shortfalls as difference bills.
	/// </summary>
	internal class w_bill_move_tre : w_bill_basic_move
	{ 
	
		#region InitializtionLoad 
		public override void ue_initializtion()
		{
            // The data objects are set both before and after base.ue_initializtion(), so these
            // names apply while base initialization runs and also remain once it returns.
            dw_1.DataWindowObject = "dw_bill_move_tre_fath";
            dw_2.DataWindowObject = "dw_bill_move_tre_chi";

            base.ue_initializtion();
            
            dw_1.DataWindowObject = "dw_bill_move_tre_fath";
            dw_2.DataWindowObject = "dw_bill_move_tre_chi";

            dw_2.GotFocus += new EventHandler(dw_2_GotFocus);
        }

        /// <summary>
        /// dw_2 is set back to editable every time it takes focus.
        /// </summary>
        private void dw_2_GotFocus(object sender, EventArgs e)
        {
            // Redraw is switched off around the Modify so the grid repaints only once.
            dw_2.SetRedrawOff();
            dw_2.Modify("DataWindow.Readonly='no'");
            dw_2.SetRedrawOn();
        }
        #endregion
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            base.dw_tree_RowFocusChanged(sender, e);
            dw_2.SetRedrawOff();
            dw_2.Modify("DataWindow.Readonly='no'");
            dw_2.SetRedrawOn();
        }
        /// <summary>
        /// Returns the base refresh result; dw_2 is made editable again whether or not the refresh
        /// succeeded.
        /// </summary>
        public override bool ue_refresh()
        {
            bool lb_ret = false;
            lb_ret = base.ue_refresh();
            dw_2.SetRedrawOff();
            dw_2.Modify("DataWindow.Readonly='no'");
            dw_2.SetRedrawOn();
            if (!lb_ret)
                return false;
            return lb_ret;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns false only if the tree has no id column or a difference bill can't be created or
        /// saved. A stored-procedure failure just moves on to the next row, and a caught exception
        /// still ends in true.
        /// </summary>
        public override bool ue_treasurer(string as_option = "treasurer")
        {
            string ls_sql = "";
            string ls_billid = "";
            string ls_reverse = "";
            string ls_manager = "";
            int li_currt_row = 1;
            string ls_message = "";
            string ls_operate = "复核";
            int li_to = 6;
            int li_acc = 0;
            HttpConnection th = new HttpConnection();
            List<xdic> ljson_detail = null;

            string currtFilter = "";
            string export = "";
            string import = "";
            StringBuilder sb = new StringBuilder();

            if (dw_tree.DataWindowColumnExists("id") == false)
                return false;
            // For cancel, the action label and the code passed to ue_CheckData change.
            if (as_option.ToLower() == "cancel")
            {
                ls_operate = "取消复核";
                li_to = 16;
            }

            if (as_option != "cancel")
            {
                dw_2.SetRedrawOff();
                // The current filter is cleared for the export and then put back, so ljson_detail
                // also holds detail rows that the filter hides.
                currtFilter = dw_2.Describe("DataWindow.Table.Filter");
                dw_2.SetFilter("");
                dw_2.Filter();
                var table = dw_2.ExportJson(1, dw_2.RowCount);
                dw_2.SetFilter(currtFilter);
                dw_2.Filter();
                dw_2.SetRedrawOn();
                ljson_detail = table.FindAll(row => row.GetDecimal("amount") > row.GetDecimal("rec_amou") ? true : true); 
            }

 
            // The MOVE_ADC setting of w_bill_senderr chooses the acc value of a difference bill:
            // "调拨处理" gives 1, "报损处理" gives 2, any other text gives 0.
            var acc_kind = GetWindowConfig("w_bill_senderr", "MOVE_ADC", "message", "");
            switch (acc_kind)
            {
                case "调拨处理":
                    li_acc = 1;
                    break;
                case "报损处理":
                    li_acc = 2;
                    break;
                default:
                    li_acc = 0;
                    break;
            }

            try
            {
                // On success the row is deleted rather than skipped, so the next bill moves up
                // into li_currt_row; the index only advances on a skip or a failure.
                while (li_currt_row <= dw_tree.RowCount)
                {

                    // Only rows with a non-empty id, manager "YES" and a passing ue_CheckData are
                    // processed.
                    ls_billid = dw_tree.IsItemNull(li_currt_row, "id") ? "" : dw_tree.GetItemString(li_currt_row, "id");
                    if (ls_billid == "")
                    {
                        li_currt_row++;
                        u_infobox.setinfo("");
                        continue;
                    }
                    ls_manager = dw_tree.IsItemNull(li_currt_row, "manager") ? "" : dw_tree.GetItemString(li_currt_row, "manager");
                    if (ls_manager != "YES")
                    {
                        li_currt_row++;
                        u_infobox.setinfo("");
                        continue;
                    }
                    if (as_option == "")
                        as_option = "treasurer";
                    if (ue_CheckData(th, ls_billid, li_to) == false)
                    {
                        li_currt_row++;
                        u_infobox.setinfo("");
                        continue;
                    }

                    u_infobox.setinfo("正在" + ls_operate + "票据" + ls_billid + "......"); 
                    sb = new StringBuilder();
                    // The detail lines of this bill are picked from the full export by matching
                    // id.
                    var detail = ljson_detail == null ? null : ljson_detail.FindAll(row => row.GetString("id") == ls_billid);
                    ls_reverse = "";
                    // A difference bill is written only during review, not during cancel, and only
                    // when the bill has detail lines.
                    if(!(detail == null || detail.Count<=0 || ls_operate != "复核"))
                    {
                        // The bill's own header row is the template for the difference bill, and
                        // its fields are then overwritten.
                        var bill = dw_tree.ExportJson(li_currt_row, li_currt_row).FirstOrDefault();
                        var reverse = zg.GetServerBillid(SYS.corpid, "bill_110", xapi.right(SYS.organ_code, 2) + "DX", 10);
                        // An empty id from the server stops the whole run, including every later
                        // row.
                        if (reverse == "")
                        {
                            MsgBox.ShowError("生成调拨差异单失败");
                            return false;
                        }
                        bill["id"] = reverse;
                        export = bill.GetString("export");
                        import = bill.GetString("import");
                        bill["remark"] = ls_billid + "调拨差异";
                        // Export and import stay those of the source bill, as in a difference bill
                        // typed in w_bill_senderr: its approval takes the shortfall back from import.
                        bill["operator"] = op_name;
                        bill["rec_date"] = DateTime.Now;
                        // Verifier and verification date are cleared, so the new bill starts out
                        // unverified.
                        bill["verifier"] = null;
                        bill["ver_date"] = null;
                        bill["sourceid"] = ls_billid;
                        bill["bill_type"] = "调拨差异单";
                        bill["organ_code"] = SYS.organ_code;
                        bill["acc"] = li_acc;

                        foreach (xdic product in detail)
                        {
                            // The line's amount is the shortfall (sent less received), the received
                            // quantity is kept in sent_amou. Each line is re-keyed to the new bill id
                            // with a fresh lowercase GUID.
                            product["sent_amou"] = product.GetDecimal("rec_amou");
                            // E.g. amount 10 and rec_amou 7 give amount 3 and sent_amou 7.
                            product["amount"] = product.GetDecimal("amount") - product.GetDecimal("rec_amou");
                            product["id"] = reverse;
                            product["kd"] = base_function.GenerateGUID().ToLower();
                        }

                        // Only the listed columns go into the insert statements for billdata_fath
                        // and billdata_chi.
                        ls_sql = ForestJson.to_sql(bill, "billdata_fath", "",
                           "corpid,id,provider,contractid,billid,sourceid,targetid,organ,export,import,client,sort,busdate,manager,operator,recdate,remark," +
                            "acctype,jyfs,acc,sender,receiver,moreorgan,appid,bill_type,organ_code");
                        sb.AppendLine(ls_sql);
                        ls_sql = ForestJson.to_sql(detail, "billdata_chi", "",
                           "corpid,id,code,barcode,acceptid,provider,stock_amou,amount,costprice,spec_costprice,price,memprice,spec_price,"
                           + "client_price,batch_price,last_costprice,busdate,makedate,validate,conversion,remark,contractid,acctype,jyfs,tax,"
                           + "cost_statu,price_statu,isplu,acckd,kd,tick,sent_amou");
                        
                        sb.AppendLine(ls_sql);
                        // Header and lines are sent in a single ExecuteSQLTransaction call; if it
                        // fails the run stops.
                        if(!zg.ExecuteSQLTransaction(sb.ToString()))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            return false;
                        }
                        // The id is kept so that a failed review can remove this difference bill
                        // again.
                        ls_reverse = reverse;
                        
                    }

                    // Every argument is quoted with SqlText before it goes into the execute
                    // statement.
                    ls_sql = string.Format("execute {0} '{1}','{2}','{3}','{4}','{5}'", is_treasurer_proc,
                        SqlText(SYS.corpid), SqlText(ls_billid), SqlText(op_name), SqlText(SYS.organ_code), SqlText(as_option));
                   
                    if (!zg.ExecuteProc(ls_sql))
                    { 
                        System.Windows.Forms.MessageBox.Show("票据复核失败:" + zg.ErrorMessage);

                        ls_message = FormTitle + "(" + ls_billid + ")" + ls_operate + "失败:" + zg.ErrorMessage;
                        CommitOperatoLog(zg, ls_message);
                        // A difference bill written for this bill is deleted, lines first, so none
                        // is left behind for a bill that wasn't reviewed.
                        if (ls_reverse != "")
                            zg.ExecuteSQLTransaction(string.Format("delete from billdata_chi where id='{0}';delete from billdata_fath where id='{0}';", SqlText(ls_reverse)));
                        li_currt_row++;
                    }
                    else
                    {
                        ls_message = FormTitle + "(" + ls_billid + ")" + ls_operate + "成功!";
                        CommitOperatoLog(zg, ls_message);

                        // If the status can't be saved, the row stays in the list and the loop
                        // moves on.
                        if (!SaveBillStatus(th, ls_billid))
                        {
                            li_currt_row++;
                            u_infobox.setinfo("");
                            continue;
                        }

                        if (li_currt_row <= dw_tree.RowCount)
                            dw_tree.DeleteRow(li_currt_row);
                    }
                    u_infobox.setinfo("");
                }
            }
            catch (Exception ex)
            {
                xerr.save_exception(ex);
                MsgBox.ShowError(ex.Message);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns.
                dw_main.ResetUpdateStatus();
            }

            return true;
        }

        /// <summary>
        /// Always accepts any code without checking it.
        /// </summary>
        public override bool uf_pur(string PurCode, ref string as_Errmsg)
        {
            return true;
        }

        public override void LoadDataWindowData(object obj)
        {
            string ls_sql = "";
            string ls_result = "";
            IForestConnection zg1 = null;
            HttpConnection th = null;
            base.LoadDataWindowData(obj);

            // The sync only runs for a tagged window in bill-review mode ("票据复核") that has a
            // CenterID.
            if (this.Tag == null) return;
            if (as_options != "票据复核") return;
            if (this.CenterID == "")
                return;

            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    th = new HttpConnection();
                    Console.WriteLine("a");
                    // The thread works on a clone of zg that it opens itself and disposes in
                    // finally.
                    zg1 = zg.Clone() as IForestConnection;
                    zg1.Open();
                    Console.WriteLine("b");

                    string ls_server = Program.Options.GetString(this.CenterID, "Server");
                    string ls_port = Program.Options.GetString(this.CenterID, "Port", "7295");
                    string ls_address = "";
                    Console.WriteLine("c");
                    if (ls_server == "")
                        ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                    ls_address = ls_server + (ls_server.IndexOf(":") > 0 ? "" : ":" + ls_port);
                    Console.WriteLine("d");
                    th.Database = "db" + SYS.corpid;
                    if (!th.Connect(ls_address)) return;
                    Console.WriteLine("e");

                    var list = obj as List<xdic>;
                    // The loaded bill ids become a quoted list, e.g. A1 and B2 give 'A1','B2'.
                    ls_result = "'" + string.Join("','", list.Select(row => SqlText(row.GetString("id")))) + "'";
                    ls_sql = "select id from billdata_fath where id in (" + ls_result + ")"
                            + " and not exists(select 1 from billdata_chi where billdata_chi.id=billdata_fath.id and billdata_chi.corpid=billdata_fath.corpid)";

                    // Only headers that have no billdata_chi rows in the local database are kept;
                    // if there are none, nothing else is done.
                    list = zg1.GetSQLJSon(ls_sql) as List<xdic>;
                    if (list == null || !(list.Count > 0)) return;

                    ls_result = "'" + string.Join("','", list.Select(row => SqlText(row.GetString("id")))) + "'";
                    ls_sql = string.Format("select * from billdata_chi where id in ({1}) and corpid='{0}'", SqlText(SYS.corpid), ls_result);
                    // Detail lines for those headers are read from the central server and written
                    // locally with the replace option.
                    list = th.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_sql = ForestJson.to_sql(list, "billdata_chi", "replace", "",
                   "nd");
                    zg1.ExecuteSQLTransaction(ls_sql);

                    // Clearing dw_2 and BillRetrieved and then firing the row-focus handler makes
                    // the current bill load its details again, including the copied lines.
                    dw_2.Reset();
                    BillRetrieved.Clear();
                    this.dw_tree_RowNumberFocusChanged(this.dw_tree, new RowFocusChangedEventArgs(this.dw_tree.il_CurrentRow), true);
                }
                catch (Exception ex)
                {
                    xerr.save_exception(ex);
                }
                finally
                {
                    if (zg1 != null) zg1.Dispose();
                    if (th != null) th.Dispose();
                }
            });
            // As a background thread it does not keep the process alive when the application
            // closes.
            thread.IsBackground = true;
            thread.Start();
        }
	}
}
