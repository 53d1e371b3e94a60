/*
 * Configures a bill-entry form built on w_bill_stockapply: initialization sets the bill code,
 * type, verify and treasurer procedures, tables and DataWindow objects. When CenterID is empty and
 * the parent form is w_data_treasurer, SetFormLayout adds a "保存审批" button and ue_refresh unlocks
 * the detail grid so only cost_new is tab-editable. Clicking that button routes through
 * RightMenuClicked to ue_save. New rows start with an empty jyfs, and VerifyCommodityInfo admits
 * only commodities whose sort begins with it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_spillapply_fd : w_bill_stockapply
	{
		//=================
		//窗体成员:方法
		//=================

		//构造
		public w_bill_spillapply_fd(){}

		//s1:附加初始化；s2:部件初始化
		public override void ue_initializtion()
		{
			// The base runs first so the assignments below override whatever it sets.
			base.ue_initializtion();

            is_bill_code = "bill_065";
			is_bill_type = "商品报溢申请单";
            // Takes the organ code from its third character on, plus the first two characters of
            // the configured message; an organ code shorter than that throws.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);
			is_verify_proc = "up_spillapply_fd_verify";		//存盘时检测存储过程
			is_treasurer_proc = "up_spillapply_fd_treasurer";//复核时处理存储过程
			
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			
			is_query_window = "dw_basic_bill_query";//单据浏览窗体名
			dw_1.DataWindowObject = "dw_bill_spillapply_fd_fath"; //相应修改
			dw_2.DataWindowObject = "dw_bill_spillapply_fd_chi";
			dw_3.DataWindowObject = "dw_bill_spillapply_fd_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_spillapply_fd_fath_tree";
        }

        //设置窗体布局
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // ParentForm?. yields null when there is no parent, so the comparison fails and no
            // panel is added; ue_refresh tests the same condition, so the button and the editable
            // grid appear together.
            if (CenterID == string.Empty && ParentForm?.GetType().Name == "w_data_treasurer")
            {
                Panel panel = CreateHButtonPanel("保存审批", 3);
                splitContainer1.Panel2.Controls.Add(panel);
                panel.BringToFront();
                panel.Location = new Point(10, 25);
            }
        } 

        //处理 增加 按钮 s1:调用前函数;s2:调用后函数
        public override bool ue_addtive()
		{
			bool ls_null = false;
			ls_null = base.ue_addtive();
			// On base failure the row is left untouched.
			if (ls_null == false) return ls_null;

			//设置节点类型
			dw_1.SetItemString(dw_1.il_CurrentRow, "jyfs", "");
			return ls_null;
		}

		//验证增加商品信息
		public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            bool ls_null = false;
            string as_kb = string.Empty;
            // A null jyfs is read as empty, so the length check below catches both cases.
            as_kb = dw_1.IsItemNull(dw_1.il_CurrentRow, "jyfs") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "jyfs");
            if (as_kb.Length < 1) throw new WarningException("请先正确设置申请商品课别!");
            // These defaults apply only when the caller passes null; a supplied cfg is used as
            // given.
            if (cfg == null) cfg = new xdic("nature", "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码", "style", "0,1,2,3,4,5,6,7,8"
            , "MastMinUnit", "YES");
            if (as_change == null) as_change = "YES";
            ls_null = base.VerifyCommodityInfo(rs, cfg, as_change);
            if (!ls_null) return false;
            // Prefix match: with jyfs "01", sort "0103" passes and "0201" throws.
            if (!rs.GetString("sort").StartsWith(as_kb)) throw new WarningException("该商品不属于当前课别");
            return ls_null;

        }

        //刷新附加处理
        public override bool ue_refresh()
        {
            bool ls_null = false;
            ls_null = base.ue_refresh();
            if (!ls_null) return false;
            if (CenterID == string.Empty && ParentForm?.GetType().Name == "w_data_treasurer")
            {
                // Redraw is off while the grid is modified; tabsequence 0 drops code, barcode and
                // amount from the tab order, leaving cost_new.
                dw_2.SetRedrawOff();
                dw_2.Modify("Datawindow.Readonly='no'");
                dw_2.Modify("cost_new.tabsequence=35");
                dw_2.Modify("code.tabsequence=0");
                dw_2.Modify("barcode.tabsequence=0");
                dw_2.Modify("amount.tabsequence=0");
                dw_2.SetRedrawOn();
            }
            return ls_null;
        }

        //右键菜单
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string text = string.Empty;
            // A sender that is not a Button leaves text empty, so the default case passes it to
            // the base.
            if (sender is Button)
            {
                text = (sender as Button).Text;
            }
            switch (text)
            {
                case "保存审批":
                    // The success message is shown only when ue_save succeeds.
                    if (ue_save())
                        System.MsgBox.Show("数据保存成功!");
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
