/*
 * Stock analysis report on billdata_fath. The quick box is replaced by a five-option
 * statistics-type radio box (default 畅销商品库存) and a 存货统计 button. The chosen type is kept in
 * ls_Filter1, and ModifyQueryData sends it as "type" with each query. After every successful
 * refresh, ue_refresh makes the report editable.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stockfx : w_basic_zgreport
    {
        /// <summary>
        /// The statistics type sent as "type". It stays empty until a type radio reports being
        /// checked.
        /// </summary>
        public string ls_Filter1 = string.Empty;
        public string ls_Filter2 = string.Empty;
        
        public w_repo_stockfx()
        { 
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox gbox = CreateHRedioBox("滞销商品统计,断档商品分析,畅销商品库存,必备商品库存分析,销售库存分析", "畅销商品库存", 10);
            panel1.Controls.Add(gbox);
            QuickBox.Visible = false;
            label1.Visible = false;
            gbox.Location = new System.Drawing.Point(6, (panel1.Height - gbox.Height) / 2);
            gbox.Text = "统计类型";

            Button button = CreateButton("存货统计");
            panel1.Controls.Add(button);
            button.Location = new System.Drawing.Point(gbox.Right + 12, gbox.Top + (gbox.Height - button.Height) / 2+4);
        }

        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            is_query_window = "dw_repo_stockfx_query";
            // Unlike the sibling reports, the library list and object are set here before
            // base.ue_initializtion runs.
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_stockfx";
            base.ue_initializtion();
        }

        public override bool ModifyQueryData(g.xdic obj = null)
        {
            // A null dictionary is passed on to the base unchanged, with no type added.
            if (obj != null) obj["type"] = ls_Filter1;
            return base.ModifyQueryData(obj);
        }

        public override bool ue_refresh()
        {
            if (!base.ue_refresh())
                return false;

            // Runs only when the base refresh succeeds, and makes the report editable after each
            // refresh.
            dw_report.Modify("datawindow.Readonly='no'");

            return true;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_name = string.Empty;

            RadioButton radio = sender as RadioButton;
            // Unchecked events return early, so only the newly checked radio updates the layout or
            // ls_Filter1.
            if (radio.Checked == false)
                return;

            ls_radio_name = radio.Tag.ToString();
            switch (ls_radio_name)
            {
                case "明细":
                    if (dw_report.DataWindowObject != "dw_repo_acc_stock_mx")
                    {
                        dw_report.DataWindowObject = "dw_repo_acc_stock_mx";
                        dw_report.Modify("datawindow.Readonly='yes'");    
                    }
                    break;
                case "汇总":
                    if (dw_report.DataWindowObject != "dw_repo_acc_stock")
                    {
                        dw_report.DataWindowObject = "dw_repo_acc_stock";
                        dw_report.Modify("datawindow.Readonly='yes'");
                    }
                    break;
                default:
                    // The statistics type (滞销商品统计 ...) goes with the next query as type.
                    ls_Filter1 = ls_radio_name;
                    break;
            }
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
        }
    }
}
