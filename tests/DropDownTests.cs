// Drop-down lists filled when a bill or master-data window opens: a typed code is checked against them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>Signed in; supplier TDDP with contract TDDHT, stock departments TDDA/TDDB of store 0001, goods TDD01/TDD02 with stock in TDDA, wholesale client TDDK and its branch TDDK01.</summary>
    public class DropDownFixture : IDisposable
    {
        public const string Clean = @"delete from billdata_chi where id in (select id from billdata_fath where provider='TDDP' or export like 'TDD%' or import like 'TDD%'); delete from billdata_fath where provider='TDDP' or export like 'TDD%' or import like 'TDD%';
            delete from billapply_chi where id in (select id from billapply_fath where provider='TDDP'); delete from billapply_fath where provider='TDDP';
            delete from account where depart like 'TDD%'; delete from cur_stock where depart like 'TDD%'; delete from account_prov where provider='TDDP'; delete from account_client where client like 'TDDK%';";
        const string Master = @"delete from provider where code='TDDP'; delete from contract where id='TDDHT'; delete from contract_organ where id='TDDHT'; delete from sys_depart where code like 'TDD%';
            delete from commodity where code like 'TDD%'; delete from provider_price where code like 'TDD%'; delete from batch_client where code like 'TDDK%';";

        public DropDownFixture()
        {
            SignIn();
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + Master + @"
                insert into provider(code,name,jyfs,state) values('TDDP','下拉测试供应商','经销','正常');
                insert into contract(id,corpid,provider,opstyle,state) values('TDDHT','100001','TDDP','经销','正常'); insert into contract_organ(id,organ,corpid) values('TDDHT','0001','100001');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','TDDA','下拉测试部','0001','0001','S2','是'),('100001','TDDB','下拉测试二部','0001','0001','S2','是');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TDD01','下拉测试饼干','6900000027011','单品','TDDP',10,9,6,'正常'),('TDD02','下拉测试糖果','6900000027028','单品','TDDP',5,5,3,'正常');
                insert into provider_price(code,provider,organ,costprice,id,state) values('TDD01','TDDP','0001',6,'TDDHT','正常'),('TDD02','TDDP','0001',3,'TDDHT','正常');
                insert into batch_client(code,corpid,name) values('TDDK','100001','下拉测试客户'),('TDDK01','100001','下拉测试客户门店');
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TDDA','TDD01',50,300),('100001','0001','TDDA','TDD02',40,120);"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean + Master);
    }

    [Collection("Program")]
    public class DropDownTests : IClassFixture<BillFixture>, IClassFixture<DropDownFixture>
    {
        const string Stock = "select concat(sum(case when code='TDD01' then amount else 0 end),':',sum(case when code='TDD02' then amount else 0 end)) from cur_stock where depart='{0}'";

        /// <summary>The text of each message box that types the codes into the cells of the head (column, code, ...) brings up, answered with OK.</summary>
        static List<string> TypeHead(w_basic_bill w, params string[] codes)
        {
            List<string> messages = new List<string>();
            WithDialog<Form>(d =>
            {
                if (!d.GetType().Name.Contains("MessageBox")) return;
                messages.Add(Convert.ToString(d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(d)));
                d.DialogResult = DialogResult.OK;
            }, () => { for (int i = 0; i < codes.Length; i += 2) Type(w.dw_1, w.dw_1.il_CurrentRow, codes[i], codes[i + 1]); });
            return messages;
        }

        /// <summary>Two lines typed by barcode, with their amounts.</summary>
        static void TypeLines(w_basic_bill w, decimal ad_first, decimal ad_second)
        {
            Type(w.dw_2, 1, "code", "6900000027011");
            Type(w.dw_2, 1, "amount", ad_first.ToString());
            if (w.dw_2.RowCount < 2) w.dw_2.InsertRow(0);
            Type(w.dw_2, 2, "code", "6900000027028");
            Type(w.dw_2, 2, "amount", ad_second.ToString());
            Assert.Equal("TDD01:TDD02", w.dw_2.GetItemString(1, "code") + ":" + w.dw_2.GetItemString(2, "code"));
        }

        static string Head(w_basic_bill w, string col) => w.dw_1.GetItemString(w.dw_1.il_CurrentRow, col);

        [Fact]
        public void BankPaymentLineTakesAFeeCodeOfItsListAndRejectsOneNotInIt()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from code_list where class='55' and code='TDD1'; insert into code_list(corpid,class,code,name,unit,state) values('100001','55','TDD1','测试电费','月','正常');"), Program.zg.ErrorMessage);
            try
            {
                using (w_bill_bankpay w = new w_bill_bankpay())
                {
                    w.Show();
                    Assert.True(w.ue_addtive());
                    foreach (string ls_code in new[] { "TDD1", "TDDX" })
                    {
                        w.dw_2.ScrollToRow(1);
                        w.dw_2.SetColumn("code");
                        w.dw_2.SetText(ls_code);
                    }
                    Assert.Equal("TDD1:测试电费:月", w.dw_2.GetItemString(1, "code") + ":" + w.dw_2.GetItemString(1, "feecode") + ":" + w.dw_2.GetItemString(1, "unit"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from code_list where class='55' and code='TDD1';"); }
        }

        [Fact]
        public void SupplierReturnTakesTypedSupplierAndDepartmentAndTakesTwoLinesOutOfStock()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into account_prov(corpid,voucher,bill_type,organ,provider,contractid,occur_sum) values('100001','TDDV','商品验收单','0001','TDDP','TDDHT',500);"), Program.zg.ErrorMessage);
            w_bill_reced w = Open<w_bill_reced>("APP_150209");
            Assert.True(w.ue_addtive());
            List<string> messages = TypeHead(w, "provider", "TDDX", "export", "TDDX");
            Assert.Equal(new[] { "无效的供应商编号！", "无效的出货部门！" }, messages);
            Assert.Equal(string.Empty, Head(w, "provider") ?? string.Empty);
            Assert.Empty(TypeHead(w, "provider", "TDDP", "export", "TDDA"));
            Assert.Equal("TDDP:TDDHT:TDDA", Head(w, "provider") + ":" + Head(w, "contractid") + ":" + Head(w, "export"));
            TypeLines(w, 2, 3);
            Assert.True(w.ue_verify());
            Assert.Equal("48.000:37.000", Get(string.Format(Stock, "TDDA")));
            w.Close();
        }
    }
}
