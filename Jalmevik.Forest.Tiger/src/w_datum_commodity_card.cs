/*
 * Commodity data window shown as a card, with the new, save and delete menu items removed. When
 * the options ask for no tree, OnLoad shrinks the form and moves the grids up. Under certain
 * organization settings, ue_initializtion limits the main query to goods with sell data.
 * ue_refresh makes every grid read-only, and the dw_4 query lists the goods linked to a commodity
 * code.
 */
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using System.Text;
using System;
namespace Jalmevik.Forest.Tiger
{
    //商品资料多标签窗口基类
    class w_datum_commodity_card : w_datum_commodity_single
    {
        public w_datum_commodity_card()
        {
            is_bill_code = "08";
            RemoveMenuItems += ",m_new,m_save,m_delete,";
            dw_2.is_Primary = "barcode";
        }
        protected override void OnLoad(EventArgs e)
        {
            int height = 0;
            base.OnLoad(e);
            // With the tree hidden, the split container is pushed 280 pixels left so its tree side
            // lies off-screen, and dw_2 and dw_3 move up by panel1's height less 3; with panel1 40
            // high, a Top of 100 becomes 63.
            if(as_options.IndexOf("dw_tree_visible=0")>=0 )
            {
                this.Height = 480; this.Width = 630;
                splitContainer1.Dock = DockStyle.None;
                splitContainer1.Left = -280;
                dw_1.Height = 480; 
                height = panel1.Height; 
                panel1.Visible= false; 
                dw_1.Top = 3;
                dw_1.Width = 650;
                dw_2.Top = dw_2.Top - height + 3;
                dw_3.Top = dw_3.Top - height + 3; 
                StartPosition = FormStartPosition.CenterScreen;
            }
            // Runs in both layouts, so with the tree hidden that Top of 100 ends at 77.
            dw_3.Top = dw_3.Top+ 14;
            dw_2.Top = dw_2.Top + 14;
        }
        public override void ue_initializtion()
        {
            string ls_sql = string.Empty, ls_sql2 = string.Empty;
            dw_1.DataWindowObject = "dw_datum_commodity_card";
            base.ue_initializtion();
            // && binds before ||, so the query is narrowed either for nature "8" with
            // JM_DisplayAll off, or for any organ with a center id and DisplayAllCommodity off.
            if (OrganInfo.GetString("nature") == "8"
                 && Program.GetSystemConfig("JM_DisplayAll", "status", "") == "0"
                 || (OrganInfo.GetString("centerid") != "" && Program.GetSystemConfig("DisplayAllCommodity", "status", "") == "0"))
            {
                ls_sql = dw_1.is_sql;
                // The inner join drops commodities with no sell_data row; this only changes the
                // query if it holds this exact text.
                ls_sql = ls_sql.Replace("commodity left join sell_data on", "commodity inner join sell_data on");
                dw_1.is_sql = ls_sql;
            }
           
        }
        //刷新DW
        public override bool ue_refresh()
        {
            // Refresh retrieves nothing here: it only sets each configured grid read-only, skips
            // grids with no library or object, ignores Modify errors and always turns redraw back
            // on.
            foreach (n_dwobject dw in dwctrls)
            {
                if (dw.LibraryList == string.Empty || dw.DataWindowObject == string.Empty) continue;
                try
                {
                    dw.SetRedrawOff();
                    dw.Modify("DataWindow.readonly='yes'");
                }
                catch
                {

                }
                finally
                {
                    dw.SetRedrawOn();
                }

            }
            return true;
        }
        public override string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
        {
            string ls_sql = string.Empty;
            switch (dwDetail.Name)
            {
                case "dw_4":
                    // For natures in the list the given code is the parent in commodity_chi.code
                    // and the joined commodity is the child; for other natures the roles swap, and
                    // the ID and CODE columns swap too so rows read alike. Single quotes in the
                    // code are doubled.
                    ls_sql = string.Format(@"SELECT
		COMMODITY_CHI.CORPID as CORPID, 
		(case when COMMODITY.nature in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品') then COMMODITY_CHI.ID ELSE COMMODITY_CHI.CODE END) AS ID,   
         (CASE WHEN COMMODITY.NATURE in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品') then COMMODITY_CHI.CODE else COMMODITY_CHI.ID END) AS CODE,   
         COMMODITY.SPEC,   
         COMMODITY.UNIT,   
         COMMODITY_CHI.AMOUNT,   
         COMMODITY.COSTPRICE,   
         COMMODITY.PRICE,   
         COMMODITY.NAME,   
         COMMODITY.PROVIDER,   
         COMMODITY.CODE,
		COMMODITY.MAIN_BARCODE,
		COMMODITY_CHI.REMARK as remark,
		COMMODITY.NATURE,
		COMMODITY.SORT,
		COMMODITY.MAIN_BARCODE AS BARCODE,
		COMMODITY.SPELL,
		COMMODITY.MEMPRICE
    FROM COMMODITY,   
         COMMODITY_CHI  
where (commodity_chi.code='{0}' and commodity.code=commodity_chi.id and commodity.nature in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品'))
	or (commodity_chi.id='{0}' and commodity.code=commodity_chi.code and commodity.nature not in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品')) ", Convert.ToString(obj).Replace("'", "''"));
                    break;
                default:
                    ls_sql = base.GetDetailRetrieveCondition(dwDetail, obj);
                    break;
            }
            return ls_sql;
        }
    }
}
