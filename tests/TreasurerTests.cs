// Posting (记帐) of approved bills in the posting window and its undo, on rows of prefix T86: supplier payables, client receivables, settlement posting and the refusals.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>The super user signed in, approved receiving, return and client sale bills of provider T86P, one already posted, one not approved.</summary>
    public class TreasurerFixture : IDisposable
    {
        /// <summary>
        /// Every row the fixture or a test inserts has the prefix T86 (bills, payables,
        /// receivables, price adjustments) or TS4 (the settlement), so this one script removes all
        /// of them. It also runs before the inserts, so rows left by an aborted run cannot clash on
        /// their ids.
        /// </summary>
        const string Clean = "delete from billdata_chi where id like 'T86%'; delete from billdata_fath where id like 'T86%'; delete from account_prov where voucher like 'T86%'; delete from account_client where voucher like 'T86%'; delete from adjust_fath where id like 'T86%'; delete from balance_fath where id like 'TS4%'; delete from balance_chi where id like 'TS4%';";

        public TreasurerFixture()
        {
            SignIn();
            // The query settings are replaced only when null, so settings that another test left
            // in place are kept.
            Program.QueryInfo = Program.QueryInfo ?? new xdic();
            // The bills differ where the tests need them to. T86YS02 has no verifier, so it is
            // unapproved. T86YS03 is already posted, with a payable of 6 that matches its detail
            // sum_cost. The settlement TS4JS1 pays 100 against T86YS01. Cleanup and inserts share
            // one transaction, and the assertion message is the database error.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,provider,client,operator,verifier,ver_date,treasurer,tre_date) values
                ('T86YS01','商品验收单','2001-05-01','0001','0001','000101','T86P','','admin','admin',now(),null,null),
                ('T86TH01','商品退货单','2001-05-01','0001','0001','000101','T86P','','admin','admin',now(),null,null),
                ('T86XS01','客户批发销售单','2001-05-01','0001','0001','000101','T86P','T86K','admin','admin',now(),null,null),
                ('T86YS02','商品验收单','2001-05-01','0001','0001','000101','T86P','','admin',null,null,null,null),
                ('T86YS03','商品验收单','2001-05-01','0001','0001','000101','T86P','','admin','admin',now(),'admin',now());
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T86YS01',1,'T8601',4,12,20),('T86TH01',1,'T8601',1,5,6),('T86XS01',1,'T8601',3,9,30),('T86YS02',1,'T8601',1,3,5),('T86YS03',1,'T8601',2,6,10);
                insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,occur_sum) values('100001','T86YS03','商品验收单','2001-05-01','0001','T86P',6);
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,operator,verifier,ver_date,sum_bala) values('TS4JS1','100001','厂商结算单','0001','0001','T86P','2001-05-01','admin','admin',now(),100);
                insert into balance_chi(id,voucher,occur_sum,reced_sum,resu) values('TS4JS1','T86YS01',100,100,'1');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The result is not checked, so a failed cleanup does not fail the run.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, which matters because they all
    /// share the static Program state and the same rows.
    /// </summary>
    [Collection("Program")]
    public class TreasurerTests : IClassFixture<TreasurerFixture>
    {
        /// <summary>The posting window listing the bills of T86P, and the row of bill as_id.</summary>
        static w_bill_treasurer Listed(string as_id, out int al_row)
        {
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180120");
            Assert.True(w.ue_query(new xdic("provider", "T86P"), null, true));
            // FindRow returns 0 when no row matches, so the assertion catches a bill that the
            // query left out.
            al_row = w.dw_report.FindRow("id='" + as_id + "'", 1, w.dw_report.RowCount);
            Assert.True(al_row > 0);
            return w;
        }

        /// <summary>
        /// Reads the first column of the query as text and converts it, so "12" becomes 12m.
        /// </summary>
        static decimal Sum(string as_sql) => Convert.ToDecimal(Program.zg.GetString(as_sql));

        [Fact]
        public void PostingReceivingAndReturnBillsWritesTheirSupplierPayables()
        {
            w_bill_treasurer w = Listed("T86YS01", out int ll_row);
            // Rows are ticked in the ifchoosed column, and ue_verify posts the ticked rows: here
            // the receiving bill and the return.
            Type(w.dw_report, ll_row, "ifchoosed", "1");
            Type(w.dw_report, w.dw_report.FindRow("id='T86TH01'", 1, w.dw_report.RowCount), "ifchoosed", "1");
            Assert.True(w.ue_verify());
            // Both the grid and billdata_fath hold the poster's display name, not the login admin.
            Assert.Equal("系统管理员", w.dw_report.GetItemString(ll_row, "treasurer"));
            Assert.Equal("系统管理员", Program.zg.GetString("select treasurer from billdata_fath where id='T86TH01'"));
            // The payable is the bill's detail sum_cost, 12 for the receiving bill. The return
            // posts its cost negated, so 5 becomes -5.
            Assert.Equal(12m, Sum("select occur_sum from account_prov where voucher='T86YS01' and provider='T86P'"));
            Assert.Equal(-5m, Sum("select occur_sum from account_prov where voucher='T86TH01'"));
        }

        [Fact]
        public void PostingAClientSaleWritesItsReceivableAndUndoingRemovesIt()
        {
            w_bill_treasurer w = Listed("T86XS01", out int ll_row);
            Type(w.dw_report, ll_row, "ifchoosed", "1");
            Assert.True(w.ue_verify());
            // A client sale posts its sum_sell of 30 into account_client, not its cost of 9.
            Assert.Equal(30m, Sum("select occur_sum from account_client where voucher='T86XS01' and client='T86K'"));
            // Undo in this window acts on the selected row, not on a ticked one.
            w.dw_report.SelectRow(ll_row, true);
            Assert.True(w.ue_cancel());
            Assert.Equal("0", Program.zg.GetString("select count(*) from account_client where voucher='T86XS01'"));
        }

        [Fact]
        public void UndoingAPostingClearsThePosterAndItsPayable()
        {
            // T86YS03 comes from the fixture already posted, with its payable of 6.
            w_bill_treasurer w = Listed("T86YS03", out int ll_row);
            w.dw_report.SelectRow(ll_row, true);
            Assert.True(w.ue_cancel());
            Assert.Equal(string.Empty, w.dw_report.GetItemString(ll_row, "treasurer"));
            Assert.Equal("0", Program.zg.GetString("select count(*) from billdata_fath where id='T86YS03' and ifnull(treasurer,'')<>''"));
            // Undo deletes the payable row rather than writing an offsetting one.
            Assert.Equal("0", Program.zg.GetString("select count(*) from account_prov where voucher='T86YS03'"));
        }

        [Fact]
        public void PostingIsRefusedForAnUnapprovedBillAndUndoForAPaidOne()
        {
            // The stored procedure is called directly. T86YS02 has no verifier, so posting fails
            // and the message names the bill as unapproved.
            Assert.False(Program.zg.ExecuteProc("execute up_accept_treasurer '100001','T86YS02','admin'"));
            Assert.Contains("未审核", Program.zg.ErrorMessage);
            // Marks the bill posted and gives it a payable whose sum_paid equals its occur_sum, 3
            // of 3, so the bill counts as settled.
            Assert.True(Program.zg.ExecuteSQLTransaction("update billdata_fath set treasurer='admin' where id='T86YS02'; insert into account_prov(corpid,voucher,provider,occur_sum,sum_paid) values('100001','T86YS02','T86P',3,3);"), Program.zg.ErrorMessage);
            Assert.False(Program.zg.ExecuteProc("execute up_accept_deltreasurer '100001','T86YS02','admin'"));
            Assert.Contains("已经结算", Program.zg.ErrorMessage);
            // The refused undo leaves the poster in place, still the raw login written above.
            Assert.Equal("admin", Program.zg.GetString("select treasurer from billdata_fath where id='T86YS02'"));
        }

        [Fact]
        public void PostingAnApprovedBillFromItsWindowMarksItAndAnUnapprovedOneIsRefused()
        {
            // The SQL given to Open adds two price-change bills: T86TJ01 is approved, and T86TJ02
            // has an empty verifier and no approval date.
            w_bill_msadjust w = Open<w_bill_msadjust>("APP_090101", "T86TJ01", @"insert into adjust_fath(id,corpid,organ_code,organ,bill_type,operator,verifier,ver_date) values
                ('T86TJ01','100001','0001','0001','商品售价变更单','admin','admin',now()),('T86TJ02','100001','0001','0001','商品售价变更单','admin','',null);");
            Assert.True(w.ue_treasurer(""));
            Assert.Equal("系统管理员", Program.zg.GetString("select treasurer from adjust_fath where id='T86TJ01'"));
            Assert.True(w.ue_query(new xdic("id", "T86TJ02"), null, true));
            // Posting the unapproved bill returns false and writes no poster.
            Assert.False(w.ue_treasurer(""));
            Assert.Equal("0", Program.zg.GetString("select count(*) from adjust_fath where id='T86TJ02' and ifnull(treasurer,'')<>''"));
            w.Close();
        }

        [Fact]
        public void RollbackWindowCancelsTheTickedPostedBillsForTheSuperUser()
        {
            // A posted bill with a payable of 7, added in this test only.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,provider,client,operator,verifier,ver_date,treasurer,tre_date) values('T86YS04','商品验收单','2001-05-01','0001','0001','000101','T86P','','admin','admin',now(),'admin',now());
                insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,occur_sum) values('100001','T86YS04','商品验收单','2001-05-01','0001','T86P',7);"), Program.zg.ErrorMessage);
            // A different menu code opens the rollback subclass of the posting window, which the
            // next line checks.
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180123");
            Assert.IsType<w_bill_treasurer_rollback>(w);
            Assert.True(w.ue_query(new xdic("provider", "T86P"), null, true));
            int li_row = w.dw_report.FindRow("id='T86YS04'", 1, w.dw_report.RowCount);
            // Unlike undo in the posting window, the rollback window cancels the ticked rows
            // rather than the selected one.
            Type(w.dw_report, li_row, "ifchoosed", "1");
            Assert.True(w.ue_cancel());
            Assert.Equal(string.Empty, w.dw_report.GetItemString(li_row, "treasurer"));
            Assert.Equal("0", Program.zg.GetString("select count(*) from account_prov where voucher='T86YS04'"));
        }

        [Fact]
        public void BatchPostingListsTheBillsOfTheSuppliersNamedAndPostsTheTickedOnes()
        {
            // A return of a second supplier, T86Q, with a cost of 4.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,provider,operator,verifier,ver_date) values('T86TH05','商品退货单','2001-05-01','0001','0001','000101','T86Q','admin','admin',now());
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T86TH05',1,'T8601',1,4,6);"), Program.zg.ErrorMessage);
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180124");
            // Providers are given as a comma-separated list. T86Z has no bills and T86P is not
            // named, so only T86TH05 is listed.
            Assert.True(w.ue_query(new xdic("provider", "T86Q,T86Z"), null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            Type(w.dw_report, 1, "ifchoosed", "1");
            Assert.True(w.ue_verify());
            // The return posts its cost negated, so 4 becomes -4 under T86Q.
            Assert.Equal(-4m, Sum("select occur_sum from account_prov where voucher='T86TH05' and provider='T86Q'"));
        }

        [Fact]
        public void ApprovalAndPostingListTakesTheApprovalDatesTypedInItsQueryWindow()
        {
            // This bill is approved on 2001-05-02, while the fixture bills are approved at now().
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,provider,operator,verifier,ver_date) values('T86YS05','商品验收单','2001-05-01','0001','0001','000101','T86P','admin','admin','2001-05-02');"), Program.zg.ErrorMessage);
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180121");
            string ls_today = DateTime.Today.ToString("yyyy-MM-dd");
            // The business dates span May 2001 and hold both bills, so the approval range of today
            // alone keeps T86YS01 and drops T86YS05.
            Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 5, 1), "enddate", new DateTime(2001, 5, 31), "provider", "T86P", "ver_date1", ls_today, "ver_date2", ls_today)));
            Assert.True(w.dw_report.FindRow("id='T86YS01'", 1, w.dw_report.RowCount) > 0);
            Assert.Equal(0, w.dw_report.FindRow("id='T86YS05'", 1, w.dw_report.RowCount));
            w.Close();
        }

        [Fact]
        public void ApprovalAndPostingListsKeepTheBillsWhoseNumberOrVerifierIsTyped()
        {
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180121");
            // Typing a bill number narrows the T86P bills to that one bill.
            Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 5, 1), "enddate", new DateTime(2001, 5, 31), "provider", "T86P", "id", "T86TH01")));
            Assert.Equal(new[] { "T86TH01" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "id")));
            w.Close();
            w = Open<w_bill_treasurer>("APP_180120"); // 票据记帐's query window offers 制单人 and 审核人 too
            Assert.True(QueryInDialog(w, new xdic("busdate1", new DateTime(2001, 5, 1), "busdate2", new DateTime(2001, 5, 31), "provider", "T86P", "verifier", "admin")));
            Assert.NotEqual(0, w.dw_report.RowCount);
            // No bill has the verifier T86X, so the list comes back empty.
            Assert.True(QueryInDialog(w, new xdic("verifier", "T86X")));
            Assert.Equal(0, w.dw_report.RowCount);
            w.Close();
        }

        [Fact]
        public void SettlementPostingWindowPostsAnApprovedSettlementAndTheSuperUserTakesItBack()
        {
            w_bill_balance_treasurer w = Open<w_bill_balance_treasurer>("APP_180104");
            Assert.True(w.ue_query(new xdic("id", "TS4JS1"), null, true));
            Assert.False(w.ib_verify);
            // The detail grid lists the bill that the settlement pays, T86YS01.
            Assert.Equal("T86YS01", w.dw_2.GetItemString(1, "voucher"));
            Assert.True(w.ue_verify());
            Assert.Equal("系统管理员", Program.zg.GetString("select treasurer from balance_fath where id='TS4JS1'"));
            // ue_cancel asks for confirmation in a modal message box. This handler runs on
            // Application.Idle while that box's loop waits, and sets Yes on every visible form
            // whose type name contains MessageBox, which closes it. The forms are copied with
            // ToList first, because closing one changes OpenForms.
            EventHandler yes = (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name.Contains("MessageBox")).ToList()) box.DialogResult = DialogResult.Yes; };
            Application.Idle += yes;
            // The handler is removed in finally, so no later test has its boxes answered for it.
            try { Assert.True(w.ue_cancel()); }
            finally { Application.Idle -= yes; }
            // Taking back the posting clears treasurer, which reads as '-' when null, and keeps
            // the approval by admin.
            Assert.Equal("-|admin", Program.zg.GetString("select concat(ifnull(treasurer,'-'),'|',verifier) from balance_fath where id='TS4JS1'"));
            w.Close();
        }
    }
}
