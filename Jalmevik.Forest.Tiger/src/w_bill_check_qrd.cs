/*
 * Sets up the stock-count confirmation bill screen. It fills in the bill settings and tables
 * before base initialisation, then binds the four grids, shares the header rows with the tree and
 * footer, and starts with one blank header row; adding a bill by hand is refused.
 */
namespace Jalmevik.Forest.Tiger
{
	using System.Windows.Forms;
	using Microsoft.Win32;
	
	
	internal class w_bill_check_qrd : w_basic_bill
	{
		public w_bill_check_qrd()
		{
		}
		
		/// <summary>
		/// 窗口初试化;
		/// </summary>
		public override void ue_initializtion()
		{
			is_bill_code						=	"bill_096";
			is_bill_type						=	"商品盘点确认单";
			
			is_bill_title						=	SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc						=	"up_check_qrd_verify";
			is_cancel_proc						=	"";
			
			DSTable								=	"billdata_fath";
			FathTable							=	"billdata_fath";
			DetailTable							=	"billdata_chi";
			
			is_query_window						=	"dw_bill_check_qrd_query";
			
			base.ue_initializtion();
			
			dw_1.DataWindowObject				=	"dw_bill_check_qrd_fath";
			dw_2.DataWindowObject				=	"dw_bill_check_qrd_chi";
			dw_3.DataWindowObject				=	"dw_bill_check_qrd_fath_foot";
			dw_tree.DataWindowObject			=	"dw_bill_check_qrd_fath_tree";
			
			// The tree and footer show the header grid's rows, so edits there appear in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			
			dw_1.InsertRow(0);
		}
		
		/// <summary>
		/// Returning false stops the new bill after the error message.
		/// </summary>
		public override bool ue_addtive()
		{
			System.MsgBox.ShowError("当前功能，仅能通过物流软件传入!");
			return false;
		}
	}
}
