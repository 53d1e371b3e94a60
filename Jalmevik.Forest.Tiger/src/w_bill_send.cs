/*
 * Goods distribution bill window on `w_bill_move`. The constructor registers a purchase-price
 * update option and a remark option, sets the bill code, type and title, and sets the right-click
 * menus. The outgoing department dropdown (`export`) is filtered to this organ's rows with grade
 * '是' and nature 'S2'. The filter applies when the field takes focus and after a new bill is
 * added, where a single match is filled in. The "产成品自动转换" menu entry saves, checks for
 * finished-product lines with no `acceptid`, runs `up_product_process`, and opens the resulting
 * processing bills.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using g;
using System.Data;
using System.Collections.Generic;

namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_send : w_bill_move
    {
        public w_bill_send()
        {
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>(){ 
                        new xdic(new object[]{
                        "code","ACC_ADC",
                        "title","更新资料进价",
                        "type","listbox",
                        "value","不更新\t不更新/更新生鲜Plu商品\t生鲜Plu商品/更新非特供价商品\t非特供价商品/更新所有商品\t所有商品",
                        "default","不更新",
                        "tips","若进行更新,则在审核单据后,以本单据中的进价更新该厂商资料中的进价!"
                    }),
                     new xdic(new object[]{
                        "code","remark",
                        "title","备注",
                        "type","text",
                        "value","",
                        "default",""
                    })
            };

            

       
            // Bill metadata is set in the constructor here, not in `ue_initializtion`.
            is_bill_code = "bill_111";
            is_bill_type = "商品配送单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);

            this.dw_1.RightMenu = "新增,删除,-,审核,取消审核,查询,打印,价签打印,-,检索商品,批量设置";
            // "产成品自动转换" from this more-menu list is the only entry handled by this class's
            // `RightMenuClicked`.
            this.dw_1.RightMoreMenu = "SQL高级检索&-&全部审核&全部取消&-&删除全部单据&产成品自动转换";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Redraw is paused around `Modify` while the header title text is changed.
            this.dw_1.SetRedrawOff();
            this.dw_1.Modify("t_billname.text='商品配送单管理'");
            this.dw_1.SetRedrawOn();
        }

        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            // With no current row, an empty header id or a verified bill, nothing is filtered. The
            // base handler is not called either, for any column.
            if (dw_1.il_CurrentRow <= 0) return;
            string ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty) return;
            if (ib_verify) return;
            DataWindowChild ldwc_child = null;

            string ls_filter = string.Empty;
            switch (e.ColumnName)
            {
                case "export":
                    ldwc_child = this.dw_1.GetChild(e.ColumnName);
                    ls_filter = string.Format("branch_id='{0}' and grade='是' and nature='S2'", SYS.organ_code);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            if (ls_filter != string.Empty)
            {
                ldwc_child.SetFilter(ls_filter);
                ldwc_child.Filter();
            }
        }

        public override bool uf_afteradd()
        {
            if (dw_1.DataWindowColumnExists("export"))
            {
                DataWindowChild ldwc_child = this.dw_1.GetChild("export");
                string ls_filter = string.Format("branch_id='{0}' and grade='是' and nature='S2'", SYS.organ_code);
                ldwc_child.SetFilter(ls_filter);
                ldwc_child.Filter();
                // Only a single matching department is filled in automatically; a null code there
                // gives an empty string.
                if (ldwc_child.RowCount == 1)
                    this.dw_1.SetItemString(dw_1.il_CurrentRow, "export", ldwc_child.IsItemNull(1, "code") ? string.Empty : ldwc_child.GetItemString(1, "code"));
            }
            return true;
        }

        public override void RightMenuClicked(object sender, System.EventArgs e)
        {
            string ls_objname = string.Empty;
            string ls_procname = string.Empty;
            string ls_result = string.Empty;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_sort = string.Empty;
            string ls_code = string.Empty;

            ToolStripMenuItem mi;
            // Dispatch is by the menu item's text; any other sender leaves the name empty and goes
            // to the base handler.
            if (sender is System.Windows.Forms.ToolStripMenuItem)
            {
                mi = sender as System.Windows.Forms.ToolStripMenuItem;
                ls_objname = mi.Text;
            }
            switch (ls_objname)
            {
                #region//系统预制
                case "产成品自动转换":
                    // Saves first, then requires an unverified bill with an id.
                    if (!this.ue_save()) return;
                    if (this.ib_verify) return;
                    if (this.is_billid == string.Empty) return;
                    // Looks for any line of this bill whose commodity nature is '产成品' and whose
                    // `acceptid` is empty. If none exist, it returns without a message.
                    ls_procname =
                        string.Format("select 1 from billdata_chi where  id='{0}' and exists(select 1 from commodity where commodity.code=billdata_chi.code and commodity.nature='产成品') and ifnull(acceptid,'')=''", is_billid);
                    ls_result = zg.GetString(ls_procname);
                    if (ls_result == string.Empty) return;
                    xdic xd_para = new xdic(new object[]{
                                        "billid",is_billid, "corpid",SYS.corpid, "operator",op_name
                                        });
                    try
                    {
                        // Passes bill id, corp id and operator name as named parameters.
                        ls_result = zg.GetProcResult("up_product_process", xd_para);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("商品校验失败：" + ex.Message);
                        return;
                    }

                    if (ls_result.Length < 5)
                    {
                        MsgBox.Show("无数据生成!");
                    }
                    else
                    {
                        // Same id-list conversion as elsewhere: A1,A2 becomes 'A1','A2' for the IN
                        // condition used to open the processing bills.
                        ls_result = "'" + ls_result + "'";
                        ls_result = ls_result.Replace("',", "'").Replace(",", "','").Replace("\r\n", "").Replace("\n", "");
                        ls_procname = string.Format(" and freshprocess_fath.id in ({0}) ", ls_result);
                        MsgBox.Show("数据生成成功!");
                        this.OpenChildWindow("w_bill_freshprocess", "M", null, ls_procname,null);
                    }


                    break;
                #endregion
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }


        }


    }
}
