/*
 * Sets up a data-maintenance window on top of w_basic_zgdatum for commodity records. commodity is
 * the master table and comm_barcode is the detail table edited in dw_2. ue_initializtion runs the
 * base initialization first and then assigns these tables, the query window and four DataWindow
 * objects. The query, menu and check hooks otherwise defer to the base class. The exceptions are
 * one named query item, one named menu item and a fixed set of check states, plus the operator and
 * extra-condition hooks, which leave the SQL as it is.
 */
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 简易资料维护模块
    /// </summary>
    class w_datum_demo : w_basic_zgdatum
    {
        public w_datum_demo()
        {

        }

        public override void ue_initializtion()
        {
            // The base runs first; the assignments below then overwrite any values it set for the
            // same fields.
            base.ue_initializtion();
            //基本参数设置
            is_bill_code = "08";
            DSTable = "commodity";
            FathTable = "commodity";
            DetailTable = "comm_barcode";
            is_query_window = "dw_datum_commodity_query";
            //设置单据三个datawindow对象名，固定依次为工具栏下第一行单据头，中间明细，下面合计行，左侧导航树
            dw_1.DataWindowObject = "dw_datum_commodity_single";
            dw_2.DataWindowObject = "dw_datum_comm_barcode";
            dw_3.DataWindowObject = "dw_datum_provider_price";
            dw_tree.DataWindowObject = "dw_datum_commodity_list";
            //两个变量的设置，如果为空，则会按datawindow中的默认的字段进行自动判断，这样容易产生非预期后果，你可以通过以下两个变量来
            //自行指定datawindow中的一个应该处理的字段                        
            dw_2.is_LastColumn = "remark";//dw_2的dw_report_KeyDown事件是在操作员按下“Enter”键时自动执行新增或定位到最后一条记录，
            //如果你希望再用Enter键定位到当前行的编码列，请设置该变量，如果为空，不执行按Enter键定位到编码列。
            dw_2.is_FirstColumn = "code";
            dw_2.is_Primary = "barcode"; //dw_2的dw_report_KeyDown事件中，有对当前行的空行判断，这个变量是理论上应该作为空行判断的字段，
            //如果为空，则自动取第一列作为空行判断的字段。
            dw_2.is_FindStr = "(isnull(barcode) or barcode='')"; //条码维护中判断空行的字句。
        }

        public override void SetFormLayout()
        {
            // Layout is left entirely to the base class.
            base.SetFormLayout();
        }

        public override bool ue_addtive()
        {
            // Returns false only when the base add fails.
            if (!base.ue_addtive())
                return false;

            return true;
        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            // Forwards the dictionary to the base ModifyQueryData rather than to the base
            // ModifyDefaultQueryData.
            base.ModifyQueryData(qs);
            //按照指定窗口进行querydata的修改，以便不同的菜单有不同的查询条件，避免改动查询的代码
        }

        public override bool CheckQuery(ref string as_errmsg)
        {
            // Runs the full check against a new, empty dictionary through the two-argument
            // overload.
            g.xdic qs = new g.xdic();
            return CheckQuery(ref as_errmsg, qs);
        }

        public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
        {
            bool rtn = false;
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
                case "特殊查询条件":
                    // Returns this fixed fragment regardless of ls_value; every other item is
                    // built by the base.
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
            // Fills in the current operator from op_code.
            return AddOperatorPurCondition(as_sql, op_code);
        }

        //添加根据操作员权限过滤单据的语句
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {           
            // The input SQL comes back unchanged, so no operator filter is added.
            return as_sql;
        }

        //添加额外的查询条件
        public override string AddOtherCondition(g.xdic dic)
        {
            return string.Empty;
        }

        //可写，自定义操作员单据编辑性
        public override bool GetReadOnly()
        {
            bool rtn = false;
            rtn = base.GetReadOnly();
            return rtn;
        }

        //可写，自定义某些菜单是否显示，主要是在dw_Report中增加objectUnderMouse处理
        public override bool SetMenuEnabled(string as_menu)
        {
            bool rtn = false;
            switch (as_menu)
            {             
                // Leaves rtn false, so this menu item is reported disabled.
                case "特殊菜单项":                                   
                    break;
                default:
                    rtn = base.SetMenuEnabled(as_menu);
                    break;
            }
            return rtn;
        }

        //可写，重新设置数据窗口的数据
        public override void LoadDataWindowData(object obj1)
        {
            base.LoadDataWindowData(obj1);
        }

        //可写，重新设置明细数据窗口的数据
        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
        }

        public override bool ue_CheckData(int ai_state)
        {
            bool rtn = false;
            // States 1, 2, 4 to 13, 15 and 16 pass without any check; 3, 14 and all other values
            // go to the base.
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
    }
}
