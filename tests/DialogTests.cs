// The shared dialogs through the windows that open them: send-apply bill and its chooser, stocktake with its costing dialog, cash-fee payment, filter, seller chooser, client price tree, drop-down cache file, send-apply processing.
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and the rows of department TD9D, goods TD901/TD902, clients, sellers and fees.</summary>
    public class DialogFixture : IDisposable
    {
        /// <summary>
        /// Billdata_fath and work_fath are cleaned by remark, so only bills that carry a TD9 remark
        /// are removed here. The other rows go by the TD9 code prefix, department TD9D or provider
        /// TD9P. The constructor runs this before its inserts, so rows left by an aborted run
        /// cannot collide with them.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'TD9%'; delete from billdata_chi where code like 'TD9%'; delete from billdata_fath where remark like 'TD9%';
            delete from adjust_fath where id like 'TD9%'; delete from adjust_chi where id like 'TD9%'; delete from sell_waste_day where code like 'TD9%';
            delete from check_balance where depart='TD9D'; delete from account where depart='TD9D'; delete from cur_stock where depart='TD9D'; delete from vip_integral_set where sort like 'TD9%';
            delete from account_fee where acckd like 'TD9%'; delete from fee_chi where provider='TD9P'; delete from fee_fath where provider='TD9P';
            delete from batch_client where code like 'TD9%'; delete from client_comm where client like 'TD9%';
            delete from seller where code like 'TD9%'; delete from work_chi where code like 'TD9%'; delete from work_fath where remark='TD9考勤'; delete from sendapply_info where id like 'TD9%';";

        public DialogFixture()
        {
            SignIn();
            // Keeps any FilterInfo already set and only creates one when it is null, so the filter
            // test can read its entry.
            Program.FilterInfo = Program.FilterInfo ?? new xdic();
            // Worked numbers used below: TD901 has cur_stock 9 at cost 36, TD902 has 5 at 30, the
            // TD9D counts are 12 and 4, and TD901 has two receipts of 10, at 45 on 2001-04-01 and
            // at 50 on 2001-06-01.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,nature,price,costprice) values('TD901','测试鲜奶','6900000097911','单品',6,4),('TD902','测试酸奶','6900000097928','单品',8,5);
                insert into sell_waste_day(selldate,type,depart,code,amount) values(now(),'单品销售','000101','TD901',3),(now(),'退货','000101','TD901',-1);
                insert into adjust_fath(id,corpid,organ_code,bill_type,busdate,verifier,remark) values('TD9KJ01','100001','0001','生鲜快捷补货商品设置',curdate(),'admin','TD9早班补货');
                insert into adjust_chi(id,code,tick) values('TD9KJ01','TD902',1);
                insert into check_balance(busdate,organ,depart,code,provider,stock_amou,check_amou,dif_amou) values('2001-05-01','0001','TD9D','TD901','TD9P',10,12,2),('2001-05-01','0001','TD9D','TD902','TD9P',5,4,-1);
                insert into vip_integral_set(organ,sort,integral_line,integral) values('0001','TD9A',10,1),('0001','TD9B',20,2),('0002','TD9A',5,1);
                insert into account_fee(acckd,id,provider,contractid,organ,feecode,money) values('TD9K1','TD9FY01','TD9P','TD9HT','0001','01',100),('TD9K2','TD9FY01','TD9P','TD9HT','0001','02',50),('TD9K3','TD9FY02','TD9Q','TD9HT','0001','01',70);
                insert into batch_client(code,name) values('TD91','测试客户'),('TD92','另一客户'),('TD9101','测试客户分店');
                insert into client_comm(client,code,price) values('TD91','TD901',5.5),('TD92','TD901',5.8),('TD92','TD902',7.5),('TD9101','TD902',7);
                insert into seller(code,name,organ) values('TD911','测试营业员甲','0001'),('TD912','测试营业员乙','0001');
                insert into sendapply_info(id,organ,code,busdate,amount,state) values('TD9SQ1','0001','TD901',curdate(),5,1),('TD9SQ1','0001','TD902',curdate(),3,1),('TD9SQ2','0001','TD902',curdate(),4,0),('TD9SQ3','0001','TD901',date_add(curdate(),interval -30 day),9,1);
                insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','TD9D','TD901',9,36),('0001','TD9D','TD902',5,30);
                insert into account(busdate,organ,depart,resume,billid,code,amount,sum_cost) values('2001-04-01','0001','TD9D','进货','TD9YS01','TD901',10,45),('2001-06-01','0001','TD9D','进货','TD9YS02','TD901',10,50);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Dispose runs only Clean, which removes the seeded rows together with the bills the tests
        /// saved under TD9 remarks.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Tests in the "Program" collection run one at a time, since they share Program's static state
    /// and the same database rows.
    /// </summary>
    [Collection("Program")]
    public class DialogTests : IClassFixture<DialogFixture>
    {
        [Fact]
        public void SendApplyBillIsCreatedFilledFromTheQuickRestockChooserSavedVerifiedAndReopened()
        {
            w_bill_sendapply w = Open<w_bill_sendapply>("APP_150106");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01YH", ls_id);
            Type(w.dw_2, 1, "code", "TD901");
            // The expected 2 equals the net of the seeded sell_waste_day rows for TD901: 3 sold
            // and -1 returned.
            Assert.Equal(2m, w.dw_2.GetItemDecimal(1, "min_stock"));
            Type(w.dw_2, 1, "amount", "5");

            // The first lambda answers the chooser once it opens, selecting adjust bill TD9KJ01,
            // and the second lambda opens it from the 快捷补货 menu item.
            WithDialog<w_data_choose>(d => { d.dw_1.ScrollToRow(d.dw_1.FindRow("id='TD9KJ01'", 1, d.dw_1.RowCount)); d.DialogResult = DialogResult.OK; },
                () => w.RightMenuClicked(new Button { Text = "快捷补货" }, EventArgs.Empty));
            // TD9KJ01 holds only TD902, so exactly one row is appended after the typed TD901.
            Assert.Equal(2, w.dw_2.RowCount);
            Assert.Equal("TD902", w.dw_2.GetItemString(2, "code"));
            Type(w.dw_2, 2, "amount", "4");
            Type(w.dw_1, 1, "remark", "TD9要货");
            Assert.True(w.ue_save());
            // 5 typed for TD901 plus 4 for TD902 gives 9.
            Assert.Equal("9.000", Get("select sum(amount) from billdata_chi where id='" + ls_id + "'"));

            Assert.True(w.ue_verify());
            // The verifier is stored as the signed-in super user's name, not as its code.
            Assert.Equal("系统管理员", Get("select verifier from billdata_fath where id='" + ls_id + "'"));
            // Reopening by bill id shows both lines came back from the database.
            w_bill_sendapply w2 = Reopened<w_bill_sendapply>("APP_150106", ls_id);
            Assert.Equal(2, w2.dw_2.RowCount);
            w.Close();
            w2.Close();
        }

        [Fact]
        public void QuickRestockAddsNoGoodsTheSavedRequestAlreadyHolds()
        {
            w_bill_sendapply w = Open<w_bill_sendapply>("APP_150106");
            Assert.True(w.ue_addtive());
            Type(w.dw_2, 1, "code", "TD902");
            Type(w.dw_2, 1, "amount", "3");
            Assert.True(w.ue_save());
            WithDialog<w_data_choose>(d => { d.dw_1.ScrollToRow(d.dw_1.FindRow("id='TD9KJ01'", 1, d.dw_1.RowCount)); d.DialogResult = DialogResult.OK; },
                () => w.RightMenuClicked(new Button { Text = "快捷补货" }, EventArgs.Empty));
            Assert.Equal(1, Enumerable.Range(1, w.dw_2.RowCount).Count(i => w.dw_2.GetItemString(i, "code") == "TD902"));
            Assert.True(w.ue_save());
            w.Close();
            // The bill has no TD9 remark, so the fixture's Clean would not remove it and it is
            // deleted here.
            Program.zg.ExecuteSQLTransaction("delete from billdata_fath where id='" + w.is_billid + "'");
        }

        [Fact]
        public void StocktakeHeldByAnotherUserIsNotLeftLockedByAFailedRefreshNorShownCostedByAFailedSurplusCosting()
        {
            w_check_acc w = Open<w_check_acc>("APP_160161");
            Assert.True(w.ue_query(new xdic("depart", "TD9D"), null, true));
            // The global lock wait timeout is saved here so that finally can restore it.
            string ls_wait = Get("select @@global.innodb_lock_wait_timeout");
            TextWriter lw_out = Console.Out;
            StringWriter lw_log = new StringWriter();
            // A second connection is a separate session, so its row locks block the window's own
            // statements.
            using (OdbcConnection lcn_other = new OdbcConnection(((SQLDbConnection)Program.zg).ConnectionString)) // another user's open work holds the count's rows
            {
                lcn_other.Open();
                OdbcTransaction ltr = lcn_other.BeginTransaction();
                // FOR UPDATE locks the TD9D count rows until the rollback in finally.
                new OdbcCommand("select * from check_balance where depart='TD9D' for update", lcn_other, ltr).ExecuteNonQuery();
                // With a one-second InnoDB lock wait, the blocked refresh and costing fail quickly
                // rather than waiting out the usual timeout.
                Assert.True(Program.zg.ExecuteSQL("set global innodb_lock_wait_timeout=1"), Program.zg.ErrorMessage);
                try
                {
                    // Every dialog that opens reaches this handler; only the one titled 询问 is
                    // answered, with Yes.
                    WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => w.RightMenuClicked(new Button { Tag = "扎帐刷新" }, EventArgs.Empty));
                    Type(w.dw_report, w.dw_report.FindRow("depart='TD9D'", 1, w.dw_report.RowCount), "ifchoosed", "1");
                    // Console output from the surplus costing is captured here so its error and
                    // success messages can be checked after the locks are released.
                    Console.SetOut(lw_log);
                    WithDialog<w_check_process>(d => d.DialogResult = DialogResult.OK, () => w.RightMenuClicked(new Button { Tag = "盘盈成本处理" }, EventArgs.Empty));
                }
                finally { Console.SetOut(lw_out); Program.zg.ExecuteSQL("set global innodb_lock_wait_timeout=" + ls_wait); ltr.Rollback(); }
            }
            // An empty sys_lock shows the failed refresh released its lock.
            Assert.Equal("0", Get("select count(*) from sys_lock"));
            Assert.Contains("[错误]", lw_log.ToString());
            // A costing that failed on the locked rows must not also report success.
            Assert.DoesNotContain("盘盈商品进价处理成功", lw_log.ToString());
            w.Close();
        }

        [Fact]
        public void StocktakeIsRefreshedItsSurplusCostedByTheMethodChosenInTheProcessDialogAndPosted()
        {
            w_check_acc w = Open<w_check_acc>("APP_160161");
            Assert.True(w.ue_query(new xdic("depart", "TD9D"), null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => w.RightMenuClicked(new Button { Tag = "扎帐刷新" }, EventArgs.Empty));
            // The refresh takes stock_amou from cur_stock, 9, so the difference becomes the count
            // 12 minus 9 = 3.
            Assert.Equal("9.000:3.000", Get("select concat(stock_amou,':',dif_amou) from check_balance where depart='TD9D' and code='TD901'"));
            Type(w.dw_report, w.dw_report.FindRow("depart='TD9D'", 1, w.dw_report.RowCount), "ifchoosed", "1");
            // Cancelling the process dialog must leave the surplus uncosted.
            WithDialog<w_check_process>(d => d.DialogResult = DialogResult.Cancel, () => w.RightMenuClicked(new Button { Tag = "盘盈成本处理" }, EventArgs.Empty));
            Assert.Equal("0.00", Get("select dif_cost from check_balance where depart='TD9D' and code='TD901'"));

            WithDialog<w_check_process>(d => d.DialogResult = DialogResult.OK, () => w.RightMenuClicked(new Button { Tag = "盘盈成本处理" }, EventArgs.Empty));
            // 4.5 matches the 2001-04-01 receipt, 45 for 10, the only seeded receipt dated before
            // the 2001-05-01 count.
            Assert.Equal("4.5000", Get("select costprice from check_balance where depart='TD9D' and code='TD901'"));
            Type(w.dw_report, w.dw_report.FindRow("depart='TD9D'", 1, w.dw_report.RowCount), "ifchoosed", "1");
            // The costing method is picked by the radio button whose Tag is "2".
            WithDialog<w_check_process>(d => { d.methods.Controls.OfType<RadioButton>().Single(r => (string)r.Tag == "2").Checked = true; d.DialogResult = DialogResult.OK; },
                () => w.RightMenuClicked(new Button { Tag = "盘盈成本处理" }, EventArgs.Empty));
            // 12 is the surplus 3 times 4, which is TD901's cur_stock cost 36 divided by 9.
            Assert.Equal("12.00", Get("select dif_cost from check_balance where depart='TD9D' and code='TD901'"));
            // TD902 counts 4 against 5 in stock, a shortage, so surplus costing leaves its
            // costprice at 0.
            Assert.Equal("0.0000", Get("select costprice from check_balance where depart='TD9D' and code='TD902'"));

            int li_rows = w.dw_report.RowCount;
            Type(w.dw_report, w.dw_report.FindRow("depart='TD9D'", 1, li_rows), "ifchoosed", "1");
            WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => w.RightMenuClicked(new Button { Tag = "盘点入帐" }, EventArgs.Empty));
            // Posting removes the chosen row from the report.
            Assert.Equal(li_rows - 1, w.dw_report.RowCount);
            Assert.Equal("12.00", Get("select sum_cost from account where depart='TD9D' and resume='盘盈' and code='TD901'"));
            // The shortage of 1 is posted at -6, TD902's cur_stock cost 30 divided by 5.
            Assert.Equal("-6.00", Get("select sum_cost from account where depart='TD9D' and resume='盘亏' and code='TD902'"));
            // After posting, stock equals the counts: 12 + 4 = 16.
            Assert.Equal("16.000", Get("select sum(amount) from cur_stock where depart='TD9D'"));
            w.Close();
        }

        [Fact]
        public void SurplusReportReadsTheDropDownOfItsGroupingFromTheCacheFileAndSumsByTheGrouping()
        {
            // The window reads the supplier list from this directory under ApplicationPath\temp,
            // one file per drop-down name.
            string ls_dir = NoName.ApplicationPath + "\\temp\\100001_d_dddw_data";
            System.IO.Directory.CreateDirectory(ls_dir);
            // Each line is a code and a name separated by a tab.
            System.IO.File.WriteAllText(ls_dir + "\\d_dddw_provider.txt", "TD9P\t测试盘点供应商\r\nTD9Q\t另一供应商\r\n");
            w_repo_check_pdss w = null;
            // The file is deleted as soon as ModifyChildStyle returns, so the list must already
            // have been read from it during that call.
            try { w = Open<w_repo_check_pdss>("APP_160162"); w.ModifyChildStyle("供应商"); }
            finally { System.IO.File.Delete(ls_dir + "\\d_dddw_provider.txt"); } // the test's own cache: other windows read the suppliers of the database
            // Both rows come from the cache file, in file order.
            Assert.Equal(2, w.dw_report.GetChild("item").RowCount);
            Assert.Equal("另一供应商", w.dw_report.GetChild("item").GetItemString(2, "name"));
            w.radio_CheckedChanged("部门", EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("depart", "TD9D"), null, true));
            // Grouped by department, the two TD9D counts sum into one row: 12 + 4 = 16.
            Assert.Equal("TD9D", w.dw_report.GetItemString(1, "item"));
            Assert.Equal(16m, w.dw_report.GetItemDecimal(1, "check_amou"));
            w.Close();
        }

        /// <summary>The text box of a column's condition in the filter dialog.</summary>
        static Control Condition(w_basic_filter d, string as_column)
        {
            // First throws if no label in the panel carries the column's DataWindowColumn as its
            // Tag.
            int li_label = d.conditions.Controls.IndexOf(d.conditions.Controls.Cast<Control>().First(c => (c.Tag as DataWindowColumn)?.ColumnName == as_column));
            // The text box is taken as the control two positions after its label, so this relies
            // on the dialog's control order.
            return d.conditions.Controls[li_label + 2];
        }

        [Fact]
        public void FilterDialogFiltersTheRulesAndShowsTheConditionsAgainUntilCancelled()
        {
            w_vip_integral_set w = Open<w_vip_integral_set>("APP_170161");
            WithDialog<w_basic_filter>(d => { Condition(d, "sort").Text = "TD9A"; Condition(d, "integral_line").Text = "10"; d.DialogResult = DialogResult.OK; }, () => Assert.True(w.ue_filter()));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("0001", w.dw_report.GetItemString(1, "organ"));

            string ls_shown = null;
            // Reopening the dialog shows the previous condition again, which is read before
            // cancelling.
            WithDialog<w_basic_filter>(d => { ls_shown = Condition(d, "sort").Text; d.DialogResult = DialogResult.Cancel; }, () => Assert.False(w.ue_filter()));
            Assert.Equal("TD9A", ls_shown);
            // After the cancel, the window's entry in FilterInfo is empty.
            Assert.Equal(string.Empty, Program.FilterInfo.GetString("w_vip_integral_set"));
            w.Close();
        }

        [Fact]
        public void CashFeePaymentTakesTheTickedFeesOfItsProviderAndVerifyingMarksThemPaid()
        {
            w_bill_cashfee_pay w = Open<w_bill_cashfee_pay>("APP_180161");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "provider", "TD9P");
            Type(w.dw_1, 1, "contractid", "TD9HT");
            WithDialog<w_bill_cashfee_pay_batch>(d =>
            {
                // Find with true searches nested containers, since the grids are not direct
                // children of the dialog.
                n_dwobject ldw_fees = (n_dwobject)d.Controls.Find("dw_2", true)[0];
                for (int i = 1; i <= ldw_fees.RowCount; i++) Type(ldw_fees, i, "ifchoosed", "1");
                ((Button)d.Controls.Find("cmbEnter", true)[0]).PerformClick();
            }, () => w.RightMenuClicked("检索费用单", null));
            // Only TD9K1 and TD9K2 belong to TD9P; TD9K3 is TD9Q's and must not be taken.
            Assert.Equal(2, w.dw_2.RowCount);
            Assert.True(w.ue_save());
            // 100 + 50 from the two chosen fees.
            Assert.Equal("150.00", Get("select sum(money) from fee_chi where id='" + ls_id + "'"));
            Assert.True(w.ue_verify());
            // Verifying writes the bill id as payid on both TD9P fees, listed here in acckd order.
            Assert.Equal(ls_id + "," + ls_id, Get("select group_concat(payid order by acckd) from account_fee where provider='TD9P'"));
            Assert.Equal(string.Empty, Get("select payid from account_fee where acckd='TD9K3'"));
            w.Close();
        }

        [Fact]
        public void CashFeeChooserRetrievedAgainForAProviderWithNoFeesListsNone()
        {
            w_bill_cashfee_pay w = Open<w_bill_cashfee_pay>("APP_180161");
            Assert.True(w.ue_addtive());
            string ls_listed = string.Empty;
            WithDialog<w_bill_cashfee_pay_batch>(d =>
            {
                n_dwobject ldw_cond = (n_dwobject)d.Controls.Find("dw_1", true)[0], ldw_fees = (n_dwobject)d.Controls.Find("dw_2", true)[0];
                // Reset on each call of the handler so only one pass is recorded.
                ls_listed = string.Empty;
                foreach (string ls_provider in new[] { "TD9Q", "TD9Z" })
                {
                    Type(ldw_cond, 1, "provider", ls_provider);
                    ((Button)d.Controls.Find("cmbRetrieve", true)[0]).PerformClick();
                    // TD9Q has one fee, and retrieving TD9Z must empty the list rather than keep
                    // TD9Q's row.
                    ls_listed += ls_provider + ":" + ldw_fees.RowCount + " ";
                }
                d.DialogResult = DialogResult.Cancel;
            }, () => w.RightMenuClicked("检索费用单", EventArgs.Empty));
            Assert.Equal("TD9Q:1 TD9Z:0 ", ls_listed);
            CloseUnsaved(w);
        }

        [Fact]
        public void ClientPriceReportListsTheClientsImportedIntoItsTreeAndShowsThePricesOfTheChosenOne()
        {
            w_repo_clientprice w = Open<w_repo_clientprice>("APP_130212");
            Assert.Equal("所有客户", w.dw_tree.GetItemString(1, "code"));
            Assert.True(w.dw_tree.FindRow("code='TD91'", 1, w.dw_tree.RowCount) > 0);
            // FindRow returns 0 when no row matches, so TD9101 must not be listed in the tree.
            Assert.Equal(0, w.dw_tree.FindRow("code='TD9101'", 1, w.dw_tree.RowCount));
            Assert.True(w.ue_query(new xdic("code", "TD901"), null, true));
            // Moving focus to TD92 shows TD92's price for TD901, 5.8, not TD91's 5.5.
            w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("code='TD92'", 1, w.dw_tree.RowCount)));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal(5.8m, w.dw_report.GetItemDecimal(1, "client_price"));
            w.Close();
        }

        [Fact]
        public void AttendanceBillTakesTheSellerChosenAmongSeveralMatchesAndIsSavedAndVerified()
        {
            w_bill_work w = Open<w_bill_work>("APP_190210");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Typing TD91 matches sellers TD911 and TD912; the chooser's second row, TD912, is
            // taken.
            WithDialog<w_basic_single_choose>(d => { ((n_dwobject)d.Controls.Find("dw_1", true)[0]).ScrollToRow(2); d.DialogResult = DialogResult.OK; },
                () => Type(w.dw_2, 1, "code", "TD91"));
            Assert.Equal("TD912", w.dw_2.GetItemString(1, "code"));
            // TD99 matches no seller, so the row keeps TD912.
            Type(w.dw_2, 1, "code", "TD99");
            Assert.Equal("TD912", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "days", "26");
            Type(w.dw_1, 1, "remark", "TD9考勤");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("26.0", Get("select days from work_chi where id='" + ls_id + "' and code='TD912'"));
            Assert.Equal("系统管理员", Get("select verifier from work_fath where id='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void SendApplyProcessingListsTheStoresWithPendingRequestsOfTheLastWeek()
        {
            w_sendapply_process w = Open<w_sendapply_process>("APP_150110");
            int li_row = w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount);
            Assert.True(li_row > 0);
            // Only TD9SQ1 counts for organ 0001: TD9SQ2 has state 0 and TD9SQ3 is 30 days old,
            // giving 2 goods and 5 + 3 = 8.
            Assert.Equal(2m, w.dw_1.GetItemDecimal(li_row, "comnum"));
            Assert.Equal(8m, w.dw_1.GetItemDecimal(li_row, "amount"));
            Assert.Equal("[0001]" + Program.OrganInfo.GetString("name"), w.dw_1.GetItemString(li_row, "orgname"));
            w.Close();
        }

        [Fact]
        public void PayRecordImportReadsTheSheetIntoItsGridAndHandsBackTheRowsConfirmed()
        {
            string ls_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pay_record_import.xlsx");
            var spc = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            string[,] cells = { { "供应商", "结算单", "银行帐号", "备注" }, { "TD9P", "TD9JS01", "6222001", "x" }, { "TD9Q", "TD9JS02", "6222002", "y" } };
            // One header row and two data rows, written into the first worksheet.
            for (int r = 0; r < 3; r++) for (int c = 0; c < 4; c++) spc.Document.Worksheets[0][r, c].Value = cells[r, c];
            spc.SaveDocument(ls_file);
            // Tag carries the file path in, and after OK it holds the imported rows.
            w_commodity_import w = new w_commodity_import("dw_pay_record_list") { Tag = ls_file };
            bool lb_clicked = false;
            // Runs whenever the modal loop goes idle: it answers any message box with Yes, and
            // otherwise clicks 导入 once, because the assignment inside the condition sets
            // lb_clicked on the first click.
            EventHandler answer = (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name.Contains("MessageBox"));
                if (box != null) box.DialogResult = DialogResult.Yes;
                else if (w.Visible && !lb_clicked && (lb_clicked = true)) w.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).First(b => b.Text == "导入").PerformClick();
            };
            // The handler is removed in finally so it cannot act on later tests' windows.
            Application.Idle += answer;
            try { Assert.Equal(DialogResult.OK, w.ShowDialog()); }
            finally { Application.Idle -= answer; }
            // Rows are zero-based here, so rows[1] is the sheet's TD9Q line.
            var rows = (System.Collections.Generic.List<xdic>)w.Tag;
            Assert.Equal("TD9Q:TD9JS02:6222002", rows[1].GetString("provider") + ":" + rows[1].GetString("balaid") + ":" + rows[1].GetString("pay_account"));
            // The first row's remark comes back empty even though the sheet holds x.
            Assert.Equal(string.Empty, rows[0].GetString("remark"));
        }
    }
}
