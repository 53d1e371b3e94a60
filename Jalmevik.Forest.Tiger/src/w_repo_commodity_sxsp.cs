/*
 * Reports sales of trial or new products per outlet and product, and turns selected rows into
 * withdrawal or deletion bills. The radio box built in SetFormLayout sets a commodity style range
 * in as_style1 and as_style2 through radio_CheckedChanged. ModifyQueryResult sums matching sales
 * and returns from the account table over the query's dates and filters. It writes those totals
 * into the matching organ and code rows of dw_temp and passes dw_temp's data to the base in place
 * of obj. AddCondition supplies the query conditions on sell_data, provider_price and commodity,
 * and RightMenuClicked builds a header and detail lines from the selected rows, writes them and
 * opens the bill window for that action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Web;
using System.Drawing;
using System.Data;
using Jalmevik.Forest.Tiger;
using g;

namespace Jalmevik.Forest.Tiger
{
     //--试销商品销售统计--
     public class w_repo_commodity_sxsp : w_basic_zgreport
     {
         //扩展函数
	     #region Define
	     public w_repo_commodity_sxsp ( )
	     {
	     }
        /// <summary>
        /// Style range filtered on commodity.style: 1..1 for trial products, 0..99 for new
        /// products; radio_CheckedChanged switches between them.
        /// </summary>
        public Int32 as_style1 = 1, as_style2 = 1;  //1试销商品,99新品

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // radio_CheckedChanged compares each button's Tag with these same two texts, so they
            // must stay identical. The preselected trial option agrees with the initial range
            // 1..1, so the first query counts trial products before any click.
            GroupBox k = CreateHRedioBox("试销商品销售统计,新品销售统计", "试销商品销售统计", 5) ;
            this.panel1.Controls.Add(k);
            // Centres the radio box vertically in panel1, just right of the quick box.
            this.Location = k.Location = new Point(QuickBox.Right + 10, (this.panel1.Height - k.Height) / 2);
            k.Text = "查询方式";
        }

         public override void ue_initializtion()
         {
             this.DSTable = "sell_data";
             this.is_query_window = "dw_acc_sellmx_query";
             // DSTable and the query window are set before base initialisation, unlike the other
             // screen.
             base.ue_initializtion();

             // The report object is set after base initialisation has run, so this assignment is
             // the one in effect.
             this.dw_report.DataWindowObject = "dw_repo_commodity_sxsp"; 

             // Menu text entries; the & separators split items and - adds a divider, and the item
             // texts must match the RightMenuClicked cases.
             this.dw_report.RightMoreMenu = "SQL高级检索&-&商品撤柜&商品删除";
         }

         /// <summary>
         /// 重载参数录入表达式
         /// </summary>
         /// <param name="ls_item"></param>
         /// <param name="ls_value"></param>
         /// <returns></returns>
         public override string AddCondition(string ls_item, string ls_value)
         {
             string ls_where = string.Empty, ls2 = string.Empty;

             // A full-width space is turned into an ordinary space before trimming, so input of
             // only such spaces counts as empty.
             ls_value = ls_value.Replace("　"," ").Trim();
             // An empty item or value returns an empty string, so a blank query field adds no
             // condition.
             if (ls_item == string.Empty || ls_value == string.Empty)
                 return ls_where;

             // Items are compared in lower case, so Organ and organ give the same condition.
             switch (ls_item.ToLower())
             {
                 case "organ":
                     // Outlet and department match exactly here, while ModifyQueryResult matches
                     // them on account by prefix.
                     ls_where += string.Format(" and sell_data.organ='{0}' ", SqlText(ls_value));
                     break;
                 case "depart":
                     ls_where += string.Format(" and sell_data.depart='{0}' ", SqlText(ls_value));
                     break;
                 case "provider":
                     // The supplier matches by prefix, so 10 also matches 101 and 1002.
                     ls_where += string.Format(" and provider_price.provider like '{0}%' ", SqlText(ls_value));
                     break;
                 case "startdate":
                     // These dates filter on commodity.recdate. The sale period is applied
                     // separately to account.busdate in ModifyQueryResult.
                     ls_where += string.Format(" and commodity.recdate>='{0}' ", SqlText(ls_value));
                     break;
                 case "enddate":
                     // One day is added to the end date so records timestamped during that day are
                     // still included.
                     ls_where += string.Format(" and commodity.recdate<=date_add('{0}',interval 1 day) ", SqlText(ls_value));
                     break;
                 default:
                     // Other items go to the base class. Assigning rather than appending gives the
                     // same result because ls_where is still empty here.
                     ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }

             return ls_where;
         }

        //修改查询结果
        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string ls_cols = string.Empty, ls_obj = string.Empty;
            bool lb_flag = false;
            List<xdic> lt = null;
            string ls = string.Empty, ls2 = string.Empty;
            string ls_where = string.Empty, ls_tag = string.Empty, ls_old_query = string.Empty;
            Int32 ii = 0;
            StringBuilder sql1 = new StringBuilder();

            try
            {
                // Redraw is switched off for the whole update and restored in the outer finally,
                // even if the base call throws.
                dw_temp.SetRedrawOff();

                // Any exception while building or running the sales query is caught and dropped,
                // leaving lt null so the base receives obj unchanged.
                try
                {
                    ls_old_query = string.Empty;

                    // Sales per outlet and product for the selected style range, later merged into
                    // dw_temp on organ and code.
                    ls = string.Format(@"select 
							account.organ,
							account.code,
							sum(account.amount) as amount,
							sum(account.sum_cost) as sum_cost,
							sum(account.sum_price) as sum_price
						from account inner join commodity on commodity.style>={0} and commodity.style<={1} and commodity.code=account.code
						where 1=1 ", as_style1,as_style2);

                    // Only the date part is kept, formatted yyyy-MM-dd. A missing or null date
                    // leaves that end of the period open.
                    if (jquery.ContainsKey("startdate") && jquery["startdate"] != null) ls += string.Format(" and account.busdate>='{0}' ", jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"));
                    if (jquery.ContainsKey("enddate") && jquery["enddate"] != null) ls += string.Format(" and account.busdate<='{0}' ", jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));

                    // Only organ, provider and depart are applied as prefix filters; dates are
                    // handled above and other keys are ignored.
                    foreach (var pair in jquery)
                    {
                        // Null and empty values are skipped, so no bare like '%' clause is added.
                        if (pair.Value == null) continue;
                        if (pair.Value.ToString() == string.Empty) continue;
                        switch (pair.Key.ToLower())
                        {
                            case "organ":
                            case "provider":
                            case "depart":
                                break;
                            default:
                                continue;
                        }

                        // The key becomes the column name, and the switch above lets only the
                        // three listed keys reach this line. For example, organ=01 adds and
                        // account.organ like '01%'.
                        ls += string.Format(" and account.{0} like '{1}%' ", pair.Key, SqlText(pair.Value.ToString()));
                    }

                    // Sales and returns are summed together, so returns reduce the totals.
                    ls += " and account.resume in ('销售','销售退货') group by account.organ,account.code";

                    // The result is cast with as, so anything other than a list leaves lt null and
                    // dw_temp untouched.
                    lt = zg.GetSQLJSon(ls) as List<xdic>;
                }
                catch { }

                ls_where = "organ,code";
                // With no sales rows lb_flag stays false, and obj goes to the base exactly as
                // received.
                if (lt != null && lt.Count > 0)
                {
                    // Rows are matched on organ and code, and only the three totals are
                    // overwritten.
                    dw_temp.UpdateFromJson(lt, ls_where, "amount,sum_cost,sum_price", "", 1, 999999); ;
                    lb_flag = true;
                }

                if (lb_flag)
                {
                    // dw_temp's data text stands in for obj, so the base builds its result from
                    // the updated totals.
                    ls_obj = dw_temp.Describe("DataWindow.Data");
                    obj = ls_obj;
                }

                // The method returns whatever the base produces from obj.
                ls = base.ModifyQueryResult(zg1, obj);
            }
            finally
            {
                dw_temp.SetRedrawOn();
            }

            return ls;
        }     

         /// <summary>
         /// 右键菜单
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
         public override void RightMenuClicked(object sender, EventArgs e)
         {
             string ls_name = string.Empty;
             string ls = string.Empty;
             string ls_billid = string.Empty;
             string ls1 = string.Empty;
             string ls_organ = string.Empty;
             string ls_codes = string.Empty;
             string ls2 = string.Empty;
             string ls_fun = string.Empty;
             Int32 i = 1;
             xdic rec = new xdic();
             List<xdic> lt = null;
             StringBuilder ls_sql = new StringBuilder();


             // Only menu items set ls_name. A button or other sender leaves it empty and falls
             // through to the base handler.
             if (sender is ToolStripMenuItem)
                 ls_name = (sender as ToolStripMenuItem).Text;

             switch (ls_name)
             {
                 case "商品撤柜":
                 case "商品删除":
                     // The bill is built from the rows selected in the report. With none selected,
                     // the action stops before a bill number is taken.
                     lt = dw_report.ExportJson(1, dw_report.RowCount, "isSelected()");
                     if (lt == null || lt.Count <= 0) return;

                     // Deletion is allowed only when CenterID is empty, that is, at head office.
                     if (ls_name == "商品删除" && CenterID != string.Empty)
                     {
                         MsgBox.ShowError("仅总部才允许进行本项操作!");
                         return;
                     }

                     // Deletion draws its number from bill_003 and withdrawal from bill_046. An
                     // empty number stops the action before any statement runs.
                     ls_billid = zg.GetServerBillid(SYS.corpid, ls_name == "商品删除" ? "bill_003" : "bill_046");
                     if (ls_billid == string.Empty)
                     {
                         MsgBox.ShowError("单据号生成失败!");
                         return;
                     }

                     // Comma-joined codes of this outlet and the active outlets under it, stored
                     // as moreitem on the bill.
                     ls = string.Format("select group_concat(code) from sys_organ where (code='{0}' or centerid='{0}') and state='正常'", SqlText(SYS.organ_code));
                     ls_codes = zg.GetString(ls);

                     rec["corpid"] = SYS.corpid;
                     rec["id"] = ls_billid;
                     rec["busdate"] = DateTime.Today;
                     rec["organ_code"] = SYS.organ_code;

                     rec["operator"] = op_name;
                     rec["recdate"] = DateTime.Now;
                     rec["acctype"] = "A";

                     // Type and bill_type are picked by the same test as the number sequence, so
                     // the header, number and tables agree on the action.
                     rec["type"] = ls_name == "商品删除" ? "资料导入" : "商品部门撤除";
                     rec["bill_type"] = ls_name == "商品删除" ? "资料删除申请单" : "商品部门设置单";

                     rec["moreitem"] = ls_codes;

                     // Each selected row becomes a detail line of this bill by taking the company
                     // and the new bill id.
                     foreach (var val in lt)
                     {
                         val["corpid"] = SYS.corpid;
                         val["id"] = ls_billid;
                         // If a product has no main barcode, its own barcode is used instead.
                         val["main_barcode"] = val["main_barcode"] ?? val["barcode"];   //多码中主条码
                         // Line order is 10, 20, 30…, leaving gaps between lines.
                         val["tick"] = i * 10;
                         // Every line gets a fresh GUID as kd, so two lines for the same code stay
                         // distinct.
                         val["kd"] = base_function.GenerateGUID();
                         i++;
                     }


                     // Deletion writes the header to commodity_req_fath and the lines to
                     // commodity_req_chi. Each statement runs through GetSQLResult as soon as it
                     // is built, the header before the lines.
                     if (ls_name == "商品删除")
                     {
                         // commodity_req_fath
                         ls = ForestJson.to_sql(rec, "commodity_req_fath", "", "corpid,id,busdate,provider,organ,contractid,sort,billid,manager,operator,recdate,remark,acctype,jyfs,moreorgan,type,bill_type,organ_code", "", ";");
                         ls_sql.AppendLine(ls);
                         ls2 = zg.GetSQLResult(ls);

                         // commodity_req_chi
                         ls = ForestJson.to_sql(lt, "commodity_req_chi", "", "corpid,id,code,main_barcode,name,spec,sort,package,unit,pkgnum,conversion,costprice,price,memprice,minprice,batchprice,invoice,tradeprice,incometax,saletax,spectax,provider,producer,keepday,validay,grade,nature,costcheck,operator,recdate,pricedate,state,balance,style,otherrate,spell,invaliddate,minsend,cxfs,moditime,loseprice,moditime_fd,rate,mark,factory,sendage,season,in_date,length,width,height,weight,test_market,comm_type,jjfs,sdate_type,sale_start,sale_end,remark,authorizedno,productcode,pack_code,pack_barcode,pack_price,doseage,storage,eating,plu,kd,tick", "", ";");
                         ls_sql.AppendLine(ls);
                         ls2 = zg.GetSQLResult(ls);

                         ls_fun = "w_bill_commodity_delete";
                     }
                     else
                     {
                         // adjust_fath
                         rec["spfw"] = "";
                         // Withdrawal writes the header to adjust_fath, with spfw set to empty,
                         // and the lines to adjust_chi. Each statement runs in that order as soon
                         // as it is built.
                         ls = ForestJson.to_sql(rec, "adjust_fath", "", "corpid,id,billid,provider,contractid,vip_type,type,busdate,startdate,enddate,starttime,endtime,organ,depart,spfw,manager,operator,recdate,moreitem,remark,organ_code,bill_type", "", ";");
                         ls_sql.AppendLine(ls);
                         ls2 = zg.GetSQLResult(ls);

                         // adjust_chi
                         ls = ForestJson.to_sql(lt, "adjust_chi", "", "corpid,id,code,barcode,costprice,price,memprice,provider,contractid,stock_amou,stock_cost,remark,kd,tick", "", ";");
                         ls_sql.AppendLine(ls);
                         ls2 = zg.GetSQLResult(ls);

                         ls_fun = "w_bill_dataset";
                     }

                     MsgBox.Show("操作已完成!");

                    // The window opened is w_bill_commodity_delete after a deletion and
                    // w_bill_dataset after a withdrawal.
                    OpenChildWindow(ls_fun, "M", "", ls1, null, false, null) ;
                     break;

                 default:
                     base.RightMenuClicked(sender, e);
                     break;
             }
         }

         public override void radio_CheckedChanged(object sender, EventArgs e)
         {
             string ls_name = string.Empty;
             string ls = string.Empty;
             // A string sender selects a mode by name without a radio button. Otherwise the
             // button's Tag gives the name and must not be null.
             if (sender != null && sender is string)
             {
                 ls_name = sender as string;
             }
             else
             {
                 // Unchecking also raises this event; only the newly checked button is acted on.
                 if ((sender as RadioButton).Checked == false) return;
                 ls_name = (sender as RadioButton).Tag.ToString();
             }

             // Redraw is paused so the range change and the title edit show as one repaint.
             dw_report.SetRedrawOff();

             // A name matching neither case changes neither the range nor the title.
             switch (ls_name)
             {
                 case "试销商品销售统计":  
                     // Trial products: the style must be exactly 1.
                     as_style1 = 1;
                     as_style2 = 1;
                     dw_report.Modify("t_title.text='试销商品销售分析'");

                     break;
                 case "新品销售统计":
                     // New products: styles 0 through 99, which includes 1, so trial products
                     // count here too.
                     as_style1 = 0;
                     as_style2 = 99;
                     dw_report.Modify("t_title.text='新品销售分析'");
                     break;
             }

             dw_report.SetRedrawOn();
         }

         /// <summary>
         /// Prepares text for a single-quoted SQL literal by doubling backslashes first and then
         /// single quotes, so a'b\c becomes a''b\\c. A null value gives an empty string.
         /// </summary>
         private static string SqlText(object value)
         {
             return value == null ? string.Empty : value.ToString().Replace("\\", "\\\\").Replace("'", "''");
         }
	     #endregion
     }
}
