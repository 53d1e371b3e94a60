// The bill and master-data bases behind the licence check: a price-change bill created, saved, verified and reopened; a supplier added and edited.
using System;
using System.Collections.Generic;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and one commodity to reprice.</summary>
    public class BillFixture
    {
        public BillFixture()
        {
            Environment.SetEnvironmentVariable("MAXMIS_NOUI", "1");
            NoName.ModuleFileName = "maxmis";
            Program.zg = new SQLDbConnection { ServerName = "127.0.0.1", ServerPort = "3306", Logid = "maxmis", LogPass = "maxmis" };
            Program.zg.Open(string.Empty, "0001", string.Empty);
            Program.is_Corpid = Program.zg.CorpID;
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Program.OrganInfo = (Program.zg.GetSQLJSon("select * from sys_organ where code='0001'") as List<g.xdic>)[0];
            Program.appconfig = Program.appconfig ?? new g.xdic();
            string ls_err = string.Empty;
            Assert.True(Program.MaxLogin("100001", "admin", "8888", ref ls_err), ls_err);
            Program.SYS.corpid = "100001";
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code='T9001'; delete from provider where code in ('T901','T902'); delete from provider_item where provider='T901';
                insert into commodity(code,name,main_barcode,nature,price,costprice) values('T9001','测试饮料','6900000090011','单品',10,6);
                insert into provider(code,name) values('T902','已有供应商');");
        }
    }

    public class BillTests : IClassFixture<BillFixture>
    {
        /// <summary>The window of a menu row, made by its class name as the main frame does, and shown.</summary>
        static T Open<T>(string as_module) where T : wpfc_w_sheet
        {
            string ls_window = Program.zg.GetString("select Application from sys_module where MODULE='" + as_module + "'");
            T w = (T)Activator.CreateInstance(typeof(Program).Assembly.GetType("Jalmevik.Forest.Tiger." + ls_window));
            w.Show();
            return w;
        }

        static void Type(n_dwobject dw, int row, string column, string text)
        {
            dw.ScrollToRow(row);
            dw.SetColumn(column);
            dw.SetText(text);
        }

        [Fact]
        public void PriceChangeBillIsCreatedSavedVerifiedAndReopened()
        {
            w_bill_msadjust w = Open<w_bill_msadjust>("APP_090101");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01TJ", ls_id);
            Type(w.dw_2, 1, "code", "NO-SUCH-GOODS");
            Assert.True(w.dw_2.IsItemNull(1, "code"));
            Type(w.dw_2, 1, "code", "6900000090011");
            Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
            Assert.Equal(10m, w.dw_2.GetItemDecimal(1, "price"));
            Type(w.dw_2, 1, "price_new", "12");
            Assert.Equal(50m, Math.Round(w.dw_2.GetItemDecimal(1, "mlv")));
            Assert.True(w.ue_save());
            Assert.Equal("12.00", Program.zg.GetString("select price_new from adjust_chi where id='" + ls_id + "' and code='T9001'"));

            Assert.True(w.ue_verify());
            Assert.True(w.ib_verify);
            Assert.Equal("12.00", Program.zg.GetString("select price from commodity where code='T9001'"));
            Assert.False(w.ue_verify());

            w_bill_msadjust w2 = Open<w_bill_msadjust>("APP_090101");
            Assert.True(w2.ue_query(new g.xdic("id", ls_id), null, true));
            Assert.Equal(ls_id, w2.is_billid);
            Assert.True(w2.ib_verify);
            Assert.Equal(1, w2.dw_2.RowCount);
            Assert.Equal(12m, w2.dw_2.GetItemDecimal(1, "price_new"));
            Assert.Equal("yes", w2.dw_2.Describe("DataWindow.ReadOnly"));
            w.Close();
            w2.Close();
        }

        [Fact]
        public void SupplierIsAddedAndEditedAndAnExistingCodeIsRefused()
        {
            w_datum_provider w = Open<w_datum_provider>("APP_010101");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "T902");
            Assert.True(w.dw_1.IsItemNull(w.dw_1.il_CurrentRow, "code"));
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "T901");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "测试供应商");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "jyfs", "经销");
            int li_row = w.dw_2.InsertRow(0);
            w.dw_2.SetItem(li_row, "line_no", "1");
            w.dw_2.SetItem(li_row, "contact", "张三");
            Assert.True(w.ue_save());
            Assert.Equal("测试供应商", Program.zg.GetString("select name from provider where code='T901'"));
            Assert.Equal("张三", Program.zg.GetString("select contact from provider_item where provider='T901' and line_no='1'"));

            Assert.True(w.ue_query(new g.xdic("code", "T901"), null, true));
            Assert.Equal(1, w.dw_2.RowCount);
            Type(w.dw_1, 1, "name", "测试供应商二");
            Assert.True(w.ue_save());
            Assert.Equal("测试供应商二", Program.zg.GetString("select name from provider where code='T901'"));
            w.Close();
        }
    }
}
