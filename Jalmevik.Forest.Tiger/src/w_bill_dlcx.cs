/*
 * Sets up a threshold-promotion adjustment bill on the shared adjustment base. It registers the
 * auto-review and remark options, sets the bill codes, procedures and DataWindow objects, and adds
 * stop and postpone to the menu. A new bill gets a default date range and, under a center, the
 * current store. A changed detail code clears the new price and discount, and GetWindowOptionEx
 * supplies a null new price unless DefaultNewPrice is YES.
 */
#define AJUST4all
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using g;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 调整单良好范本 适用所有类型
    /// </summary>
    class w_bill_dlcx : w_bill_adjust
    {
        public w_bill_dlcx()
        {//初始化AppConfig赋值
            List<xdic> li = new List<xdic>{
                new xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
                new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}},
            };
            (this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = li;
        }
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_074";
            this.is_bill_type = "商品达量促销单";
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_dlcx_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // The treasurer procedure and the extra menu items are set after the base
            // initialisation. The menu entries are wrapped in commas, matching the comma-delimited
            // is_MenuItems list.
            is_treasurer_proc = "up_dlcx_treasurer";
            is_MenuItems += @",m_stop,m_postpone,";
            //---码段设置---
            this.dw_1.DataWindowObject = "dw_bill_dlcx_fath";//头信息
            this.dw_2.DataWindowObject = "dw_bill_dlcx_chi";//单品码与质价包装
            this.dw_3.DataWindowObject = "dw_bill_dlcx_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_dlcx_fath_tree";
        }
        /// <summary>
        /// 赋默认门店
        /// </summary>
        /// <returns></returns>
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            #region 赋默认值
            // moreitem holds store codes wrapped in commas, for example ",S01,", so each entry can
            // be matched with its delimiters.
            if (CenterID != string.Empty) this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", "," + this.SYS.organ_code + ",");
            #endregion
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                case "code":
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == ItemChangedAction.Reject) return;
                    // After a code passes the base checks, the new price and discount are cleared
                    // so values from an earlier code are not kept.
                    this.dw_2.SetItemNull(e.RowNumber, "price_new");
                    this.dw_2.SetItemNull(e.RowNumber, "agio");
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }
        public override string GetWindowOptionEx(string as_type)
        {
            string ls_null = string.Empty;
            // as_type is not used. The result is an empty string when DefaultNewPrice is YES, and
            // otherwise a fragment that sets price_new to null.
            if (GetWindowConfig("DefaultNewPrice", "message", "") != "YES") ls_null = "'price_new':null";           
            return ls_null;
        }
    }
}
