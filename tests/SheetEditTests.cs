// Edits a user leaves in a sheet: Esc in a bill's cell, a page change before a record's first save.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class SheetEditTests : IClassFixture<BillFixture>, IDisposable
    {
        const string Clean = @"delete from commodity where code like 'H2G%'; delete from provider where code='H2P'; delete from contract_organ where id in (select id from contract where provider='H2P'); delete from contract where provider='H2P'; delete from sys_depart where code='H2D';";

        public SheetEditTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('H2G1','测试盐','6900000021011','袋','单品',5,3,'H2P'),('H2G2','测试糖','6900000021028','袋','单品',8,6,'H2P'),('H2G3','测试醋','6900000021035','瓶','单品',9,7,'H2P');
                insert into provider(code,name,jyfs) values('H2P','测试调料','经销'); insert into contract(id,corpid,provider,begindate,enddate,verifier) values('H2HT','100001','H2P','2000-01-01','2099-12-31','admin');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','H2D','调料部','0001','0001','S2','是');"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        [Fact]
        public void ContractKeepsItsStoresWhenAPageIsChosenBeforeTheFirstSave()
        {
            w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "H2P");
            string ls_stores = Get("select count(*) from sys_organ where state='正常'");
            w.tabControl1.SelectedTab = w.tabControl1.TabPages.Cast<TabPage>().Single(p => p.Text == "合同费用");
            Assert.Equal(ls_stores, w.dw_3.RowCount.ToString());
            Assert.True(w.ue_save());
            Assert.Equal(ls_stores, Get("select count(*) from contract_organ where id='" + w.is_billid + "'"));
            w.Close();
        }
    }
}
