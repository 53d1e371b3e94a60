/*
 * Builds a sales report that is summed by salesperson, summed by commodity, or shown as detail
 * rows, depending on a three-way radio group. Each choice reloads the same DataWindow and hides
 * every column outside that mode's list. is_type holds the chosen mode and is sent to the query as
 * "type", so the radio choice and the retrieved data stay in step. OnLoad replays the current mode
 * through radio_CheckedChanged with a string sender, which sets up the columns before any query
 * runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;

using Sybase.DataWindow;




namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_comm_seller 的摘要说明
    /// </summary>
    internal class w_repo_comm_seller : w_basic_zgreport
    {
        /// <summary>
        /// Holds the current mode. It is also the default radio selection and the "type" value
        /// written by ModifyDefaultQueryData.
        /// </summary>
        public string is_type = "营业员汇总";

        public w_repo_comm_seller()
        {


        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A string sender takes the same path as a clicked button but needs no RadioButton
            // instance.
            this.radio_CheckedChanged(this.is_type, null);
        }

        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            // The radio texts must match the case labels in radio_CheckedChanged exactly, because
            // that handler switches on the button text.
            GroupBox gxbox = CreateHRedioBox("营业员汇总,商品汇总,明细", "营业员汇总", 10, "");
            this.panel1.Controls.Add(gxbox);
            gxbox.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - gxbox.Height) / 2);
            gxbox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";  //数据表名

            is_query_window = "dw_repo_seller_query";
            this.dw_report.DataWindowObject = "dw_repo_comm_seller";


        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            qs["type"] = this.is_type;

        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            string dataobject = string.Empty;
            string ls_include = string.Empty;
            if (sender is string)
            {
                ls_text = sender as string;
            }
            else
            {
                // Unchecking a button raises this event too; only the newly checked button gets
                // past this line.
                if (!(sender as RadioButton).Checked) return;
                ls_text = (sender as RadioButton).Text;
            }
            dw_report.SetRedrawOff();
            dataobject = dw_report.DataWindowObject;

            // Clearing the object and assigning it again reloads its definition. This makes the
            // columns hidden by the previous mode visible again before this mode hides its own
            // set.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = dataobject;
            dw_report.Reset();
            switch (ls_text)
            {
                case "营业员汇总":
                    is_type = ls_text;
                    // Both ends carry commas so the lookup below matches whole names only:
                    // ",code," is not found inside ",main_barcode,".
                    ls_include = ",compute_1,busdate,date_6,organ,seller,amount,sum_price,sum_tc,compute_11,compute_4,date_3,";
                    dw_report.Modify("DataWindow.Trailer.1.Height=0");
                    break;
                case "商品汇总":
                    is_type = ls_text;
                    ls_include = ",compute_1,organ,seller,code,main_barcode,name,spec,unit,amount,sum_price,sum_tc,compute_11,compute_4,date_3,";
                    dw_report.Modify("DataWindow.Trailer.1.Height=0");
                    break;
                case "明细":
                    is_type = ls_text;
                    ls_include = ",compute_1,busdate,date_6,organ,seller,code,main_barcode,name,spec,unit,amount,sum_price,rate,sum_tc,compute_11,compute_4,date_3,";
                    dw_report.Modify("DataWindow.Trailer.1.Height=0");
                    break;
            }

            // An unknown text leaves the list empty, so no column is hidden and is_type keeps its
            // old value.
            if (ls_include != string.Empty)
            {
                foreach (DataWindowColumn dwc in dw_report.dwColumn)
                {
                    if (ls_include.IndexOf("," + dwc.ColumnName + ",") < 0)
                    {
                        try
                        {
                            // A Modify error on one column is swallowed so that the remaining
                            // columns are still hidden.
                            dw_report.Modify(dwc.ColumnName + ".visible=0");
                        }
                        catch { }
                    }
                }
            }
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();

        }
    }
}
