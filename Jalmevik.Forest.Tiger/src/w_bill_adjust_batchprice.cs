/*
 * Sets up a batch wholesale-price adjustment bill window on top of w_bill_adjust. Initialization
 * fills in the bill's code, type, procedures and tables, runs the base setup, then assigns this
 * bill's DataWindow objects and links the header, tree and footer views to one data set. The
 * layout adds a panel of horizontal buttons. Two small overrides return a fixed price-column
 * option and rename one button click type.
 */
using System.Data.SqlClient ;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_adjust_batchprice : w_bill_adjust
    {
        public w_bill_adjust_batchprice()
        {
        }
        //***增加部份控件***
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The caption string holds two comma-separated button labels for the new panel.
            Panel button1 = CreateHButtonPanel( "检索商品,批量设置",3, 0); 
            splitContainer1.Panel2.Controls.Add(button1);
            // BringToFront raises the panel in z-order above controls the base layout already
            // placed in Panel2, so they do not cover it.
            button1.BringToFront();
            button1.Location = new System.Drawing.Point(10, 25);        
        }
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_145";
            this.is_bill_type = "主批发价调整单";
            // Same length rules as the other bills: organ_code needs at least 2 characters; a
            // shorter or unset message gives a shorter prefix.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_adjust_batchprice_verify";
            this.is_treasurer_proc = "none";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            //***为增加的新对象赋dw_1,dw_2,dw_3,dw_tree值***
            base.ue_initializtion();
            this.dw_1.DataWindowObject = "dw_bill_adjust_batchprice_fath";
            this.dw_2.DataWindowObject = "dw_bill_adjust_batchprice_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjust_batchprice_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_adjust_batchprice_fath_tree";
            // After sharing, dw_tree and dw_3 show dw_1's rows, so the single row inserted next
            // appears in all three views.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
        }
        
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;

            return true;
        }
        /// <summary>
        /// The argument is ignored; every call returns the same option string.
        /// </summary>
        public override string GetWindowOptionEx(string as_type)
        {
            string ls_sql = "";
            
            ls_sql = "'bprice_old':'batchprice'";
            return ls_sql;
        }
        //***增加的检索按钮事件***
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            base.dw_1_ButtonClicked(sender, e);
        }
        public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            // Only "moreitem" is remapped, to "organ"; any other name, such as "provider", comes
            // back unchanged.
            switch (ls_type)
            {
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }
    }
}
