/*
 * Category-summary variant of the inherited sales accounting report. The constructor presets the
 * query mode and a DataWindow flag, and initialisation re-applies that mode after the base has
 * run. The toolbar gains a five-option query-mode radio group and a button to recalculate the
 * average price per customer. Query data may also carry a sortlen setting.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Web;
using Microsoft.Win32;


using System.Data.OleDb;

namespace Jalmevik.Forest.Tiger
{
	public  class w_acc_sortsell : w_acc_sell
	{
		public w_acc_sortsell()
		{
			this.is_type = "类别汇总";
            this.DataWindowClearDate = "NO";
		}

        public override void ue_initializtion()
        {
            base.ue_initializtion(); 
            this.radio_CheckedChanged("类别汇总",null);

        }

        
        public override void SetFormLayout()
        {
            GroupBox rb;
            base.SetFormLayout();

            rb=CreateHRedioBox("类别汇总,类别机构,类别税率,类别每日,类别每月","类别汇总",10,"");
            panel1.Controls.Add(rb);
            rb.Location=new Point(QuickBox.Right + 10,(panel1.Height - rb.Height) / 2);
            rb.Text="查询方式";

            Panel b;
            b = CreateHButtonPanel("重新计算客单价", 5, 99);
            panel1.Controls.Add(b);
            b.Location = new Point(rb.Right + 30, (panel1.Height - b.Height) / 2 + 8);
        }


        public override bool ModifyQueryData(g.xdic obj = null)
        {
            Boolean ret = false;
            ret = base.ModifyQueryData(obj);
            if (!ret) return false;

            if (obj == null) obj = new g.xdic();
            // A sortlen key in the query data overrides as_sortlen. Without the key, the field
            // keeps whatever value it already had.
            if (obj.ContainsKey("sortlen")) this.as_sortlen =obj.GetInt32("sortlen");
           
            return true;
        }
	}
}
