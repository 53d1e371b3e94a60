// What promotion bills typed in their windows post to the promotion goods (pop_info) when approved: card-class discounts and rebates by supplier, category, department or store, the lines' 最低购买, and the dates a promotion wants.
using System;
using System.Collections.Generic;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>Signed in as the super user; goods H4G1 (category H4S101 under H4S1, supplier H4P1, 10/9), H4G2 (H4S2, H4P1, 20 without member price) and H4G3 (H4S101, H4P2, 5/4), of which department 000101 of store 0001 carries H4G1 and H4G2, and H4D of the same store none.</summary>
    [Collection("Program")]
    public class PromotionPostingTests : IDisposable
    {
        const string Clean = @"delete from pop_info where code like 'H4%' or id in (select id from adjust_fath where remark='H4'); delete from adjust_chi where id in (select id from adjust_fath where remark='H4'); delete from adjust_fath where remark='H4';
            delete from sell_data where code like 'H4%'; delete from commodity where code like 'H4%'; delete from comm_sort where code like 'H4%'; delete from provider where code like 'H4%'; delete from sys_depart where code='H4D';";

        public PromotionPostingTests()
        {
            SignIn();
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','H4D','促销登帐部','0001','0001','S2');
                insert into provider(code,name,jyfs) values('H4P1','促销登帐供应商一','经销'),('H4P2','促销登帐供应商二','经销');
                insert into comm_sort(code,name,grade) values('H4S1','促销登帐大类',1),('H4S101','促销登帐中类',2),('H4S2','促销登帐另类',1);
                insert into commodity(code,name,main_barcode,sort,nature,provider,price,memprice,costprice,state) values('H4G1','促销登帐甲','H4B1','H4S101','单品','H4P1',10,9,6,'正常'),
                  ('H4G2','促销登帐乙','H4B2','H4S2','单品','H4P1',20,0,12,'正常'),('H4G3','促销登帐丙','H4B3','H4S101','单品','H4P2',5,4,3,'正常');
                insert into sell_data(organ,depart,busdate,code,provider) values('0001','000101',curdate(),'H4G1','H4P1'),('0001','000101',curdate(),'H4G2','H4P1');"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        /// <summary>A new bill of the sheet, its type typed into the head, its lines typed with Enter between them, saved; its id.</summary>
        static string Typed(w_bill_adjust w, string as_type, params string[][] lines)
        {
            Assert.True(w.ue_addtive());
            if (as_type != null) Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", as_type);
            Type(w.dw_1, w.dw_1.il_CurrentRow, "remark", "H4");
            for (int li_line = 0; li_line < lines.Length; li_line++)
            {
                if (li_line > 0) NextLine(w.dw_2);
                for (int i = 0; i < lines[li_line].Length; i += 2) Type(w.dw_2, li_line + 1, lines[li_line][i], lines[li_line][i + 1]);
            }
            Assert.True(w.ue_save());
            return w.is_billid;
        }

        /// <summary>The goods the bill posted (in department 000101, or in each department where as_depart is null).</summary>
        static string Posted(string as_id, string as_columns = "code,' ',price", string as_depart = "000101") => Get("select group_concat(concat(depart,' '," + as_columns + ") order by depart,code separator '|') from pop_info where id='" + as_id + "' and depart like '" + (as_depart ?? "%") + "'");

        [Fact]
        public void CardClassDiscountOfACategoryOrStorePostsItsGoodsAtTheRate()
        {
            w_bill_vipagio w = Open<w_bill_vipagio>("APP_170104"); // 会员卡类折扣促销
            try
            {
                string ls_sort = Typed(w, "类别折扣", new[] { "code", "H4S1", "agio", "80" }, new[] { "code", "H4S2", "agio", "50" });
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 8.00|000101 H4G2 10.00|000101 H4G3 4.00", Posted(ls_sort));
                // 会员价折扣 of store 0001: the goods its departments carry, at the rate of the member price (the sale price where a goods has none)
                string ls_store = Typed(w, "会员价折扣", new[] { "code", "0001", "agio", "90" });
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 8.10|000101 H4G2 18.00", Posted(ls_store, as_depart: null));
            }
            finally { w.Close(); }
        }

        [Fact]
        public void CardClassRebateOfASupplierOrDepartmentPostsItsGoodsWithTheRebateRate()
        {
            w_bill_hyklfl w = Open<w_bill_hyklfl>("APP_170105"); // 会员卡类返利
            try
            {
                string ls_provider = Typed(w, "供应商折扣", new[] { "code", "H4P1", "agio", "5" });
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 0.00 5.00|000101 H4G2 0.00 5.00", Posted(ls_provider, "code,' ',price,' ',agio"));
                string ls_depart = Typed(w, "部门折扣", new[] { "code", "000101", "agio", "3" });
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 3.00|000101 H4G2 3.00", Posted(ls_depart, "code,' ',agio", null));
            }
            finally { w.Close(); }
        }

        [Fact]
        public void BuyAndGetPromotionPostsTheMinimumQuantityOfItsLines()
        {
            w_bill_getfree w = Open<w_bill_getfree>("APP_160211"); // 商品买赠促销单
            try
            {
                string ls_id = Typed(w, null, new[] { "code", "H4G1", "price_new", "9", "minamou_buy", "2" }, new[] { "code", "H4G2", "minamou_buy", "1" });
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 9.00 2.000|000101 H4G2 0.00 1.000", Posted(ls_id, "code,' ',price,' ',minamou_buy"));
            }
            finally { w.Close(); }
        }

        [Fact]
        public void ExchangePromotionKeepsTheSupplierCodesTypedAsItsConditions()
        {
            w_bill_hgcx w = Open<w_bill_hgcx>("APP_160210"); // 商品换购促销单
            try
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, w.dw_1.il_CurrentRow, "type", "供应商");
                NextLine(w.dw_4); // no line yet: Enter gives its first
                Type(w.dw_4, 1, "code", "H4P1");
                NextLine(w.dw_4);
                Type(w.dw_4, 2, "code", "H4P2"); // the largest code so far is a supplier's, not a number
                Assert.Equal("H4P1,H4P2", w.dw_4.GetItemString(1, "code") + "," + w.dw_4.GetItemString(2, "code"));
            }
            finally { w.Dispose(); }
        }

        [Fact]
        public void NearExpiryPromotionWantsItsDates()
        {
            w_bill_advent w = Open<w_bill_advent>("APP_160205"); // 临期商品促销单
            try
            {
                string ls_id = Typed(w, null, new[] { "code", "H4G1", "price_new", "7" });
                Assert.False(w.ue_verify()); // a new bill has no dates
                Assert.Equal(string.Empty, Posted(ls_id, as_depart: null));
                Type(w.dw_1, w.dw_1.il_CurrentRow, "startdate", DateTime.Today.ToString("yyyy-MM-dd"));
                Type(w.dw_1, w.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                Assert.Equal("000101 H4G1 7.00 " + DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), Posted(ls_id, "code,' ',price,' ',enddate"));
            }
            finally { w.Close(); }
        }
    }
}
