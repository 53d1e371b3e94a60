/*
 * Posts sales through two trees. The source tree lists sales dates, with the organs that have
 * sales under each date. The "汇总登帐" button walks the target tree from root to date to organ. For
 * each leaf tagged "date:organ" it runs up_sell_reced and then up_sell_acc, then rebuilds both
 * trees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.ServiceProcess;

using System.Drawing.Printing;


using Jalmevik;
using static Jalmevik.Forest.Tiger.Program;

 
namespace Jalmevik.Forest.Tiger
{
    internal class w_sell_verify : w_basic_tree
    {
        public w_sell_verify()
        {
            this.is_MenuItems = "";
        }

        /// <summary>
        /// 窗口框架布局
        /// </summary>
        public override void SetFormLayout()
        {
            int bx = 0, by = 10;

            base.SetFormLayout();

            #region 函数体 
            Panel panelButton = CreateHButtonPanel("汇总登帐,取  消", 20, 0);
            this.Controls.Add(panelButton);
            panelButton.BringToFront();
            // Centres the buttons across both trees. For example, with TSource.Left 10,
            // TTarget.Right 610 and a panel width of 200, bx = 10 + (600-200)/2 = 210. The panel
            // sits 40 pixels above the trees, and the form is sized to leave 50 pixels to the
            // right and 100 below.
            bx = TSource.Left + (TTarget.Right - TSource.Left - panelButton.Width) / 2;
            by = TSource.Top - 40;
            panelButton.Location = new Point(bx, by);
            this.Width = TTarget.Right + 50;
            this.Height = TTarget.Bottom + 100;
            #endregion
        }

        //加载目标数据
        public override void LoadDataWindowData(Object obj1)
        {
            string sql = string.Empty;
            string selldate = string.Empty;
            string organ = string.Empty;
            // Both trees are cleared and given one root titled "销售日期". Later code walks the target
            // from this root.
            TreeTitle = "销售日期";
            TreeSource.Nodes.Clear();
            TreeTarget.Nodes.Clear();
            TreeNode theNode = null;
            theNode = new TreeNode(this.TreeTitle);
            this.TreeSource.Nodes.Add(theNode);
            theNode = new TreeNode(this.TreeTitle);
            this.TreeTarget.Nodes.Add(theNode);

            //以日期为根
            sql = @"select date_format(sell_waste_day.selldate,'%Y-%m-%d') as selldate
				from sell_waste_day 
				where sell_waste_day.type in ('单品销售','退货','更正')  
				group by date_format(sell_waste_day.selldate,'%Y-%m-%d')";
            // The as-cast gives null if the result is not a List<g.xdic>. The foreach would then
            // throw, so the query helper must return a list.
            List<g.xdic> json = zg.GetSQLJSon(sql) as List<g.xdic>;
            foreach (g.xdic jj in json)
            {
                TreeNode childNode = null;
                selldate = ForestJson.GetItem(jj, "selldate");
                childNode = new TreeNode(selldate);
                TreeSource.Nodes[0].Nodes.Add(childNode);

                // The half-open range from selldate to the next day covers every time within that
                // day. Results are grouped by branch, and the organ column supplies the child
                // node's text.
                sql = string.Format(@"select sys_depart.organ,sum(sell_waste_day.sum_sell) from sell_waste_day,sys_depart
					where sell_waste_day.selldate>='{0}' and sell_waste_day.selldate<date_add('{0}',interval 1 day)
						and sell_waste_day.depart=sys_depart.code
						and sell_waste_day.type in ('单品销售','退货','更正')  
						group by sys_depart.branch_id", selldate);
                List<g.xdic> json1 = zg.GetSQLJSon(sql) as List<g.xdic>;
                foreach (g.xdic jj1 in json1)
                {
                    TreeNode childNode1 = null;
                    organ = ForestJson.GetItem(jj1, "organ");
                    childNode1 = new TreeNode(organ);
                    // The tag format "date:organ" is the only data the posting step reads. A
                    // yyyy-MM-dd date has no colon, so splitting on ':' gives exactly two parts.
                    childNode1.Tag = selldate + ":" + organ;
                    childNode.Nodes.Add(childNode1);
                    TreeSource.ExpandAll();
                }
            }
        }

        //重载按键事件
        public override void RightMenuClicked(object sender, System.EventArgs e)
        {
            string item = string.Empty;
            string strTagText = string.Empty;
            string sql = string.Empty;
            string depart = string.Empty;
            string selldate = string.Empty;

            #region 自定义函数体 
            if (sender is Button)
            {
                Button button = sender as Button;
                // The button Tag carries the command. "取  消" has two inner spaces to match the
                // panel's caption.
                item = button.Tag.ToString();
            }
            switch (item)
            {
                case "取  消":
                    this.Close();
                    break;
                case "汇总登帐":
                    //遍历目标列表的所有树结点
                    foreach (TreeNode tn1 in this.TreeTarget.Nodes)
                    {
                        foreach (TreeNode tn2 in tn1.Nodes)
                        {
                            foreach (TreeNode tn3 in tn2.Nodes)
                            {
                                if (tn3.Tag == null) continue;
                                strTagText = tn3.Tag.ToString();
                                string[] tmpAry = strTagText.Split(new char[] { ':' });
                                if (tmpAry.Length != 2)
                                {
                                    continue;
                                }
                                selldate = tmpAry[0];
                                depart = tmpAry[1];
                                // The second tag part is passed as the procedure's third argument,
                                // and '%' as the fourth.
                                sql = string.Format("execute up_sell_reced '{0}','{1}','{2}','%'", SYS.corpid, selldate, depart);
                                try
                                {
                                    u_infobox.setinfo(string.Format("正在处理{0}退货......", selldate));
                                    if (!zg.ExecuteProc(sql))
                                    {
                                        MsgBox.ShowError("销售退货处理失败:" + zg.ErrorMessage);
                                        return;
                                    }
                                }
                                catch (Exception er)
                                {
                                    MsgBox.ShowError("销售退货处理失败：" + er.Message);
                                    return;
                                }
                                finally
                                {
                                    u_infobox.setinfo("");
                                }
                                // The same arguments are reused for sales posting by swapping the
                                // procedure name, so each leaf has its returns handled before its
                                // sales. Any failure returns at once, leaving earlier leaves
                                // posted and skipping the rest, the success message and the
                                // reload.
                                sql = sql.Replace("up_sell_reced", "up_sell_acc");
                                try
                                {
                                    u_infobox.setinfo(string.Format("正在处理{0}销售......", selldate));
                                    if (!zg.ExecuteProc(sql))
                                    {
                                        MsgBox.ShowError("销售登帐处理失败:" + zg.ErrorMessage);
                                        return;
                                    }
                                }
                                catch (Exception er)
                                {
                                    MsgBox.ShowError("销售登帐处理失败：" + er.Message);
                                    return;
                                }
                                finally
                                {
                                    u_infobox.setinfo("");
                                }
                            }
                        }
                    }
                    MsgBox.Show("登帐成功！");
                    // Reloading rebuilds both trees from the database, so the target tree starts
                    // empty again.
                    this.LoadDataWindowData(null);
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
            #endregion
        }
    }
}
