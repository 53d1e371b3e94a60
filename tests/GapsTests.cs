// Treasurer list, send-apply requests turned into orders and shop-sell bills generated, behind the licence check on rows of prefix T88.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and a verified bill, a store request and a consignment sale of provider T88P.</summary>
    public class GapsFixture : IDisposable
    {
        /// <summary>
        /// Removes every row the fixture or the tests create for the T88 prefix and provider T88P.
        /// The order matters: the first delete finds the order heads through billdata_chi.acceptid
        /// before the next statement deletes those child lines, and shopsell_chi is cleared through
        /// shopsell_fath before the heads go.
        /// </summary>
        const string Clean = @"delete from billdata_fath where id in (select id from billdata_chi where acceptid like 'T88%'); delete from billdata_chi where acceptid like 'T88%' or id like 'T88%';
            delete from billdata_fath where id like 'T88%'; delete from sendapply_info where id like 'T88%'; delete from commodity where code like 'T88%'; delete from account where provider='T88P';
            delete from shopsell_chi where id in (select id from shopsell_fath where provider='T88P'); delete from shopsell_fath where provider='T88P';";

        /// <summary>
        /// Runs Clean before inserting, inside one transaction, so rows left by an earlier run
        /// cannot turn the single-row assertions into duplicates.
        /// </summary>
        public GapsFixture()
        {
            SignIn();
            // Keeps any QueryInfo already set and creates an empty one only when none exists.
            Program.QueryInfo = Program.QueryInfo ?? new xdic();
            // The 商品验收单 is verified but has no treasurer, so the unposted treasurer list should
            // show it. The 门店要货申请单 asks for 6 units of T8801, whose cost price is 3. The two 联营
            // sales are dated yesterday, so a yesterday-to-today range covers both.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,sort,spec,unit,provider,price,costprice,rate) values('T8801','测试酸奶','01','1L','盒','T88P',5,3,20);
                insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,provider,operator,verifier) values('T88YS01','商品验收单','2001-05-01','0001','0001','000101','T88P','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T88YS01',1,'T8801',4,12,20);
                insert into billdata_fath(id,bill_type,busdate,organ,organ_code,import,operator,verifier,treasurer,tre_date) values('T88YH01','门店要货申请单',curdate(),'0001','0001','000101','admin','admin','admin',now());
                insert into billdata_chi(id,nd,code,amount) values('T88YH01',1,'T8801',6);
                insert into account(busdate,organ,depart,resume,billid,code,provider,contractid,jyfs,amount,sum_cost,sum_price) values(curdate()-interval 1 day,'0001','000101','销售','T88XS01','T8801','T88P','T88C','联营',2,8,10),(curdate()-interval 1 day,'0001','000101','销售','T88XS02','T8801','T88P','T88C','联营',1,4,5);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Runs only the clean-up script; its result is not checked.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Tests in the "Program" collection run one at a time, not in parallel with each other.
    /// </summary>
    [Collection("Program")]
    public class GapsTests : IClassFixture<GapsFixture>
    {
        /// <summary>Runs the action while the first dialog it shows gets handled, then confirmed.</summary>
        static void WithDialog<T>(Func<T> ashow, Func<Form, bool> afill) where T : Form
        {
            // Application.Idle fires whenever the message loop goes idle, and a modal dialog runs
            // its own loop, so this handler runs while the dialog waits for input.
            EventHandler fill = (s, e) =>
            {
                // Takes the first visible modal form, which is the dialog opened by the action.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                // Setting DialogResult closes the modal form. If afill returns false, the dialog
                // stays open and the handler tries again on the next idle.
                if (dialog != null && afill(dialog)) dialog.DialogResult = DialogResult.OK;
            };
            // The handler is removed in finally, so a later test's dialogs are not filled by this
            // one even if the action throws.
            Application.Idle += fill;
            try { ashow(); }
            finally { Application.Idle -= fill; }
        }

        [Fact]
        public void TreasurerListShowsTheVerifiedBillOfItsProviderUnposted()
        {
            // Opens the window by its menu code.
            w_bill_treasurer w = Open<w_bill_treasurer>("APP_180120");
            // Passes a checked button whose Tag is 未记帐, as a click on that radio would, so the
            // query lists unposted bills.
            w.radio_CheckedChanged(new RadioButton { Tag = "未记帐", Checked = true }, EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("provider", "T88P"), null, true));
            // Only T88YS01 belongs to T88P; the store request has no provider.
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("T88YS01", w.dw_report.GetItemString(1, "id"));
            // The 20 is the sum_sell of the acceptance bill's single line.
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_price"));
        }

        [Fact]
        public void SendApplyRequestTurnsIntoAnOrderOfItsGoodsProvider()
        {
            w_sendapply_process w = Open<w_sendapply_process>("APP_150110");
            WithDialog(() => { w.RightMenuClicked(new ToolStripMenuItem("要货单转订单"), EventArgs.Empty); return w; }, f =>
            {
                n_dwobject dw = (f as w_basic_choose).dw_1;
                // Ticks only the fixture's request, so no other pending requests are converted.
                for (int i = 1; i <= dw.RowCount; i++) if (dw.GetItemString(i, "id") == "T88YH01") dw.SetItem(i, "ifchoosed", 1);
                return true;
            });
            List<xdic> rows = Program.zg.GetSQLJSon("select f.bill_type,f.provider,f.import,c.amount,c.sum_cost from billdata_fath f join billdata_chi c on c.id=f.id where c.acceptid='T88YH01'") as List<xdic>;
            Assert.Single(rows);
            Assert.Equal("商品订货单", rows[0].GetString("bill_type"));
            Assert.Equal("T88P", rows[0].GetString("provider"));
            Assert.Equal("000101", rows[0].GetString("import"));
            // 6 requested units at T8801's cost price 3 give 18.
            Assert.Equal(18m, rows[0].GetDecimal("sum_cost"));
            // Calling the procedure again for the same request returns no result and leaves a
            // message saying the request was already converted.
            Assert.Equal(string.Empty, Program.zg.GetProcResult("up_sendapply_toorder", new xdic("corpid", "100001", "billid", "T88YH01", "operator", "admin")));
            Assert.Contains("要货单已经转过订单", Program.zg.ErrorMessage);
        }

        [Fact]
        public void ShopSellBillIsGeneratedOnceFromTheConsignmentSalesOfADay()
        {
            w_bill_shopsell w = Open<w_bill_shopsell>("APP_180106");
            // The handler ignores the dialog it is given and types the query into the window's own
            // query grid, covering yesterday through today.
            Func<Form, bool> fill = f =>
            {
                Type(w.dw_query, 1, "organ", "0001");
                Type(w.dw_query, 1, "provider", "T88P");
                Type(w.dw_query, 1, "startdate", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
                Type(w.dw_query, 1, "enddate", DateTime.Today.ToString("yyyy-MM-dd"));
                return true;
            };
            WithDialog(() => { Assert.True(w.ue_addtive()); return w; }, fill);
            Assert.Equal(1, w.dw_1.RowCount);
            List<xdic> rows = Program.zg.GetSQLJSon("select c.amount,c.sum_source,c.sum_cost,c.rate from shopsell_fath f join shopsell_chi c on c.id=f.id where f.provider='T88P'") as List<xdic>;
            Assert.Single(rows);
            // 15 is the sum of the two sales' prices, 10 + 5, and 12 is the sum of their costs, 8
            // + 4.
            Assert.Equal(15m, rows[0].GetDecimal("sum_source"));
            Assert.Equal(12m, rows[0].GetDecimal("sum_cost"));
            // A second run over the same day's sales adds no bill, so ue_addtive returns false.
            WithDialog(() => { Assert.False(w.ue_addtive()); return w; }, fill);
        }
    }
}
