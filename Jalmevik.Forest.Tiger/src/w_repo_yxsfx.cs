/*
 * Offers three query modes through a radio group and keeps the chosen tag in is_cxfs.
 * ModifyQueryData adds that tag to the query as "cxfs". It also points the organ column's
 * drop-down at the lookup DataWindow for that mode and reloads its child data, so codes in the
 * column display the matching names.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_yxsfx : w_basic_zgreport
    {
        public string is_cxfs = "门店";

        public w_repo_yxsfx()
        {

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            QuickBox.Visible = false;
            label1.Visible = false;

            // The second argument equals the initial value of is_cxfs.
            GroupBox rdo_cxfs = CreateHRedioBox("门店,部门,类别", "门店", 30, "");
            this.panel1.Controls.Add(rdo_cxfs);

            rdo_cxfs.Location = new System.Drawing.Point(40, (panel1.Height - rdo_cxfs.Height) / 2);
            rdo_cxfs.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.DSTable = "commodity";
            this.is_query_window = "dw_acc_sell_query";
            this.dw_report.DataWindowObject = "dw_repo_yxsfx";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_tag = string.Empty;

            string ls_filter = string.Empty;
            string ls_sort = string.Empty;
            string ls_column = string.Empty;
            string ls_org = string.Empty;
            string ls_filter1 = string.Empty;
            string ls_sort1 = string.Empty;

            // Accepts either a tag string passed in directly or a RadioButton. A button being
            // unchecked is ignored, so only the newly selected button's tag is stored.
            if (sender != null && sender is string)
            {
                as_tag = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                as_tag = (sender as RadioButton).Tag.ToString();
            }

            is_cxfs = as_tag;

        }

        public override bool ModifyQueryData(g.xdic obj = null)
        {
            bool lb_return = false;

            string ls_dw = string.Empty;

            if (obj == null) obj = new g.xdic();

            lb_return = base.ModifyQueryData(obj);

            obj["cxfs"] = is_cxfs;

            try
            {
                // Any tag other than 部门 or 类别, including 门店, uses the organization lookup.
                switch (is_cxfs)
                {
                    case "部门":
                        ls_dw = "d_dddw_depart";
                        break;
                    case "类别":
                        ls_dw = "d_dddw_comm_sort";
                        break;
                    default:
                        ls_dw = "d_dddw_sys_organ";
                        break;
                }

                dw_report.SetRedrawOff();

                dw_report.Modify(string.Format("organ.dddw.name='{0}'", ls_dw));
                dw_report.Modify("organ.dddw.displaycolumn=name");
                dw_report.Modify("organ.dddw.datacolumn=code");
                dw_report.Modify("organ.dddw.AutoRetrieve=yes");

                DataWindowChildLoadInfo(null, dw_report, "organ", "local", "no", "no");

                
            }
            catch
            {
            }
            finally
            {
                // Redraw is turned back on even when a Modify call or the reload throws, since the
                // catch swallows the error.
                dw_report.SetRedrawOn();
            }
           
            // Returns the base result; the drop-down changes do not affect it.
            return lb_return;
        }
    }
}
