/*
 * Adds provider display-fee actions to a report that lists shelf locations whose SYS_FRAME state
 * is 正常. SetFormLayout adds a quick button, CreateMenuList adds two right-menu entries, and
 * RightMenuClicked dispatches all three. Assigning a provider copies the current row into an xdic
 * and opens it in a w_frame_fee_set dialog, whose item-change hook eFunc recomputes the fee. It
 * then writes fee_chi, fee_fath, account_prov and frame_fee statements in one transaction and
 * patches the grid row. Ending a display moves the active frame_fee end date back with a single
 * UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Web;
using System.Data;
using Jalmevik.Forest.Tiger;
using g;


namespace Jalmevik.Forest.Tiger
{
     //--供应商的费用--
     public class w_repo_frame_fee:w_basic_zgreport
     {
         //扩展函数
	     #region Define
	     public w_repo_frame_fee ( )
	     {
	     }

        public override void SetFormLayout()
        {
            // The button text 添加货位 must match its case label in RightMenuClicked, because clicks
            // are dispatched by visible text.
            base.SetFormLayout();

            Panel k = CreateQuickMenuPanel("添加货位", false, "");
            this.panel1.Controls.Add(k);
            k.BringToFront();
            k.Dock = DockStyle.Right;
        }

         public override void ue_initializtion(  )
         {
             
             // The filter is set before base.ue_initializtion runs, so the base initialisation
             // already sees the restriction to shelf rows in state 正常.
             this.is_sql_where = string.Format(" and SYS_FRAME.state='正常' ", Jalmevik.NoName.ModuleFileName, op_code, SYS.organ_code);

             base.ue_initializtion();

             // The table name, query window and DataWindow object are assigned only after base
             // initialisation.
             this.DSTable = "commodity";
             this.is_query_window = "dw_sys_frameinfo_query";
             this.dw_report.DataWindowObject = "dw_sys_frameinfo";

         }

         /// <summary>
         /// 创建右菜单
         /// </summary>
         /// <param name="as_menu"></param>
         /// <returns></returns>
         public override List<xdic> CreateMenuList(string as_menu)
         {
             List<xdic> lt = null;

             // The base entries come first. The two added titles double as the case labels in
             // RightMenuClicked, so renaming one breaks its action.
             lt = base.CreateMenuList(as_menu);
             xdic z1 = new xdic(new object[] { "name", "m_movetoacc", "title", "终止陈列" });
             lt.Add(z1);

             z1 = new xdic(new object[] { "name", "m_accepttoadjust", "title", "分配给供应商" });
             lt.Add(z1);

             return lt;
         }

         /// <summary>
         /// 右菜单单击
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
         public override void RightMenuClicked(object sender, EventArgs e)
         {
             string ls_name = string.Empty;

             int rr = 0;
             List<xdic> lt0 = null;
             xdic rec = null;
             string ls = string.Empty;
             string ls_contractid = string.Empty;
             string ls_balance = string.Empty;
             StringBuilder sb = new StringBuilder();
             string ls2 = string.Empty;
             w_frame_fee_set frm_edit = null;
             DateTime dt1 ;

             dt1 = DateTime.Today;

             if (sender is ToolStripMenuItem)
             {
                 ToolStripMenuItem menu1 = sender as ToolStripMenuItem;
                 ls_name = menu1.Text;
             }
             else if (sender is Button)
             {
                 ls_name = (sender as Button).Text; // a quick-menu button
             }

             // Dispatch is by the menu item's or button's visible text, not its name key; any other
             // sender leaves ls_name empty and falls through to the base handler.
             switch (ls_name)
             {
                 case "添加货位":
                     // the 货位 are kept in their own window (货位级别), where a new one is added
                     OpenChildWindow("w_sys_frame_set", "M", "货位级别");
                     break;

                 case "分配给供应商":
                     // A current row of zero or less means nothing is selected, and the action
                     // stops without a message.
                     rr = dw_report.il_CurrentRow;
                     if (rr <= 0) return;

                     // Exporting the range rr to rr yields a list holding just the selected row.
                     lt0 = dw_report.ExportJson(rr, rr);
                     rec = lt0.FirstOrDefault();
                     if (rec == null) return;

                     //日期处理
                     dt1 = DateTime.Today.AddDays((1 - DateTime.Today.Day));
                     // dt1 is the first day of the current month; on the 17th, AddDays(1 - 17)
                     // steps back 16 days to the 1st. A missing end date becomes the last day of
                     // the start month, so 1 March gives 1 April minus one day, 31 March.
                     if (rec["startdate"] == null) rec["startdate"] = dt1;
                     if (rec["enddate"] == null) rec["enddate"] = rec.GetDateTime("startdate").AddMonths(1).AddDays(-1);

                     // Both fee fields start as one month's price; eFunc recomputes them when
                     // dates are edited in the dialog.
                     rec["sum_fee"] = rec["price"];
                     rec["traffic_fee"] = rec["price"];
 
                     frm_edit = new w_frame_fee_set();
                     frm_edit.is_LibraryList = is_LibraryList;
                      
                     frm_edit.dwobject = "dw_frame_fee_set";
                     // The dialog receives eFunc as a delegate and calls it on item changes to
                     // keep the fee fields in step with the dates.
                     frm_edit.eFunc = new Func<object, ItemChangedEventArgs, object>(eFunc);
                     // The record travels to the dialog and back through Tag, and the edited copy
                     // is read back after OK.
                     frm_edit.Tag = rec;
                     if (frm_edit.ShowDialog() != DialogResult.OK) return;

                     rec = frm_edit.Tag as xdic;
                     if (rec == null) return;
                     // Without a chosen provider nothing is saved and no message is shown.
                     if (rec.GetString("provider") == string.Empty) return;

                     if (rec["startdate"] == null || rec["enddate"] == null)
                     {
                         MsgBox.ShowError("日期不正确!");
                         return;
                     }

                     // Only the first contract row returned is used. Its id and balance feed
                     // fee_fath and account_prov.
                     ls = string.Format("select id,balance from contract where provider='{0}'", SqlText(rec["provider"]));

                     var dt11 = zg.GetSQLJSon(ls) as List<xdic>;
                     xdic rec1 = dt11 == null ? null : dt11.FirstOrDefault();
                     if (rec1 == null)
                     {
                         MsgBox.ShowError("供应商无有效合同,不能继续!");
                         return;
                     }

                     ls_contractid = rec1.GetString("id");
                     ls_balance = rec1.GetString("balance");

                     // An empty bill number from the server stops the action before any SQL is
                     // built.
                     ls2 = zg.GetServerBillid(SYS.corpid, "bill_155");   //货架陈列费
                     if (ls2 == string.Empty)
                     {
                         MsgBox.ShowError("单据号生成失败!");
                         return;
                     }
                     rec["corpid"] = SYS.corpid;
                     rec["id"] = ls2;
                     // The shelf code is kept in zgcode because code is overwritten with the line
                     // code 0001 for fee_chi and restored before frame_fee.
                     rec["zgcode"] = rec["code"];

                     rec["contract_id"] = rec["code"];
                     rec["code"] = "0001";
                     rec["feecode"] = "堆头/专架陈列费";
                     rec["no"] = "001";
                     rec["amount"] = rec["price"];
                     rec["unit"] = "元/月";
                     rec["counttarget"] = "陈列费用";
                     rec["sum_fee"] = rec["sum_fee"];
                     rec["traffic_fee"] = rec["traffic_fee"];
                     rec["mark"] = rec["mark"] ?? "";
                     rec["remark"] = "";
                     rec["contract_id"] = "";
                     rec["kd"] = base_function.GenerateGUID().ToLower();
                     rec["tick"] = 100;
                     rec["acctype"] = "";

                     // fee_chi
                     ls2 = ForestJson.to_sql(rec, "fee_chi", "", "id,zgcode,code,feecode,no,amount,unit,counttarget,sum_fee,traffic_fee,mark,remark,startdate,enddate,contract_kd,kd,tick", "", ";");
                     // Each to_sql call reads only its listed keys from rec at that moment. Later
                     // assignments meant for other tables therefore do not change statements
                     // already appended.
                     sb.AppendLine(ls2);

                     // fee_fath
                     rec["busdate"] = DateTime.Today;
                     // The fee_fath header reuses the bill id already written to fee_chi, which
                     // links line and header.
                     rec["organ"] = SYS.organ_code;
                     rec["contractid"] = ls_contractid ;
                     rec["feestart"] = rec["startdate"];
                     rec["feeend"] = rec["enddate"];
                     rec["operator"] = op_name;
                     rec["verifier"] = op_name;
                     rec["acc"] = 0;
                     rec["recdate"] = DateTime.Now;
                     rec["ver_date"] = DateTime.Now;
                     rec["type"] = "临时费用";
                     rec["bill_type"] = "厂商费用登记单";
                     rec["organ_code"] = SYS.organ_code;
                     ls2 = ForestJson.to_sql(rec, "fee_fath", "", "id,busdate,organ,provider,contractid,feestart,feeend,feecode,operator,verifier,acc,recdate,ver_date,type,mark,bill_type,remark,organ_code", "", ";");
                     sb.AppendLine(ls2);

                     rec["accountdate"] = DateTime.Today;
                     // The ledger voucher is the same bill id, tying the account_prov row to this
                     // fee bill.
                     rec["voucher"] = rec["id"];  //索引号
                     rec["balance"] = ls_balance;
                     rec["paydate"] = DateTime.Today;
                     rec["resume"] = rec["feecode"];
                     rec["occur_sum"] = rec["sum_fee"];  //应付金额
                     rec["rate"] = 0;
                     rec["sum_cost"] = rec["sum_fee"];
                     rec["sum_price"] = rec["sum_fee"];

                     rec["state"] = -1;   //-1未核销,0未审核,1已审核
                     rec["sum_paid"] = 0;   //已付款
                     rec["reced_sum"] = 0;   //已预付款
                     rec["resu"] = 0;  //余额
                     ls2 = ForestJson.to_sql(rec, "account_prov", "", "corpid,accountdate,voucher,provider,balance,paydate,resume,occur_sum,rate,sum_cost,sum_price,state,sum_paid,reced_sum,resu,baladate,zgcode,acctype,contractid,status,bill_type,organ,organ_code,remark,kd", "", ";");
                     sb.AppendLine(ls2);

                     //费用增加
                     rec["code"] = rec["zgcode"] ;
                     // The code key was set back to the shelf code above, so the frame_fee row and
                     // the grid update both refer to the shelf location.
                     ls2 = ForestJson.to_sql(rec, "frame_fee", "", "corpid,organ,code,provider,mark,traffic_fee,sum_fee,recdate,startdate,enddate,operator,remark", "", ";");
                     sb.AppendLine(ls2);
                     // All four statements run as one transaction. On failure the error is shown
                     // and the grid is left unchanged.
                     if (!zg.ExecuteSQLTransaction(sb.ToString()))
                     {
                         MsgBox.ShowError(zg.ErrorMessage);
                         return;
                     }

                     rec["code"] = rec["zgcode"]  ;
                     // Redraw is switched off around the update so the grid repaints once. The
                     // update uses code as its key column and copies the listed fields from rec.
                     dw_report.SetRedrawOff();
                     dw_report.UpdateFromJson(rec, "code", "provider,mark,traffice_fee,sum_fee,startdate,enddate");
                     dw_report.SetRedrawOn();

                     MsgBox.Show("供应商堆头/专架陈列费登记成功!");
                     break;

                case "终止陈列":
                     rr = dw_report.il_CurrentRow;
                     if (rr <= 0) return;

                     lt0 = dw_report.ExportJson(rr, rr);
                     rec = lt0.FirstOrDefault();
                     if (rec == null) return;

                     // Ending requires an assigned provider and an end date that is not already in
                     // the past.
                     if (rec.GetString("provider") == string.Empty) return;
                     if (rec.GetDateTime("enddate") < DateTime.Today) return;

                     // The previous end date is kept in olddate because the UPDATE finds the
                     // frame_fee row by that date.
                     rec["olddate"] = rec["enddate"];
                     // The proposed end is yesterday, and the user may change it in the dialog. No
                     // eFunc is attached here, so fees are not recomputed.
                     rec["enddate"] = DateTime.Today.AddDays(-1);

                     frm_edit = new w_frame_fee_set();
                     frm_edit.is_LibraryList = is_LibraryList;

                     frm_edit.dwobject = "dw_frame_fee_set";
                     frm_edit.Tag = rec;
                     if (frm_edit.ShowDialog() != DialogResult.OK) return;

                     rec = frm_edit.Tag as xdic;
                     if (rec == null) return;

                     // {0} is the shelf code, {1} the provider, {2} the old end date as
                     // yyyy-MM-dd, and {3} the new end date text.
                     ls = string.Format("update frame_fee set enddate='{3}' where code='{0}' and provider='{1}' and enddate='{2}'"
                         , SqlText(rec["code"]), SqlText(rec["provider"]), rec.GetDateTime("olddate").ToString("yyyy-MM-dd"), SqlText(rec["enddate"]));
                     if (!zg.ExecuteSQLTransaction(ls))
                     {
                         MsgBox.ShowError(zg.ErrorMessage);
                         return;
                     }

                     dw_report.SetRedrawOff();
                     // Only enddate is copied back into the grid row.
                     dw_report.UpdateFromJson(rec, "code", "enddate");
                     dw_report.SetRedrawOn();

                     MsgBox.ShowError("供应商堆头/专架陈列费终止成功!");
                     break;

                 default:
                     // Any other text, including the base class's own entries, is left to the base
                     // handler.
                     base.RightMenuClicked(sender, e);
                     break;
             }
         }

         //事件
         #region Function
         private object eFunc(object obj1, ItemChangedEventArgs e)
         {
             // The dialog calls this on every item change. It acts only on row 1 of an n_dwobject
             // and always returns null.
             Int32 rr = e.RowNumber;
             n_dwobject dwo = obj1 as n_dwobject;
             DateTime dt1 = System.DateTime.Today;
             DateTime dt2 = System.DateTime.Today;
             decimal dm1 ,dm2 = 1 ,dm3 ;

             if (dwo == null) return null;
             if (rr != 1 ) return null ;

             // Null dates default to 2000-01-01 and 2099-12-31, so a month count can still be
             // formed.
             dt1 = dwo.IsItemNull(rr,"startdate")?new DateTime(2000,1,1):dwo.GetItemDateTime(rr,"startdate");
             dt2 = dwo.IsItemNull(rr,"enddate")?new DateTime(2099,12,31):dwo.GetItemDateTime(rr,"enddate");

             // The changed value is not yet in the row, so the edited date comes from e.Data. An
             // unparsable value falls back to the same defaults, and any other column returns
             // without recalculating.
             switch (e.ColumnName)
             {
                 case "startdate":
                     if (!DateTime.TryParse(e.Data, out dt1)) dt1 = new DateTime(2000,1,1);
                     break;
                 case "enddate":
                     if (!DateTime.TryParse(e.Data, out dt2)) dt2 = new DateTime(2099,12,31);
                     break;
                 case "xxx":
                     break;
                 default:
                     return null;
             }
             // Month count uses integer arithmetic on the day after the end date: the day difference
             // adds a month only when it reaches 30. Example: the 1st to the 31st of the same month gives 1+0/30 = 1.
             DateTime dt3 = dt2.AddDays(1);
             // Start 15 Jan and end 14 Mar give dt3 15 Mar and 0*12 + 2 + 0 = 2 months. Start 1
             // Jan and end 15 Feb give dt3 16 Feb and 1 + 15/30 = 1 month, since the int division
             // truncates before conversion to decimal.
             dm2 = (dt3.Year - dt1.Year)*12 + (dt3.Month - dt1.Month) + (dt3.Day -dt1.Day)/30 ;

             dm1 = dwo.IsItemNull(rr,"price")?0:dwo.GetItemDecimal(rr,"price");
             // Price times months is rounded to a whole amount and written to both fee fields; a
             // price of 500 over 2 months gives 1000. A missing price yields 0.
             dm3 = Math.Round(dm1 * dm2,0);
             dwo.SetItemDecimal(rr,"traffic_fee",dm3);
             dwo.SetItemDecimal(rr,"sum_fee",dm3);
             

             return null;
         }

         private static string SqlText(object value)
         {
             // Null becomes an empty string. Backslashes and single quotes are doubled so the
             // value can sit inside a single-quoted SQL literal.
             return value == null ? string.Empty : value.ToString().Replace("\\", "\\\\").Replace("'", "''");
         }


         #endregion

	     #endregion
     }
}
