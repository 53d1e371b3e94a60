/*
 * Runs the cost adjustment bill on top of the stock-out bill window, keeping headers in
 * costadjust_fath and lines in costadjust_chi. The constructor registers window settings, among
 * them a list of providers exempt from provider checks. NewRequestJson reads that list, together
 * with the CostOtherProvider system setting, to decide whether a line's commodity must belong to
 * the header's provider and contract. Price edits keep the new cost and the adjustment in step
 * with the stored cost price. The right-click and button commands save the bill first, then either
 * generate bills through a stored procedure, reload line amounts from current stock, or cap line
 * amounts at the stock on hand.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_costadjust 的摘要说明。
	/// </summary>
	
	internal class w_bill_costadjust : w_bill_stockout
	{
		public w_bill_costadjust()
		{
			List<xdic> appCfgs;
			// ZG_PROVIDER holds the exempt providers as a comma-separated list, or % for all of
			// them; NewRequestJson reads it from the window config when the system config gives
			// nothing.
			appCfgs = new List<xdic>(){
				new xdic(new object[]{"code","ZG_PROVIDER","title","不控制商品厂编","type","text","value","","tips","不控制厂编的供应商,录入下面到此栏,多个供应商之间,以逗号分隔,如果所有厂商,均不控制则录入%!"}),
				new xdic(new object[]{"code","remark","title","备注","type","text","value","","default",""})
			};
			(appconfig[this.ClassName] as xdic)["ApplicationConfig"]= appCfgs;
			(appconfig[this.ClassName] as xdic)["jyfs"]= "经销,代销";
			// ue_initializtion later replaces this key with one that also includes barcode.
			dw_2.PrimaryKeyColumn = "code,acceptid";
		}
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			
			Panel panel1 =  CreateHButtonPanel("自动生成",5,0);
			splitContainer1.Panel2.Controls.Add(panel1);
			panel1.BringToFront();
			panel1.Location = new System.Drawing.Point(20,10);
		}
		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> buttonList = null;
			buttonList = base.CreateMenuList(as_menu);
			// The entry's title matches a case in RightMenuClicked, which picks its command from
			// the menu item's text.
			xdic row = new xdic(new object[]{"name","m_movetoacc","title","库存不足处理"});
			buttonList.Add(row);	
			
			return buttonList;
		}
		public override void ue_initializtion()
		{
			// 初始化业务单据功能参数
			this.is_bill_code = "bill_014";
			is_bill_type="成本调整单";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			is_verify_proc="up_costadjust_verify";	
			is_cancel_proc = "up_costadjust_rollback";
			
			DSTable="costadjust_fath";
			FathTable="costadjust_fath";
			DetailTable="costadjust_chi";
			is_query_window = "dw_bill_costadjust_query";
			
			// The table names and query window are set again after the base call, so these values
			// stand whatever the stock-out base assigns.
			base.ue_initializtion();
			DSTable="costadjust_fath";
			FathTable="costadjust_fath";
			DetailTable="costadjust_chi";
			is_query_window = "dw_bill_costadjust_query";
			
			dw_1.DataWindowObject = "dw_bill_costadjust_fath";
			dw_2.DataWindowObject = "dw_bill_costadjust_chi";
			dw_3.DataWindowObject = "dw_bill_costadjust_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_costadjust_fath_tree";
			
			dw_2.PrimaryKeyColumn = "code,barcode,acceptid";
			// The exact class check keeps subclasses from inheriting this right-click menu.
			if(this.ClassName == "w_bill_costadjust")
				dw_1.RightMoreMenu = "SQL高级检索&-&全部审核&全部取消&-&删除全部单据&刷新单据库存";
		}
		public override bool DataWindowCheckBeforeChanged(n_dwobject dwo,int ai_row,string as_column,string as_data,ref string as_errmsg)
		{
			bool ll_return = false;
			string ls_sql = string.Empty;
			string ls_depart = string.Empty;
			string ls_provider = string.Empty;
			string ls_contractid = string.Empty;
			string ls_code = string.Empty;
			string ls_acceptid = string.Empty;
			string ls_ret = string.Empty;
			xdic js=NewRequestJson();
			// Only detail edits are checked here; edits in any other DataWindow pass without
			// running the base check.
			if(dwo.Name != "dw_2") return true;
			//先执行商品基类的检查,如果成功则继续执行供应商控制逻辑
			ll_return = base.DataWindowCheckBeforeChanged(dwo,ai_row,as_column,as_data,ref as_errmsg);
			if(!ll_return) return ll_return;
			
			switch(as_column)
			{
				case "code":	
					ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
					ls_contractid = dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"contractid");
					ls_code = as_data;
					//如果是供应商不控制进价的则不需要检查供应商是否相符
					if(js != null &&  js.GetString("provider_ctrl")=="NO")
					{
					}else{
						ls_sql=string.Format("select count(*) from provider_price where id='{0}' and provider='{1}' and code='{2}' and state='正常'",
							SqlEscape(ls_contractid),SqlEscape(ls_provider),SqlEscape(ls_code));
						ls_ret = zg.GetSQLResult(ls_sql);	
						// The count comes back as text, so a leading "0" marks no matching price
						// row and rejects the code.
						if(ls_ret.StartsWith("0"))
						{
							MsgBox.ShowError("该商品不属于当前供应商供货,不允许进行调整!");
							return false;
						}
					}
					break;
			}
			
			return true;
		}
		public override void RightMenuClicked(object sender,EventArgs e)
		{
			string ls_code = String.Empty;
			string ls_organ = String.Empty;
			string ls_depart = String.Empty;
			string ls_provider = String.Empty;
			string ls_sql = string.Empty;
			string l_ret = String.Empty;
			string ls_sort = String.Empty;
			string ls_acceptid = String.Empty;
			bool  ll_ret = false;
			
			xdic dwJson = null;
			
			string ls_value= String.Empty;
			decimal ld_qty;
			var buttonText = string.Empty;
			
			if(sender is Button )
			{
				Button lb_sender = sender as Button;
				// Buttons carry their command in Tag and menu items in Text. Any other sender
				// leaves the text empty, which falls through to the base handler.
				buttonText = lb_sender.Tag.ToString();
			}else if(sender is ToolStripMenuItem)
			{
				buttonText = (sender as ToolStripMenuItem).Text;
			}
			
			switch(buttonText)
			{
				case "自动生成":
					// Generation starts only after the current bill saves; a failed save stops
					// here.
					ll_ret = ue_save();
					if(!ll_ret)
					{
						MessageBox.Show("单据保存失败！");
						return;
					}
					dwJson = ue_open_query("dw_repo_cur_stock_query","",null);
					if(dwJson == null) return;
					ls_organ = dwJson.GetString("organ");
					ls_depart = dwJson.GetString("depart");
					ls_provider = dwJson.GetString("provider");
					ls_sort = dwJson.GetString("sort");
					ls_code = dwJson.GetString("code");
					// The procedure gets the filters chosen in the stock query dialog plus the
					// operator name. A cancelled dialog returns null and stops above.
					ls_sql = string.Format("execute up_bill_generate_costadjust '{0}','{1}','{2}','{3}','{4}','{5}'",
						new object[]{SqlEscape(ls_organ),SqlEscape(ls_depart),SqlEscape(ls_provider),SqlEscape(ls_sort),SqlEscape(ls_code),SqlEscape(op_name)});
					try
					{
						l_ret = zg.GetProcResult(ls_sql).Replace("\r\n","").Replace("\n","");
					}
					catch(Exception ex)
					{
						MessageBox.Show("商品校验失败：" + ex.Message);
						return;
					}
					// Line breaks are stripped first; a reply shorter than five characters is
					// taken as no bill generated.
					if(l_ret.Length < 5)
					{
						MsgBox.Show("无数据生成!");
					}
					else
					{
						// The reply is a comma-separated id list turned into quoted SQL values.
						// For example, ",A1,A2" is wrapped as "',A1,A2'", the first Replace drops
						// the leading comma to give "'A1,A2'", and the second Replace yields
						// "'A1','A2'", which the query below loads.
						l_ret = "'" + l_ret + "'";
						l_ret = l_ret.Replace("',","'").Replace(",","','").Replace("\n","");
						ls_sql = string.Format(" and costadjust_fath.id in ({0}) ",l_ret);
						ue_query(ls_sql,null,true);
						MsgBox.Show("数据生成成功!");
					}
					break;
				case "刷新单据库存":
					ll_ret = ue_save();
					if(!ll_ret)
					{
						MessageBox.Show("单据保存失败！");
						return;
					}
					
					// The bill's department (export) is matched against cur_stock.depart.
					ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow,"export") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"export");
					// The bill is saved before these checks, so it is saved even when the command
					// then stops.
					if(ib_verify) return;
					if(is_billid == string.Empty) return ;
					if(ls_organ == string.Empty) return;
					if(MessageBox.Show("是否将单据的调整数量更新为当前库存?","询问",MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
					// The inner join updates only lines whose code and acceptid have a cur_stock
					// row in that department. Both the stock figure and the adjust quantity take
					// that row's amount, and lines with no such row keep their values.
					ls_sql = string.Format(@"update costadjust_chi inner join cur_stock on cur_stock.code=costadjust_chi.code  and cur_stock.acceptid=costadjust_chi.acceptid and cur_stock.depart='{1}'
								set costadjust_chi.stock_amou=cur_stock.amount,costadjust_chi.amount=cur_stock.amount
							where costadjust_chi.id='{0}';",SqlEscape(is_billid),SqlEscape(ls_organ));
					if(!zg.ExecuteSQLTransaction(ls_sql))
					{
						MsgBox.ShowError(zg.ErrorMessage);
						return;
					}
					// After the update, the cached retrieval list is cleared and dw_2 is emptied
					// with redraw off.
					BillRetrieved.Clear();
					dw_2.SetRedrawOff();
					dw_2.Reset();
					dw_2.SetRedrawOn();
					break;
				case "库存不足处理":
					if(is_billid == string.Empty) return;
					if(ib_verify) return;
					ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
					ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow,"export") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"export");
					if(ls_provider == String.Empty || ls_organ == String.Empty) return;
					var json = dw_2.ExportJson(1,dw_2.RowCount);
					// Each detail code goes into a quoted IN list, escaped one by one.
					ls_value = "'" + string.Join("','",json.Select(row => SqlEscape(row.GetString("code")))) + "'";
					// The first half sums stock per code and acceptid. The second sums per code
					// with an empty acceptid, so lines without an acceptid match the code's total
					// stock.
					ls_sql=string.Format(@"select code,acceptid,sum(amount) as amount,sum(amount) as stock_amou from cur_stock 
						where code in ({0}) and provider='{1}' and depart='{2}'
						group by code,acceptid
						union all
						select code,'' as acceptid,sum(amount) as amount,sum(amount) as stock_amou from cur_stock 
						where code in ({0}) and provider='{1}' and depart='{2}'
						group by code
						",ls_value,SqlEscape(ls_provider),SqlEscape(ls_organ));
					json = zg.GetSQLJSon(ls_sql) as List<xdic>;
					for(int i=1;i<=dw_2.RowCount;i++)
					{ 
						ls_code = dw_2.IsItemNull(i,"code") ? String.Empty : dw_2.GetItemString(i,"code");
						ls_acceptid = dw_2.IsItemNull(i,"acceptid") ? String.Empty : dw_2.GetItemString(i,"acceptid");
						ld_qty = dw_2.IsItemNull(i,"amount") ? 0.00M : dw_2.GetItemDecimal(i,"amount");
						// Only a row with positive stock counts as a match.
						var stockrow = json.FirstOrDefault(row => row.GetString("code")==ls_code && row.GetString("acceptid")==ls_acceptid && row.GetDecimal("stock_amou")>0.00M);
						// With no positive stock, both the stock figure and the quantity drop to
						// zero.
						if(stockrow == null)
						{
							dw_2.SetItemDecimal(i,"stock_amou",0.00M);
							dw_2.SetItemDecimal(i,"amount",0.00M);
							continue;
						}
						// A quantity above stock is cut down to it: quantity 10 with stock 6
						// becomes 6. Quantity 4 stays as it is, and its stock figure is not
						// rewritten.
						if(ld_qty>stockrow.GetDecimal("stock_amou"))
						{
							dw_2.SetItemDecimal(i,"stock_amou",stockrow.GetDecimal("stock_amou"));
							dw_2.SetItemDecimal(i,"amount",stockrow.GetDecimal("stock_amou"));
						}
					}
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
						
			}
			
		}
		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e)
		{
			double ldb_newprice = 0;
			double ldb_oldprice = 0;
			double ldb_adjust_price = 0;
			switch(e.ColumnName)
			{
				case "cost_new":
					// Non-numeric input is rejected without a message. The adjustment is the new
					// price minus costprice, so costprice 12 and cost_new 15 give 3.
					if(!double.TryParse(e.Data, out ldb_newprice))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					if(ldb_newprice < 0) 
					{
						MsgBox.ShowError("新进价不允许小于0!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ldb_oldprice = dw_2.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber,"costprice");
					ldb_adjust_price = ldb_newprice - ldb_oldprice;
					break;
				//20110106 新进价根据调整价格变化	
				case "adjust_price":
					 // The new price is costprice plus the adjustment, so costprice 12 with an
					 // adjustment of -13 gives -1 and is rejected.
					 ldb_oldprice = dw_2.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber,"costprice");
					if(!double.TryParse(e.Data, out ldb_adjust_price))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ldb_newprice= ldb_oldprice + ldb_adjust_price;
					if(ldb_newprice < 0)
					{
						MsgBox.ShowError("新进价不允许小于0!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				// A change in this column skips the base handler and reaches the writes below with
				// both values still zero.
				case "aaaaaaaaxsdddfaa":
					break;
				default:
					base.dw_2_ItemChanged(sender,e);
					// Other columns return here, so only the price columns are rewritten below.
					return;
			}
			
			// The pending edit is committed first, and if that fails neither column is written.
			// Both are then set, so after either edit cost_new equals costprice plus adjust_price.
			if(!dw_2.AcceptText()) return;
			dw_2.SetItemDouble(e.RowNumber, "cost_new",ldb_newprice);	
			dw_2.SetItemDouble(e.RowNumber, "adjust_price",ldb_adjust_price);
		} 
		public override xdic NewRequestJson(string as_type="",xdic js=null)
		{
			string ls_provider = String.Empty;
			//取单据窗口的config
			var ls_provctrl=Program.GetSystemConfig("ZG_PROVIDER","message","");
			if(ls_provctrl == String.Empty)
			{
				ls_provctrl=GetWindowConfig("ZG_PROVIDER","message","");
			}
			
			js = base.NewRequestJson(as_type);
			// Both flags start at YES, and depart_ctrl stays YES here.
			js["provider_ctrl"] = "YES";
			js["depart_ctrl"] = "YES";
			
			//如果供应商有设置,则不控制进价调整
			if(dw_1.DataWindowColumnExists("provider"))
			{
				var provctrl = Program.GetSystemConfig("CostOtherProvider","status","");
				ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? String.Empty : 
					dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
				// The exemption needs a non-empty provider that is found in the list (or a list
				// set to %), plus CostOtherProvider status 1. IndexOf is a substring test, so
				// provider P1 also matches a list holding P12.
				if(ls_provider != String.Empty && (ls_provctrl.IndexOf(ls_provider)>=0 || ls_provctrl == "%") && provctrl == "1")
				{
					js["provider_ctrl"] = "NO";
				}
			}
			return js;
		}
		/// <summary>
		/// Doubles backslashes and single quotes for quoted SQL literals; null stays null.
		/// </summary>
		private static string SqlEscape(string value)
		{
			return value == null ? null : value.Replace("\\","\\\\").Replace("'","''");
		}
	}
}
