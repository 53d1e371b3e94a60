/*
 * Extends the balance bill window with a 商品汇总/商品每日 view switch for the body grid. ue_initializtion
 * limits heads to providers of four jyfs kinds and keeps dw_2's SQL template in is_sql.
 * radio_CheckedChanged records the mode in is_type, substitutes it for :is_type in a copy of that
 * template and reloads dw_2, and the query hooks pass is_type on as type.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_balance_lycomm : w_bill_balance
    {
        /// <summary>
        /// Current view mode; empty until a radio choice is handled.
        /// </summary>
        string is_type = string.Empty;
        /// <summary>
        /// dw_2's SQL with :is_type still in place; each mode switch starts from it, so
        /// substitutions never pile up.
        /// </summary>
        string is_sql = string.Empty;

        public w_bill_balance_lycomm()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox d_box = CreateHRedioBox("商品汇总,商品每日", "商品汇总", 10, "");
            this.splitContainer1.Panel2.Controls.Add(d_box);
            d_box.Text = "查询方式";
            d_box.BringToFront();
            d_box.Location = new System.Drawing.Point(10, 25);
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.dw_2.DataWindowObject = "dw_bill_balance_lycomm";

            string ls_new = " and exists(select 1 from provider where provider.code=balance_fath.provider and provider.jyfs in ('联营','租赁','经销','代销'))";
            this.dw_1.is_sql = base_function.gf_add_where(this.dw_1.is_sql, ls_new);
            this.dw_2.iSort = "";
            // Captured after dw_2's object and the head filter are set, so the template is the one
            // for dw_bill_balance_lycomm.
            this.is_sql = dw_2.is_sql;

        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_condition = string.Empty;

            if (ls_value.ToString() == string.Empty)
                return "   ";

            switch (ls_item)
            {
                case "billid":      //单据编号
                    // Values are escaped with SqlText and matched as substrings: billid 123 finds
                    // heads with any balance_chi voucher containing 123.
                    ls_condition = string.Format(" and balance_fath.id in (select id from balance_chi where balance_chi.voucher like '%{0}%') ", SqlText(ls_value));
                    break;
                case "jyfs":        //经营方式
                    ls_condition = string.Format(" and balance_fath.provider in (select code from provider where jyfs like '%{0}%') ", SqlText(ls_value));
                    break;
                default:
                    ls_condition = base.AddCondition(ls_item, ls_value);
                    break;

            }
            return ls_condition;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_cxfs = string.Empty;
            string ls_column = string.Empty;
            string ls_dropcolumn = string.Empty;
            string ls_sql = string.Empty; //查询字符串

            if (sender != null && sender is string)
            {
                ls_cxfs = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked)
                    return;

                ls_cxfs = (sender as RadioButton).Tag.ToString();
            }
            this.SetControlStyle(this.dw_2, "NO");

            // Each list names the columns kept for that mode; 商品每日 adds busdate to the 商品汇总 set.
            switch (ls_cxfs)
            {
                case "商品汇总":
                    ls_column = "main_barcode,code,name,organ,htrate,rate,amount,sum_cost,sum_price,id,sum_zj,tax,";
                    is_type = ls_cxfs;
                    break;
                case "商品每日":
                    ls_column = "main_barcode,code,name,organ,htrate,rate,amount,sum_cost,sum_price,id,sum_zj,tax,busdate,";
                    is_type = ls_cxfs;
                    break;
            }

            if (ls_column == string.Empty)
            {
                ls_column = string.Join(",", this.dw_2.config
                        .FindAll(row => ls_dropcolumn.IndexOf("," + row.GetString("name") + ",") >= 0)
                        .Select(row => row.GetString("name"))
                        ) + ",";
            }
            else
            {
                ls_column = "," + ls_column + ",compute_1,";
                ls_column = "," + string.Join(",", this.dw_2.config
                        .FindAll(row => ls_column.IndexOf("," + row.GetString("name") + ",") < 0)
                        .Select(row => row.GetString("name"))
                        ) + ",";
            }

            // The mode is quoted into the SQL, e.g. :is_type becomes '商品每日'; is_type only takes
            // the two mode names, and keeps its last value for any other input.
            ls_sql = is_sql.Replace(":is_type", "'" + is_type + "'");
            this.dw_2.is_sql = ls_sql;

            this.dw_2.Modify("compute_8.visible=1");
            this.dw_2.Modify("compute_8.x=338");

            // Dropdowns are reloaded and one blank row is inserted, so the grid is not empty
            // before retrieval.
            base.DataWindowChildLoadInfo(null, this.dw_2, "", "local", "NO", "no");
            dw_2.InsertRow(0);

            this.dw_2.SetRedrawOn();
        }

        //商品汇总与商品每日切换
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // Default query arguments carry the operator and the current mode, so a query uses
            // whichever mode was last chosen.
            qs["operator"] = op_code;
            qs["type"] = is_type;
        }

        //商品汇总与商品每日查询字段
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            bool ret = false;
            ret = base.ModifyQueryData(obj);
            // A failed base check returns false here, before type is set.
            if (!ret)
                return false;
            if (obj == null) obj = new g.xdic();
            obj["type"] = is_type;
            return true;
        }
    }
}
