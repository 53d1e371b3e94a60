/*
 * Commodity report with three modes, 保质期, 包装规格 and 产地, chosen from a radio group that replaces the
 * hidden quick box. The chosen mode is sent as the type key of the default query data.
 * Initialisation points the window at the commodity table and dw_commodity_suggest. The connection
 * goes over HTTP to the support host on port 7299.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_commodity_suggest : w_basic_zgreport
    {
	   public string is_type = "保质期";
	   
	   public w_commodity_suggest()
		{
		     
		}


        public override void SetFormLayout()
        {
            GroupBox rb;
            base.SetFormLayout();

            rb=CreateHRedioBox("保质期,包装规格,产地","保质期",10,"");
            panel1.Controls.Add(rb);
            rb.Location=new Point(QuickBox.Right + 20,(panel1.Height - rb.Height) / 2);
            rb.Text="查询方式";

            this.QuickBox.Visible=false;
            this.QuickBox.Visible=false;

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity"; //检索方式理由 
            is_query_window = "dw_datum_commodity_query"; 
            this.dw_report.DataWindowObject = "dw_commodity_suggest";

        }




        public override Boolean ConnectToServer(ref IForestConnection zg1, String ShopCode)

        {
            String ConnectionString, ServerNameStr;

            ConnectionString = "HTTP";

            if (ConnectionString.ToUpper() == "HTTP")
            {
                zg1 = new HttpConnection();

                ServerNameStr = ServerInfo.SupportHost;
                // A failed connect shows the connection's error message and returns false, so no
                // query runs.
                if (!zg1.Connect(ServerNameStr, 7299))
                {
                    MsgBox.ShowError("服务器连接失败:" + zg1.ErrorMessage);
                    return false;
                }
            }
            return true;
        }


        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // The mode chosen in the radio group travels to the server under type.
            qs["type"] = is_type;
        }
		#region radio_CheckedChanged(object,System.EventArgs)   内部     RadioButton选择改变触发事件~
        public override void radio_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            string ls_type;

            if (!((RadioButton)sender).Checked) return;

            // The mode is taken from the button's caption, so it must match the texts given to
            // CreateHRedioBox.
            ls_type = ((System.Windows.Forms.RadioButton)(sender)).Text;
            is_type = ls_type;
        }
        #endregion
    }

}
