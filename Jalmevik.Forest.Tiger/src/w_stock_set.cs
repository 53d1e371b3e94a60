/*
 * Shows a stock replenishment report over the commodity table and turns the rows into purchase
 * orders or requisitions. The checkbox handler builds a row filter from stock conditions. The
 * filter is stored in isFilter, and SetColumnVisible applies it again. RightMenuClicked handles
 * command tags that arrive from buttons or as plain strings. Its quantity command fills amou_order
 * and pack_amount on each row, and the two bill commands then read those columns and write header
 * and line rows to billdata_fath and billdata_chi in one transaction. ItemChanged keeps
 * pack_amount and amou_order in step when either is edited by hand.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Microsoft.VisualBasic;

namespace Jalmevik.Forest.Tiger
{
	class w_stock_set : w_basic_zgreport
	{

		public w_stock_set()
		{
			DataWindowClearDate = "NO";
			RemoveObjectList = ",dw_tree,dw_excel,";
		}

		/// <summary>
		/// Holds the option checkboxes read as one text by GetGroupBoxOptions; quantity generation
		/// looks for the overwrite and whole-case entries in it.
		/// </summary>
		public System.Windows.Forms.GroupBox GbOption=null;
		/// <summary>
		/// Holds the radio buttons that choose how quantities are generated; a custom-days option
		/// carries its day-count TextBox in Tag.
		/// </summary>
		public System.Windows.Forms.GroupBox GbFS=null;

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			this.DSTable="commodity";
			is_query_window = "dw_repo_fzdh_query";
			this.dw_report.DataWindowObject = "dw_repo_fzdh";
		}

		/// <summary>The dates, store and department narrow the sales the goods are read with (commodity has none of them).</summary>
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_condition = base.AddCondition(ls_item, ls_value);
			// For organ and depart every DSTable prefix is rewritten; for other items only the
			// busdate column moves to sell_data.
			return ls_item == "organ" || ls_item == "depart" ? ls_condition.Replace(DSTable + ".", "sell_data.") : ls_condition.Replace(DSTable + ".busdate", "sell_data.busdate");
		}

		public override bool ue_refresh()
		{
			if (!base.ue_refresh()) return false;
			this.dw_report.SetRedrawOff();
			// Makes the report editable, so amou_order and pack_amount can be typed after each
			// refresh; redraw is suspended around the change.
			dw_report.Modify("DataWindow.ReadOnly='no'");
			this.dw_report.SetRedrawOn();
			return true;
		}

		public override void chk1_CheckedChanged(object sender, EventArgs e)
		{
			//用于库存查询方面
			string ls_temp = string.Empty;
			string ls_filter = string.Empty;
			string ls_1 = string.Empty;
			// Only checkboxes inside the group named gbx1 drive the stock filter.
			if((sender as CheckBox).Parent.Name!="gbx1") return;
			// The filter is rebuilt from every checked box in the group, not only the sender, so
			// unchecking a box drops its condition.
			foreach(Control i in (sender as CheckBox).Parent.Controls)
			{
    			if(!(i is CheckBox)) continue;
				if(!(i as CheckBox).Checked) continue;
				
				ls_temp = (i as CheckBox).Text;
				// Full-width spaces and asterisks are stripped so that padded or starred captions
				// compare equal to the plain case labels.
				ls_temp = ls_temp.Replace("　","").Replace("*","");
				switch(ls_temp)
				{
					case "库存小于天销售量":
					case "库存小于　　天销售量":	
					case "库存小于**天销售量":	
						// The box's Tag is the TextBox with the day count; an empty or non-numeric
						// entry adds no condition.
						ls_1 = ((i as CheckBox).Tag as TextBox).Text.Trim().Replace("\r\n","");
						if(ls_1 != string.Empty && base_function.IsNumber(ls_1)) ls_filter += string.Format(" and amou_stock < amou_ave * {0} ",ls_1);
					break;
					case "库存小于下限":
						ls_filter += " and (amou_stock + amou_onway + amou_store)  < min_stock ";
					break;
					case "仅补有销售商品":
						ls_filter += " and amount<>0 ";
					break;
				}
			}
			ls_filter = ls_filter.Trim();
			// Drops the leading "and" of the first condition. For example, checking the
			// lower-limit and has-sales boxes gives "(amou_stock + amou_onway + amou_store) <
			// min_stock  and amount<>0".
			if(ls_filter.StartsWith("and")) ls_filter = ls_filter.Substring(3);
			// Stored so SetColumnVisible can apply the same filter again.
			isFilter = ls_filter;
			this.dw_report.SetRedrawOff();
			dw_report.SetFilter(ls_filter);
			dw_report.Filter();
            this.dw_report.SetRedrawOn(); 
		}
		public string isFilter=string.Empty;

		/// <summary>
		/// Doubles backslashes and single quotes so a value can sit inside a single-quoted SQL
		/// literal; null becomes an empty string.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_temp = string.Empty;
			string ls_column = string.Empty;
			double value = 0;
			string ls_expression = string.Empty;
			string ls_coef = string.Empty;
			double adec = 0;
			string ls_code = string.Empty;
			string ls_refer_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_provider = string.Empty;
			string ls_cur_provider = string.Empty;
			string ls_contract = string.Empty;
			string ls_organ = string.Empty;
			string ls_mar_organ = string.Empty;
            string ls_bill_key = "bill_017";
            // Bill number prefix: the organ code without its first two characters, plus the first
            // two characters of the bill's configured message. bill_017 serves purchase orders and
            // is swapped for bill_019 for requisitions.
            string ls_billid_organ = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_bill_key, "message", ""), 2);
            string ls_billid = string.Empty;
		    string ls_insert = string.Empty;
            System.Text.StringBuilder sb_sql = new System.Text.StringBuilder();
			double value1 = 0;
			double value2 = 0;
			double value3 = 0;
			double stock_amou = 0;
			double sell_amou = 0;
			DialogResult li_rtn = DialogResult.Cancel;
			string ls_refuse = string.Empty;
			string ls_sql = string.Empty;
			string id = string.Empty;
			decimal receipt_quantity = 0;
            int li_days = 7;
			// A button passes its command in Tag; the automatic command calls this method again
			// with the command as a string sender.
			if(sender is Button)
			{
				ls_temp = (sender as Button).Tag.ToString();
			}
			else if(sender is string)
			{
				ls_temp = sender as string;
			}
			switch(ls_temp)
			{
				case "生成数量":
					// The selected radio button in GbFS picks the quantity formula; with none
					// selected nothing is computed.
					RadioButton rb_opt1 = GetGroupBoxRadioOptions(GbFS);
					if(rb_opt1 == null) return;
					ls_temp = rb_opt1.Text;
					switch(ls_temp)
					{
					case "手工录入":
						return;
					case "库存上限补货":
						ls_expression = "max_stock - (amou_stock + amou_onway + amou_store)";
						break;
					case "自定义公式":
						  // The dialog gets the report's data and the target column amou_order,
						  // and on OK returns a DataWindow expression in its Tag.
						  ls_column = this.dw_report.Describe("DataWindow.Data");
						  w_batch_set w_batch_set_1 = new w_batch_set();
						  w_batch_set_1.as_column = "amou_order";
						  w_batch_set_1.is_LibraryList  = this.is_LibraryList ;
						  w_batch_set_1.is_dwobject=this.dw_report.DataWindowObject;
						  w_batch_set_1.dwcolumn = this.dw_report.dwColumn;
						  w_batch_set_1.zg = this.zg;
						  w_batch_set_1.data=ls_column;
						  li_rtn = w_batch_set_1.ShowDialog();
						  if(li_rtn !=DialogResult.OK) return;
						  ls_expression = w_batch_set_1.Tag.ToString();
						break;
					default:
						if(rb_opt1.Tag == null) return;
						ls_temp = (rb_opt1.Tag as TextBox).Text.Trim().Replace("\r\n","");
						if(ls_temp == string.Empty || !base_function.IsNumber(ls_temp)) return;
						// Example: 5 days, amou_ave 4 and amou_onway 6 give 4 * 5 - 6 = 14.
						ls_expression = "amou_ave * " + ls_temp + " - amou_onway";
						break;
				}
				ls_refuse = GetGroupBoxOptions(GbOption);
				for(int i=1; i<=this.dw_report.RowCount;i++)
				{
					// A null quantity becomes -1, so it counts as unset; rows that already hold a
					// positive quantity are kept unless the overwrite option is checked.
					value = dw_report.IsItemNull(i,"amou_order") ? -1 : dw_report.GetItemDouble(i,"amou_order");
					if(value > 0 && ls_refuse.IndexOf("覆盖数量") < 0) continue;
					// Conversion and coefficient fall back to 1, and minsend to 0, when null or
					// not positive, so later divisions never use zero.
					value2 = dw_report.IsItemNull(i,"conversion") ? 1 : dw_report.GetItemDouble(i,"conversion");
					if(value2<=0) value2=1;
					adec= dw_report.IsItemNull(i,"minsend") ? 0 : dw_report.GetItemDouble(i,"minsend");
					if(adec <= 0) adec= 0;
					sell_amou = dw_report.IsItemNull(i,"coefficient") ? 1 : dw_report.GetItemDouble(i,"coefficient");
					if(sell_amou <=0) sell_amou = 1;
					ls_provider = dw_report.IsItemNull(i,"nature") ? string.Empty : (dw_report.GetItemString(i,"nature"));
					ls_coef = dw_report.IsItemNull(i,"unit") ? string.Empty : (dw_report.GetItemString(i,"unit").ToLower().Trim());
					// The expression is evaluated for row i through Describe. A result that does
					// not parse as a number throws in double.Parse, and that row is skipped
					// unchanged.
					ls_column = string.Format("evaluate('{0}',{1})",ls_expression,i.ToString());
					try
					{
						ls_column = dw_report.Describe(ls_column);
						value = double.Parse(ls_column);
						// Quantities are rounded to whole units except for bulk goods and goods
						// sold by kilogram.
						if(ls_provider !="散货" && ls_coef!="kg" && ls_coef!="千克"  && ls_coef!="公斤") value = Math.Round(value,0);
					}
					catch
					{
						continue;
					}
					if(sell_amou >0) value1 = Math.Round(value * sell_amou , 0);
					// A positive minsend forces whole-case rounding even when the option is off. A
					// minsend above 1 is the step; otherwise conversion is. Example: 17 units with
					// conversion 6 gives round(2.83) = 3 cases, so 18. Math.Round rounds halves to
					// even, so 25 with minsend 10 gives 20.
					if(ls_refuse.IndexOf("整件补货")>=0 || adec > 0)
					{
						if(adec > 1)
						{
							value1 = Math.Round(value / adec , 0) * adec;
						}
						else
						{
							value1 = Math.Round(value / value2 , 0) * value2;
						}
						value = value1;
					}

					// Negative results, such as stock above the maximum, become 0.
					if(value <= 0)  value =0;
					dw_report.SetItemDouble(i,"amou_order",value);
					// Keeps the pack count consistent with the unit quantity.
					dw_report.SetItemDouble(i,"pack_amount",value / value2);
				}
				break;
				case "生成要货单":
                    ls_bill_key = "bill_019";
                    ls_billid_organ = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_bill_key, "message", ""), 2);
        			// Sorting by depart makes all rows of one department adjacent, so each
        			// department gets exactly one requisition header.
        			this.dw_report.SetSort("depart A");
					this.dw_report.Sort();
					for(int i=1;i<=this.dw_report.RowCount;i++)
					{
						ls_code = dw_report.IsItemNull(i,"code") ? string.Empty : dw_report.GetItemString(i,"code");					
						if(ls_code == string.Empty) continue;
						ls_barcode = dw_report.IsItemNull(i,"barcode") ? string.Empty : dw_report.GetItemString(i,"barcode");
						ls_mar_organ = dw_report.IsItemNull(i,"depart") ? string.Empty : dw_report.GetItemString(i,"depart");
						// Rows without code or depart, or with a quantity not above zero after
						// rounding, are left out of the bill.
						if(ls_mar_organ == string.Empty) continue;
						value = dw_report.IsItemNull(i,"amou_order") ? 0: dw_report.GetItemDouble(i,"amou_order");
						value2 = dw_report.IsItemNull(i,"conversion") ? 0 : dw_report.GetItemDouble(i,"conversion");
						ls_coef = dw_report.IsItemNull(i,"unit") ? string.Empty : dw_report.GetItemString(i,"unit").Trim().ToLower();
						stock_amou = dw_report.IsItemNull(i,"amou_stock") ? 0 : dw_report.GetItemDouble(i,"amou_stock");
						ls_provider = dw_report.IsItemNull(i,"provider") ? string.Empty : dw_report.GetItemString(i,"provider");
						if(ls_coef != "kg" && ls_coef != "公斤" && ls_coef != "千克") value = Math.Round(value,0);
						if(value <=0) continue;
						//这里商品要货单,按照机构不同分成了不同的单据
						if(ls_organ != ls_mar_organ)
						{
							ls_organ = ls_mar_organ;
							ls_billid = zg.GetServerBillid(SYS.corpid, ls_bill_key, ls_billid_organ, 10);
							// The header's export column is the department's organ's store_organ,
							// or centerid when store_organ is empty; busdate is today.
							ls_insert = string.Format("insert into billdata_fath(corpid,id,export,organ,busdate,operator,recdate,acctype,jyfs,bill_type,organ_code)"+
								"select "+
									"'{0}' as corpid,"+
									"'{1}' as id,"+
									"(select (case when ifnull(sys_organ.store_organ,'')='' then sys_organ.centerid else sys_organ.store_organ end) from sys_organ where sys_organ.code=sys_depart.organ limit 1),"+
									"organ,"+
									"date_format(now(),'%Y-%m-%d') as busdate,"+
									"'{2}' as operator,"+
									"now() as recdate,"+
									"'A' as acctype,"+
									"'经销' as jyfs,"+
									"'商品要货申请单' as bill_type,"+
									"'{3}' as organ_code "+
								"from sys_depart where code='{4}';"
								,SqlText(SYS.corpid),SqlText(ls_billid),SqlText(op_name),SqlText(SYS.organ_code),SqlText(ls_organ));
							sb_sql.Append(ls_insert);
						}

						value1 = dw_report.IsItemNull(i,"costprice") ? 0 : dw_report.GetItemDouble(i,"costprice");
						value3 = dw_report.IsItemNull(i,"price") ? 0 : dw_report.GetItemDouble(i,"price");						
                        g.xdic xdc = new g.xdic();
                        xdc["corpid"] = SYS.corpid;
                        xdc["id"] = ls_billid;
                        xdc["code"] = ls_code;
                        xdc["barcode"] = ls_barcode;
                        xdc["amount"] = value;
                        xdc["costprice"] = value1;
                        xdc["price"] = value3;
                        xdc["kd"] = base_function.GenerateGUID();
                        // The tick value follows row order in the sorted report, in steps of 100.
                        xdc["tick"] = i * 100;
                        xdc["stock_amou"] = stock_amou;
						xdc["conversion"]=value2;
						xdc["provider"]=ls_provider;
						ls_insert = ForestJson.to_sql(xdc,"billdata_chi","","corpid,id,code,barcode,amount,costprice,price,kd,tick,stock_amou,conversion,provider","",";",0);
						sb_sql.Append(ls_insert);
					}
					// Headers and lines run in one transaction; if no row qualified, nothing is
					// executed.
					if(sb_sql.Length>0)
                    {
						try
						{
                            if (!zg.ExecuteSQLTransaction(sb_sql.ToString()))
                            {
                                MsgBox.ShowError("订单生成失败:" + zg.ErrorMessage);
                            }
                            else
                            {
                                MsgBox.Show("订单生成成功!");
                            }
						}
						catch (Exception ex)
						{
							MsgBox.Show("订单生成失败:" + ex.Message);
						}
					}
					break;
				case "生成订单":
					// Sorting by provider, contract and department groups rows so that each
					// distinct combination becomes one order.
					this.dw_report.SetSort("provider A,contractid A,depart A");
					this.dw_report.Sort();
					for(int i=1;i<=this.dw_report.RowCount;i++)
					{
						ls_code = dw_report.IsItemNull(i,"code") ? string.Empty : dw_report.GetItemString(i,"code");
						if(ls_code == string.Empty) continue;
						ls_barcode = dw_report.IsItemNull(i,"barcode") ? string.Empty : dw_report.GetItemString(i,"barcode");
						ls_provider = dw_report.IsItemNull(i,"provider") ? string.Empty : dw_report.GetItemString(i,"provider");
						ls_refer_code = dw_report.IsItemNull(i,"contractid") ? string.Empty : dw_report.GetItemString(i,"contractid");
						ls_mar_organ = dw_report.IsItemNull(i,"depart") ? string.Empty : dw_report.GetItemString(i,"depart");
						// Rows missing provider, contract or department cannot be ordered and are
						// skipped.
						if(ls_provider == string.Empty || ls_refer_code == string.Empty || ls_mar_organ == string.Empty) continue;
						value = dw_report.IsItemNull(i,"amou_order") ? 0: dw_report.GetItemDouble(i,"amou_order");
						value2 = dw_report.IsItemNull(i,"conversion") ? 0 : dw_report.GetItemDouble(i,"conversion");
						ls_coef = dw_report.IsItemNull(i,"unit") ? string.Empty : dw_report.GetItemString(i,"unit").Trim().ToLower();
						stock_amou = dw_report.IsItemNull(i,"amou_stock") ? 0 : dw_report.GetItemDouble(i,"amou_stock");
						if(ls_coef != "kg" && ls_coef != "公斤" && ls_coef != "千克") value = Math.Round(value,0);
						if(value <=0) continue;
                        // Any change in the provider, contract or department triple starts a new
                        // order with a fresh bill id from the bill_017 sequence.
                        if (ls_provider != ls_cur_provider || ls_refer_code != ls_contract || ls_mar_organ != ls_organ)
                        {
                            ls_cur_provider = ls_provider;
                            ls_contract = ls_refer_code;
                            ls_organ = ls_mar_organ;
                            ls_billid = zg.GetServerBillid(SYS.corpid, ls_bill_key, ls_billid_organ, 10);
                            // busdate is set seven days ahead; acctype comes from the provider's
                            // disc_type and jyfs from the provider row; import records the
                            // department.
                            ls_insert = string.Format(@"insert into billdata_fath(corpid,id,provider,contractid,import,busdate,operator,recdate,acctype,jyfs,bill_type,organ_code)
								select '{0}' as corpid,'{1}' as id,'{2}' as provider,'{3}' as contractid,'{4}' as import
									,date_format(date_add(now(),interval 7 day),'%Y-%m-%d') as busdate,
									'{5}' as operator,now() as recdate,disc_type as acc_type,jyfs,'商品订货单' as bill_type,'{6}' as organ_code
								from provider where code='{2}';		
				", SqlText(SYS.corpid), SqlText(ls_billid), SqlText(ls_cur_provider), SqlText(ls_contract), SqlText(ls_organ), SqlText(op_name), SqlText(SYS.organ_code));
                            sb_sql.Append(ls_insert);
                            // Collects quoted bill ids, each followed by a comma, for the
                            // special-price update after the loop.
                            id += "'" + SqlText(ls_billid) + "',";
                        }


						value1 = dw_report.IsItemNull(i,"costprice") ? 0 : dw_report.GetItemDouble(i,"costprice");
						value3 = dw_report.IsItemNull(i,"price") ? 0 : dw_report.GetItemDouble(i,"price");
						receipt_quantity = 0;
						//取拣货机构的近7天实际销售数据
                        ls_column = Program.GetSystemConfig("BillShowDays", "AUTOMATISM_LEN", "");
                        if (base_function.IsNumber(ls_column))
                        {
                            li_days = int.Parse(ls_column);
                        }
                        else
                        {
                            li_days = 7;
                        }
						// Sales quantity for this code and department over the period: the negated
						// sum of amount times state over account rows whose resume starts with the
						// sales prefix.
						ls_sql = string.Format(@"select -sum(amount*state) from account where busdate>= date_add(date_format(now(),'%Y-%m-%d'),interval -{0} day) and code ='{1}' and depart='{2}'
								and resume like '销售%'", li_days, SqlText(ls_code), SqlText(ls_mar_organ));

						// Line breaks are removed before the numeric check; an empty or
						// non-numeric result counts as zero.
						ls_temp = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\r","").Replace("\n","");
						if(ls_temp != string.Empty && base_function.IsNumber(ls_temp)){
							receipt_quantity = Decimal.Parse(ls_temp);
						}else{
							receipt_quantity=0;
						}
                        ls_insert = string.Format(@"insert into billdata_chi(corpid,id,code,barcode,amount,costprice,price,kd,tick,stock_amou,conversion,sell_amou)
							values('{0}','{1}','{2}','{3}',{4},{5},{6},uuid(),{7},{8},{9},{10});", SqlText(SYS.corpid), SqlText(ls_billid), SqlText(ls_code), SqlText(ls_barcode), value, value1, value3, i, stock_amou, value2, receipt_quantity);
                        sb_sql.Append(ls_insert);
					}
					if(sb_sql.Length>0)
					{
						try
						{
							// Closes the trailing comma with an empty literal, so the list reads
							// like 'A','B',''.
							id = id + "''";
                            //开始更新特价
                            ls_insert = string.Format(@"update billdata_chi inner join billdata_fath 
											on billdata_fath.id in ({0}) and billdata_fath.corpid='{1}' and billdata_fath.id=billdata_chi.id and billdata_fath.bill_type='商品订货单'
											set billdata_chi.spec_price=(select pop_info.spec_price from pop_info where pop_info.code=billdata_chi.code 
													and pop_info.depart=billdata_fath.import and pop_info.spec_price>0 and pop_info.enddate>=date_format(now(),'%Y-%m-%d')
												order by pop_info.startdate,pop_info.spec_price limit 1) where billdata_chi.id in ({0}) and billdata_chi.corpid='{1}';", id, SqlText(SYS.corpid));
                            sb_sql.Append(ls_insert);
                            if (!zg.ExecuteSQLTransaction(sb_sql.ToString()))
                            {
                                MsgBox.ShowError("订单生成失败:" + zg.ErrorMessage);
                            }
                            else
                            {
                                MsgBox.Show("订单生成成功!");
                            }
						}
						catch (Exception ex)
						{
							MsgBox.Show("订单生成失败:" + ex.Message);
						}
					}
					break;
				case "重算日均销售":
                    // The default button is No; the stored procedure runs only after the user
                    // answers Yes.
                    if (MessageBox.Show("该计算非常耗时,会在晚上自动执行,是否现在执行?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    try
                    {
                        u_infobox.setinfo("正在计算日均销售...");
                        // The 'YES' argument and the two nulls are passed as they stand to
                        // up_set_commodity_data for the current corp and organ.
                        ls_sql = string.Format("execute up_set_commodity_data '{0}','{1}','YES',null,null", SqlText(SYS.corpid), SqlText(SYS.organ_code));
                        if (!zg.ExecuteProc(ls_sql))
                        {
                            MessageBox.Show("计算失败!", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MsgBox.Show("日均销售计算完成!");
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgBox.ShowError(ex.Message);
                    }
                    finally
                    {
                        // The progress text is cleared whether the procedure succeeds, fails or
                        // throws.
                        u_infobox.setinfo("");
                    }
				break;
        		case "生成单据":
					CreateRightMenu(sender, "生成订货单,生成要货单");
					break;	
				case "自动生成":
					// Each filter replaces the previous one, so each generator sees only rows of
					// its send_type; every call builds its own SQL batch.
					ls_refuse = "send_type='订货单'";
					dw_report.SetFilter(ls_refuse);
					dw_report.Filter();
					RightMenuClicked("生成订单",null);
					ls_refuse = "send_type='要货单'";
					dw_report.SetFilter(ls_refuse);
					dw_report.Filter();
					RightMenuClicked("生成要货单",null);
					break;	
				default:
					// Commands not handled here go to the base window.
					base.RightMenuClicked(sender, e);
					break;
			}
		}

		public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			double value = 0;
			double value1 = 0;
			double value2 = 0;
			string ls_unit = string.Empty;
			base.dw_report_ItemChanged(sender,e);
			// Editing either quantity column recomputes the other from the row's conversion, which
			// falls back to 1 when null or not positive.
			if(e.ColumnName == "pack_amount" || e.ColumnName == "amou_order")
			{
				ls_unit = this.dw_report.IsItemNull(e.RowNumber,"unit") ? string.Empty : dw_report.GetItemString(e.RowNumber,"unit");
				value2 = this.dw_report.IsItemNull(e.RowNumber,"conversion") ? 1 : dw_report.GetItemDouble(e.RowNumber,"conversion");
				if(value2<=0) value2=1;
				switch(e.ColumnName)
				{
					case "pack_amount":
						if(!double.TryParse(e.Data, out value))
						{
							// Non-numeric input is rejected and the cell keeps its old value.
							e.Action = ItemChangedAction.Reject;
							return;
						}
						// Example: conversion 12 and 2.5 packs give 30 units; the result is
						// rounded except for kg units.
						value1 = value * value2;
						if(ls_unit != "kg" && ls_unit != "千克" && ls_unit !="公斤") value1 = Math.Round(value1,0);
						this.dw_report.SetItemDouble(e.RowNumber,"amou_order",value1);
						break;
					case "amou_order":
						if(!double.TryParse(e.Data, out value1))
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
						// Example: 30 units with conversion 12 gives 2.5 packs, kept to two
						// decimals.
						value = Math.Round(value1 / value2 , 2);
						this.dw_report.SetItemDouble(e.RowNumber,"pack_amount",value);
						break;
				}
			}
		}

		
		public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			base.dw_2_ItemFocusChanged (sender, e);
			if(e.ColumnName=="pack_amou" || e.ColumnName == "amou_order")
			{
				// Focus on either quantity column sets both is_FirstColumn and is_LastColumn to
				// that column.
				this.dw_report.is_FirstColumn = e.ColumnName;
				this.dw_report.is_LastColumn = e.ColumnName;
			}
		}

		public override bool SetColumnVisible(IForestConnection zg1, string as_organ_code)
		{
			// Applies the stock filter stored by the checkbox handler again; with no filter stored
			// nothing changes.
			if(isFilter !=string.Empty)
			{
				this.dw_report.SetRedrawOff();
				dw_report.SetFilter(isFilter);
				dw_report.Filter();
				// When the filter leaves no rows, one empty row is appended so the report is not
				// blank.
				if(dw_report.RowCount ==0) this.dw_report.InsertRow(0);
				this.dw_report.SetRedrawOn(); 
			}
			return true;
		}

		public override n_dwobject GetBatchDataWindowObject()
		{
			// Batch operations work on the report DataWindow itself.
			return this.dw_report;
		}
	}	
	
}
