/*
 * Sets up a bill window on top of w_basic_bill. ue_initializtion runs the base initialization
 * first. It then assigns the bill code, type, title, stored-procedure names, master and detail
 * tables, query window and DataWindow objects, so these replace any values the base set for the
 * same fields. Most other overrides hand straight to the base class. AddCondition, SetMenuEnabled
 * and ue_CheckData first intercept one named item or a set of states, and the operator-permission
 * and extra-condition hooks add nothing to the query.
 */
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 简易单据，可参照次模版快速创建新的单据类
    /// </summary>
    class w_bill_demo : w_basic_bill
    {
        public w_bill_demo()
        {

        }

        public override void ue_initializtion()
        {
 	         base.ue_initializtion();
             //单据代码、单据类型、单据标题；请按需修改
             is_bill_code = "bill_089";
             is_bill_type = "24小时加点设置单";
             // Substring(2) fails if organ_code is shorter than 2 characters, and a configured
             // message shorter than 2 is used whole; e.g. organ "0105" with a message
             // starting "调价" gives "05调价".
             is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

             is_verify_proc = "up_agio_verify";         //单据审核存储过程
             is_cancel_proc = string.Empty;             //单据反审核存储过程
             is_treasurer_proc = string.Empty;          //单据记账存储过程
             DSTable = "adjust_fath";                   //单据主表
             FathTable = "adjust_fath";                 //单据主表
             DetailTable = "adjust_chi";                //单据子表
             is_query_window = "dw_basic_bill_query";   //单据查询窗口         
            
             //设置单据三个datawindow对象名，固定依次为工具栏下第一行单据头，中间明细，下面合计行，左侧导航树
             dw_1.DataWindowObject = "dw_bill_stock_set_fath";
             dw_2.DataWindowObject = "dw_bill_stock_set_chi";
             dw_3.DataWindowObject = "dw_bill_provider_price_fath_foot";
             dw_tree.DataWindowObject = "dw_bill_provider_price_fath_tree";

             dw_2.is_LastColumn = "remark";             //设置Enter键查询最后的焦点，为空则不查询。
             dw_2.is_FirstColumn = "code";              //设置Enter键查询最前的焦点，为空则不查询。
             // Matches a row whose code is null or empty, the same column named in is_FirstColumn.
             dw_2.is_FindStr = "(isnull(code) or code='')"; //设置Enter键删除该条件行
        }

        public override bool ue_addtive()
        {
            // A false base result stops the add here; anything placed between this check and the
            // return runs only when the base add succeeded.
            if (!base.ue_addtive())
                return false;
            return true;
        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            // Calls the base ModifyQueryData, not the base ModifyDefaultQueryData, handing it the
            // same dictionary.
            base.ModifyQueryData(qs);            
        }

        public override bool CheckQuery(ref string as_errmsg)
        {
            // Checks against a fresh, empty dictionary by delegating to the two-argument overload
            // below.
            g.xdic qs = new g.xdic();
            return CheckQuery(ref as_errmsg, qs);
        }

        public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
        {
            bool rtn = false;
            // When the base check fails, false is returned and as_errmsg keeps whatever the base
            // wrote into it.
            rtn = base.CheckQuery(ref as_errmsg, qs);
            if (!rtn)
                return false;            
            
            return true;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            switch (ls_item)
            {
                // For this item ls_value is ignored and the fixed fragment is returned. It starts
                // with " and " so it can be appended to an existing WHERE clause. Any other item
                // goes to the base class.
                case "特殊查询条件":
                    ls_sql = " and code='特列查询条件' ";              
                    break;
                default:
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;
        }

        //添加根据操作员权限过滤单据的语句
        public override string AddOperatorPurCondition(string as_sql)
        {
            // Supplies op_code as the operator.
            return AddOperatorPurCondition(as_sql, op_code);          
        }

        //添加根据操作员权限过滤单据的语句
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            // Returns the SQL unchanged, so no operator-based filter is applied.
            return as_sql;
        }

        //添加额外的查询条件
        public override string AddOtherCondition(g.xdic dic) 
        {
            // An empty string contributes no extra condition.
            return string.Empty;
        }

        //自定义制单人单据编辑性
        public override bool GetReadOnly()
        {
            bool rtn = false;
            rtn = base.GetReadOnly();
            return rtn;
        }

        //自定义某些菜单是否显示，单据特殊业务用
        public override bool SetMenuEnabled(string as_menu)
        {
            bool rtn = false;
            switch (as_menu)
            {
                // This item breaks out with rtn still false, so it is reported as not enabled;
                // every other menu name is decided by the base.
                case "特殊菜单项":
                    break;
                default:
                    rtn = base.SetMenuEnabled(as_menu);
                    break;
            }
            return rtn;
        }

        public override void LoadDataWindowData(object obj1)
        {
            base.LoadDataWindowData(obj1);
        }

        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
        }     

        public override bool ue_CheckData(int ai_state)
        {
            bool rtn = false;
            // States 1, 2, 4 to 13, 15 and 16 return true with no check; any other state, such as
            // 3 or 14, is decided by the base.
            switch (ai_state)
            {
                case 1: //*01审核前检查所有不能为空的字段是否为空值
                case 2: //*02审核前检查几个重要字段的合理性，部门，人员等
                case 4: //反审核前检查数据 
                case 5: //作废前检查数据
                case 6: //记账前检查数据
                case 7: //撤消记账检查数据
                case 8: //像日报表及每笔交易，真正发生作用前检查数据
                case 9: //像以上提到的报表删除时检查数据  
                case 10: //在打印单据前检查数据
                case 11: //弹出编辑窗口（新增、查看、编辑）之前检查数据
                case 12: //保存前检查数据
                case 13: //当树形窗口中工具栏点击"新增"（ue_append）后，处理编辑窗口
                case 15: //当树形窗口中工具栏点击"新增",检查数据
                case 16: //如果单据有实盘，回复实盘的检查
                    rtn = true;
                    break;
                default:
                    rtn = base.ue_CheckData(ai_state);
                    break;
            }
            return rtn;
        }

        //编辑修改数据
        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            bool rtn = false;
            // Rejects the change whenever the base rejects it, with as_errmsg carrying the base
            // message.
            rtn = base.DataWindowCheckBeforeChanged(dwo, ai_row, as_column, as_data, ref as_errmsg);
            if (!rtn)
                return false;
            return true;
        }


    }
}
