// Drop-down lists filled when a bill or master-data window opens: a typed code is checked against them.
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    [Collection("Program")]
    public class DropDownTests : IClassFixture<BillFixture>
    {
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
    }
}
