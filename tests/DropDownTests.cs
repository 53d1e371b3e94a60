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
        /// <summary>
        /// Child rows are deleted through a subselect on their bill heads, so each child delete
        /// must run before its head delete. Otherwise no head would be left to match.
        /// </summary>
        public const string Clean = @"delete from billdata_chi where id in (select id from billdata_fath where provider='TDDP' or export like 'TDD%' or import like 'TDD%'); delete from billdata_fath where provider='TDDP' or export like 'TDD%' or import like 'TDD%';
            delete from billapply_chi where id in (select id from billapply_fath where provider='TDDP'); delete from billapply_fath where provider='TDDP';
            delete from account where depart like 'TDD%'; delete from cur_stock where depart like 'TDD%'; delete from account_prov where provider='TDDP'; delete from account_client where client like 'TDDK%';
            delete from sell_chi where id in (select id from sell_fath where export like 'TDD%'); delete from sell_fath where export like 'TDD%'; delete from sell_data where depart like 'TDD%';
            delete from balance_chi where id in (select id from balance_fath where provider='TDDP'); delete from balance_fath where provider='TDDP';
            delete from check_chi where id in (select id from check_fath where import like 'TDD%'); delete from check_fath where import like 'TDD%'; delete from depart_sort where depart like 'TDD%';";
        /// <summary>
        /// The master rows are cleaned only here and in Dispose, while Clean alone also runs before
        /// each test.
        /// </summary>
        const string Master = @"delete from provider where code='TDDP'; delete from contract where id='TDDHT'; delete from contract_organ where id='TDDHT'; delete from sys_depart where code like 'TDD%';
            delete from commodity where code like 'TDD%'; delete from provider_price where code like 'TDD%'; delete from batch_client where code like 'TDDK%';";

        /// <summary>No bills of the test, and the stock of TDDA as at first.</summary>
        public const string Stocked = Clean + "insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TDDA','TDD01',50,300),('100001','0001','TDDA','TDD02',40,120);";

        public DropDownFixture()
        {
            SignIn();
            // TDDN is given an empty grade while TDDA and TDDB have 是, so TDDN serves as the
            // department outside stock that the bills must refuse.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + Master + @"
                insert into provider(code,name,jyfs,state) values('TDDP','下拉测试供应商','经销','正常');
                insert into contract(id,corpid,provider,opstyle,state) values('TDDHT','100001','TDDP','经销','正常'); insert into contract_organ(id,organ,corpid) values('TDDHT','0001','100001');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','TDDA','下拉测试部','0001','0001','S2','是'),('100001','TDDB','下拉测试二部','0001','0001','S2','是'),('100001','TDDN','下拉测试非库存部','0001','0001','S2','');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TDD01','下拉测试饼干','6900000027011','单品','TDDP',10,9,6,'正常'),('TDD02','下拉测试糖果','6900000027028','单品','TDDP',5,5,3,'正常');
                insert into provider_price(code,provider,organ,costprice,id,state) values('TDD01','TDDP','0001',6,'TDDHT','正常'),('TDD02','TDDP','0001',3,'TDDHT','正常');
                insert into batch_client(code,corpid,name) values('TDDK','100001','下拉测试客户'),('TDDK01','100001','下拉测试客户门店');
                " + Stocked), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Dispose removes the bills and the master rows; everything else in the database is left
        /// in place.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean + Master);
    }

    [Collection("Program")]
    public class DropDownTests : IClassFixture<BillFixture>, IClassFixture<DropDownFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no TDD bills and
        /// with TDDA at 50 TDD01 and 40 TDD02.
        /// </summary>
        public DropDownTests() => Assert.True(Program.zg.ExecuteSQLTransaction(DropDownFixture.Stocked), Program.zg.ErrorMessage);

        /// <summary>
        /// Each sum yields 0 for goods with no row, so the result always has the form
        /// "TDD01:TDD02".
        /// </summary>
        const string Stock = "select concat(sum(case when code='TDD01' then amount else 0 end),':',sum(case when code='TDD02' then amount else 0 end)) from cur_stock where depart='{0}'";

        /// <summary>The text of each message box that types the codes into the cells of the head (column, code, ...) brings up, answered with OK.</summary>
        static List<string> TypeHead(w_basic_bill w, params string[] codes)
        {
            List<string> messages = new List<string>();
            // Codes come as column and value pairs typed into the current head row, so an odd
            // count fails on codes[i + 1].
            WithDialog<Form>(d =>
            {
                if (!d.GetType().Name.Contains("MessageBox")) return;
                // The text is read from the box's private msgbox_text field; if the field is
                // absent, ?. yields null and Convert.ToString gives an empty string.
                messages.Add(Convert.ToString(d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(d)));
                d.DialogResult = DialogResult.OK;
            }, () => { for (int i = 0; i < codes.Length; i += 2) Type(w.dw_1, w.dw_1.il_CurrentRow, codes[i], codes[i + 1]); });
            return messages;
        }

        /// <summary>Two lines typed by barcode, with their amounts.</summary>
        static void TypeLines(w_basic_bill w, decimal ad_first, decimal ad_second)
        {
            // The barcode is typed, and the row's code is expected to become TDD01, checked at the
            // end of this method.
            Type(w.dw_2, 1, "code", "6900000027011");
            Type(w.dw_2, 1, "amount", ad_first.ToString());
            NextLine(w.dw_2);
            Type(w.dw_2, 2, "code", "6900000027028");
            Type(w.dw_2, 2, "amount", ad_second.ToString());
            Assert.Equal("TDD01:TDD02", w.dw_2.GetItemString(1, "code") + ":" + w.dw_2.GetItemString(2, "code"));
        }

        /// <summary>
        /// Reads the head's current row, not row 1.
        /// </summary>
        static string Head(w_basic_bill w, string col) => w.dw_1.GetItemString(w.dw_1.il_CurrentRow, col);

        [Fact]
        public void BankPaymentLineTakesAFeeCodeOfItsListAndRejectsOneNotInIt()
        {
            // Code TDD1 is put in class 55 for this test alone and removed again in finally.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from code_list where class='55' and code='TDD1'; insert into code_list(corpid,class,code,name,unit,state) values('100001','55','TDD1','测试电费','月','正常');"), Program.zg.ErrorMessage);
            try
            {
                using (w_bill_bankpay w = new w_bill_bankpay())
                {
                    w.Show();
                    Assert.True(w.ue_addtive());
                    // Both codes go into row 1 in turn: TDD1 is taken, and TDDX is refused,
                    // leaving TDD1 with its name and unit.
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
            // The refused supplier is cleared; a null counts as empty.
            Assert.Equal(string.Empty, Head(w, "provider") ?? string.Empty);
            Assert.Empty(TypeHead(w, "provider", "TDDP", "export", "TDDA"));
            // Typing the supplier fills contract TDDHT from it.
            Assert.Equal("TDDP:TDDHT:TDDA", Head(w, "provider") + ":" + Head(w, "contractid") + ":" + Head(w, "export"));
            TypeLines(w, 2, 3);
            Assert.True(w.ue_verify());
            // 50 - 2 = 48 and 40 - 3 = 37.
            Assert.Equal("48.000:37.000", Get(string.Format(Stock, "TDDA")));
            w.Close();
        }

        [Theory]
        [InlineData("APP_150210")]
        [InlineData("APP_150211")]
        [InlineData("APP_150105")]
        public void SupplierBillTakesATypedSupplierWithItsContractAndRefusesAnUnknownOne(string as_module)
        {
            // The same test serves three modules through the shared bill base type.
            w_basic_bill w = Open<w_basic_bill>(as_module);
            Assert.True(w.ue_addtive());
            Assert.Equal(new[] { "无效的供应商编号！" }, TypeHead(w, "provider", "TDDX"));
            Assert.Empty(TypeHead(w, "provider", "TDDP"));
            Assert.Equal("TDDP:TDDHT", Head(w, "provider") + ":" + Head(w, "contractid"));
            w.Dispose();
        }

        [Theory]
        [InlineData("APP_160111", "export", "无效的出货部门！")]
        [InlineData("APP_160112", "import", "无效的收货部门！")]
        [InlineData("APP_160181", "export", "无效的出货部门！")]
        public void StockBillTakesATypedStockDepartmentAndRefusesAnUnknownOrNonStockOne(string as_module, string as_column, string as_message)
        {
            w_basic_bill w = Open<w_basic_bill>(as_module);
            Assert.True(w.ue_addtive());
            // Unknown TDDX and TDDN, which has an empty grade, are both refused with the same
            // message.
            Assert.Equal(new[] { as_message, as_message }, TypeHead(w, as_column, "TDDX", as_column, "TDDN"));
            Assert.Empty(TypeHead(w, as_column, "TDDA"));
            Assert.Equal("TDDA", Head(w, as_column));
            w.Dispose();
        }

        [Fact]
        public void LossWithTwoTypedLinesTakesThemOutOfTheTypedDepartment()
        {
            w_bill_lose w = Open<w_bill_lose>("APP_160111");
            Assert.True(w.ue_addtive());
            Assert.Empty(TypeHead(w, "export", "TDDA"));
            TypeLines(w, 2, 3);
            Assert.True(w.ue_verify());
            Assert.Equal("48.000:37.000", Get(string.Format(Stock, "TDDA")));
            w.Close();
        }

        [Fact]
        public void WholesaleDeliveryTakesTypedDepartmentAndClientAndTakesTwoLinesOutOfStock()
        {
            w_bill_batchsale w = Open<w_bill_batchsale>("APP_130206");
            Assert.True(w.ue_addtive());
            // Each bad code brings up exactly the message listed, in order, as this window words
            // them.
            Assert.Equal(new[] { "无效的供应商编号！", "无效的收货部门！", "无效的供应商编号！" }, TypeHead(w, "export", "TDDX", "client", "TDDX", "provider", "TDDX"));
            // TDDK01 is typed into the provider column of this bill.
            Assert.Empty(TypeHead(w, "export", "TDDA", "client", "TDDK", "provider", "TDDK01"));
            Assert.Equal("TDDA:TDDK:TDDK01", Head(w, "export") + ":" + Head(w, "client") + ":" + Head(w, "provider"));
            TypeLines(w, 2, 3);
            Assert.True(w.ue_verify());
            Assert.Equal("48.000:37.000", Get(string.Format(Stock, "TDDA")));
            // 2 × 10 + 3 × 5 = 35, using the seeded prices.
            Assert.Equal("35.00", Get("select sum(occur_sum) from account_client where voucher='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void WholesaleSaleTakesTypedDepartmentAndClientAndPostsItsTwoLinesToThatDepartment()
        {
            w_bill_clientsell w = Open<w_bill_clientsell>("APP_130204");
            Assert.True(w.ue_addtive());
            Assert.Equal(new[] { "无效的出货部门！", "无效的客户编号！" }, TypeHead(w, "export", "TDDX", "client", "TDDX"));
            Assert.Empty(TypeHead(w, "export", "TDDA", "client", "TDDK01"));
            // Typing client TDDK01 is expected to fill import with TDDK.
            Assert.Equal("TDDA:TDDK:TDDK01", Head(w, "export") + ":" + Head(w, "import") + ":" + Head(w, "client"));
            TypeLines(w, 2, 3);
            Assert.True(w.ue_verify());
            // The sale posts both lines to the typed department, ordered by code.
            Assert.Equal("TDD01:2.000,TDD02:3.000", Get("select group_concat(concat(code,':',amount) order by code) from sell_data where depart='TDDA'"));
            w.Close();
        }

        [Theory]
        [InlineData("APP_180101")]
        [InlineData("APP_180181")]
        public void SupplierSettlementTakesATypedSupplierWithItsContractAndSettlesTwoVouchers(string as_module)
        {
            // The two vouchers, 300 and 200, are what the settlement later sums to 500.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into account_prov(corpid,voucher,bill_type,busdate,organ,provider,contractid,occur_sum) values('100001','TDDV1','商品验收单',curdate(),'0001','TDDP','TDDHT',300),('100001','TDDV2','商品验收单',curdate(),'0001','TDDP','TDDHT',200);"), Program.zg.ErrorMessage);
            w_bill_balance w = Open<w_bill_balance>(as_module);
            Assert.True(w.ue_addtive());
            // In this window an unknown supplier is reported with this text.
            Assert.Equal(new[] { "无效的客户编号！" }, TypeHead(w, "provider", "TDDX"));
            Assert.Empty(TypeHead(w, "provider", "TDDP"));
            Assert.Equal("TDDP:TDDHT", Head(w, "provider") + ":" + Head(w, "contractid"));
            // ue_costom retrieves the supplier's two open vouchers into the lines.
            Assert.True(w.ue_costom());
            Assert.Equal(2, w.dw_2.RowCount);
            // Each voucher is ticked through resu before verifying.
            Type(w.dw_2, 1, "resu", "1");
            Type(w.dw_2, 2, "resu", "1");
            Assert.True(w.ue_verify());
            Assert.Equal("500.00", Get("select sum_bala from balance_fath where id='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void StocktakeTakesItsOrganFromTheTypedDepartmentAndItsCountReplacesTheStock()
        {
            w_bill_check w = Open<w_bill_check>("APP_160118");
            Assert.True(w.ue_addtive());
            Assert.Empty(TypeHead(w, "import", "TDDA"));
            Assert.Equal("TDDA:0001", Head(w, "import") + ":" + Head(w, "organ"));
            // The business date is filled with today only when the new bill left it null.
            if (w.dw_1.IsItemNull(w.dw_1.il_CurrentRow, "busdate")) Type(w.dw_1, w.dw_1.il_CurrentRow, "busdate", DateTime.Today.ToString("yyyy-MM-dd"));
            TypeLines(w, 48, 40);
            Assert.True(w.ue_verify());
            // The counts replace the stock: TDD01 50 becomes 48, and TDD02 stays 40.
            Assert.Equal("48.000:40.000", Get(string.Format(Stock, "TDDA")));
            w.Close();
        }

        [Fact]
        public void ContractFeeLineTakesATypedFeeCodeWithItsNameAndRefusesAnUnknownOne()
        {
            // option1 80 is the value the line's amount is expected to take.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from code_list where class='55' and code='TDD2'; insert into code_list(corpid,class,code,name,unit,option1,state) values('100001','55','TDD2','测试堆头费','元/月',80,'正常');"), Program.zg.ErrorMessage);
            try
            {
                w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102");
                Assert.True(w.ue_addtive());
                // Uses the first line if one exists; InsertRow(0) appends one otherwise.
                int li_row = w.dw_4.RowCount > 0 ? 1 : w.dw_4.InsertRow(0);
                Type(w.dw_4, li_row, "code", "TDDX");
                // A refused code leaves the cell null or empty.
                Assert.True(w.dw_4.IsItemNull(li_row, "code") || w.dw_4.GetItemString(li_row, "code") == string.Empty);
                Type(w.dw_4, li_row, "code", "TDD2");
                Assert.Equal("TDD2:测试堆头费:元/月:80", w.dw_4.GetItemString(li_row, "code") + ":" + w.dw_4.GetItemString(li_row, "item") + ":" + w.dw_4.GetItemString(li_row, "unit") + ":" + w.dw_4.GetItemDecimal(li_row, "amount").ToString("0"));
                w.Dispose();
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from code_list where class='55' and code='TDD2';"); }
        }

        [Fact]
        public void DepartmentSortTakesATypedDepartmentOfTheStoreAndRefusesAnUnknownOne()
        {
            w_depart_sort w = Open<w_depart_sort>("APP_190202");
            // Store 0001 is focused in the tree before adding, since the departments offered are
            // that store's.
            w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("code='0001'", 1, w.dw_tree.RowCount)));
            Assert.True(w.ue_addtive());
            int li_row = w.dw_report.il_CurrentRow;
            Type(w.dw_report, li_row, "depart", "TDDX");
            Assert.True(w.dw_report.IsItemNull(li_row, "depart"));
            Type(w.dw_report, li_row, "depart", "TDDA");
            Assert.Equal("TDDA", w.dw_report.GetItemString(li_row, "depart"));
            w.Dispose();
        }

        [Fact]
        public void DepartmentSortRefusesADepartmentAlreadyTypedForTheRowsCategory()
        {
            w_depart_sort w = Open<w_depart_sort>("APP_190202");
            w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_tree.FindRow("code='0001'", 1, w.dw_tree.RowCount)));
            // Two rows are added with the same category TD and department TDDA.
            foreach (int li_pass in new[] { 1, 2 })
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_report, w.dw_report.il_CurrentRow, "sort", "TD");
                Type(w.dw_report, w.dw_report.il_CurrentRow, "depart", "TDDA");
            }
            Assert.True(w.dw_report.IsItemNull(w.dw_report.il_CurrentRow, "depart")); // the second row's TDDA is refused
            w.Dispose();
        }

        [Fact]
        public void CashierSettingOfADropDownGetsTheDropDownItsDefinitionNames()
        {
            const string clean = "delete from sys_config where code='TDDCFG';";
            // The message column holds JSON naming the drop-down, its data column and its display
            // column.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into sys_config(code,title,style,message,defvalue,state,sort) values('TDDCFG','测试部门','d_dddw','{""dddw.name"":""d_dddw_depart"",""dddw.datacolumn"":""code"",""dddw.displaycolumn"":""name""}','TDDA','正常',0);"), Program.zg.ErrorMessage);
            try
            {
                w_pos_config_custome w = Open<w_pos_config_custome>("APP_100102");
                Assert.Equal("d_dddw_depart", w.dw_report.Describe("TDDCFG.dddw.name"));
                Assert.Contains("from sys_depart", w.dw_report.GetChild("TDDCFG").Describe("DataWindow.Table.Select")); // the child is the department list, ready to retrieve
                w.Dispose();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void DepartmentWindowSetsTheStockGradeOfADepartment()
        {
            w_organ_info w = Open<w_organ_info>("APP_190201");
            // TDDN starts with an empty grade from the fixture.
            int li_row = w.dw_2.FindRow("code='TDDN'", 1, w.dw_2.RowCount);
            Assert.True(li_row > 0);
            Type(w.dw_2, li_row, "grade", "是");
            Assert.True(w.ue_save());
            Assert.Equal("是", Get("select grade from sys_depart where code='TDDN'"));
            w.Close();
            // The grade is restored, because the stock-department test expects TDDN to be refused
            // and the master rows are only removed at Dispose.
            Program.zg.ExecuteSQLTransaction("update sys_depart set grade='' where code='TDDN'");
        }
    }
}
