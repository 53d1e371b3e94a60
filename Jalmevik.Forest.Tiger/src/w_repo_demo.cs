/*
 * Sets up a report window on top of w_basic_zgreport that queries the commodity table into
 * dw_report. DSTable and the query window name are assigned before the base initialization runs,
 * and the report DataWindow object is assigned after it. The query hooks defer to the base. The
 * exceptions are one named item, which yields a fixed condition, and the operator-permission and
 * extra-condition hooks, which add no SQL.
 */
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 简易报表，通过此文件可以快速创建新的报表
    /// </summary>
    class w_repo_demo : w_basic_zgreport
    {
        public w_repo_demo()
        {

        }

        public override void ue_initializtion()
        {
            DSTable = "commodity"; //设置报表查询的数据表
            is_query_window = "查询窗口"; //设置报表的查询窗口             

            // DSTable and is_query_window already hold the values above while the base
            // initialization runs.
            base.ue_initializtion();

            // Assigned only after the base has initialized the window.
            dw_report.DataWindowObject = "dw_repo_commodity_grid"; //设置报表的datawindow的名字
        }


        //报表的查询都需要填写在下列的函数中，当然可以通过AddCondition\AddOperatorCondition\AddOrder这三个函数来拼凑成条件，
        //因为这三个函数已经涵盖了绝大部分报表查询中的condition，如果你对sql很了解的话，你完全可以不用上面这三个条件拼凑，而
        //取而代之以自已直接扩展basic_zgreport类的CreateSQLString函数。但是，个人不建议这么做，因为那样的话，会增加sql的创建和
        //修改的工作量。

        // 默认的报表查询，一般情况下报表查询也有很多种类，这个函数名为默认的查询，所以一般情况下他应该是最常用的查询窗口
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyQueryData(qs);
        }

        //检查报表查询的条件是否已经填写完毕，如果调用该函数之前已经填写参数的话，这个函数也可以对你已经填写的参数增加限制，以保证逻辑检查和
        //数据不缺失。如果可以的话，这个函数应该尽量省去其他的函数，只使用这个函数。【涉及的调用过程：ue_querydata，ue_openQueryWin】
        public override bool CheckQuery(ref string as_errmsg)
        {
            // Passes an empty dictionary to the two-argument overload.
            g.xdic qs = new g.xdic();
            return CheckQuery(ref as_errmsg, qs);
        }

        //这个函数的功能是将我设置的查询条件和实际的窗口查询条件整和到一起，仅用于首次查询报表的时候。【涉及的调用过程：ue_open，ue_querydata】
        public override bool CheckQuery(ref string as_errmsg, g.xdic qs)
        {
            bool rtn = false;
            rtn = base.CheckQuery(ref as_errmsg, qs);
            if (!rtn)
                return false;
            return true;
        }

        //这个函数的功能是检查报表查询条件中某些条件是否已经填写。【涉及的调用过程：CreateSQLString】
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            switch (ls_item)
            {
                case "特殊查询条件":
                    // Returns a fixed " and ..." fragment for this item, ignoring ls_value.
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
            return AddOperatorPurCondition(as_sql, op_code);
        }

        //添加根据操作员权限过滤单据的语句
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {                    
            // The unchanged SQL means the report has no operator restriction.
            return as_sql;
        }

        //添加额外的查询条件
        public override string AddOtherCondition(g.xdic dic)
        {
            // Empty, so no extra condition is added.
            return string.Empty;
        }

    }
}
