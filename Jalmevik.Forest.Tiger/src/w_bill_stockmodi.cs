/*
 * Defines a stock-correction bill window that reuses the stock-out bill and changes how detail
 * lines are computed and checked. The constructor registers four window settings, and
 * ue_initializtion then points the bill at its codes, procedures and DataWindow objects. On the
 * detail grid, editing the change column or the target stock column recomputes the other from
 * current stock and recalculates cost, and BatchSetDataWindowData reuses that same handler. A
 * button adds batch correction: a tab-separated text file is grouped by department and provider,
 * and each group becomes a new bill whose lines are imported by code. Saving is blocked when stock
 * is lowered without the TD right.
 */
using System;
using System.Collections.Generic ;
using System.Net.Sockets;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_stockmodi 的摘要说明。
	/// </summary>
	/// 库存修正 
	internal class w_bill_stockmodi : w_bill_stockout
	{
		public w_bill_stockmodi()
		{
			ReturnType = "string" ;
			
			// 本类需要的参数
			List<xdic> ywk = new List<xdic>() ;
			// Each xdic takes alternating key and value arguments; sReason is a checkbox whose
			// default is NO, and the other three are free text settings.
			ywk.Add(new xdic("code","sReason" ,"title","必须输入修正原因" ,"type","checkbox" ,"text" ,"必须输入修正原因","value" ,"必须输入修正原因\tYES/必须输入修正原因\tNO","default" ,"NO","tips" ,""));
			ywk.Add(new xdic("code" ,"ReasonList" ,"title" ,"修正原因列表" ,"type" ,"text" ,"value" ,"","tips","录入修正原因列表到此栏,以逗号分隔!"));
			ywk.Add(new xdic("code" ,"ZG_PROVIDER" ,"title" ,"不控制商品厂编" ,"type" ,"text"  ,"value" ,"","tips" ,"不控制厂编的供应商,录入下面到此栏,多个供应商之间,以逗号分隔,如果所有厂商,均不控制则录入%!" ));
			ywk.Add(new xdic("code" ,"remark" ,"title" ,"备注" ,"type" ,"text" ,"value" ,"" ,"default" ,"" ));
			
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = ywk;
			(appconfig[ClassName] as xdic)["jyfs"] = "经销,代销";
		}
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// RightMenuClicked handles a button tag with this same text.
			Panel btitle = CreateHButtonPanel("批量修正",5,0)  ;
			splitContainer1.Panel2.Controls.Add(btitle) ;
			// BringToFront raises the panel in the z-order so the other controls in Panel2 do not
			// cover it.
			btitle.BringToFront();
			btitle.Location = new Point(20,10);
		}
		
		public override void ue_initializtion()
		{
			// 设置指针和基本参数
			
			base.ue_initializtion();

			// These are set after the base call, so they replace whatever the base initialisation
			// assigned to the same fields.
			is_bill_code = "bill_159" ;
			is_bill_type = "库存修正单" ;
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc = "up_stockmodi_verify";
			is_cancel_proc = "up_stockmodi_rollback";
			
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			
			is_query_window = "dw_bill_stockmodi_query";
			dw_1.DataWindowObject = "dw_bill_stockmodi_fath";
			dw_2.DataWindowObject = "dw_bill_stockmodi_chi";
			dw_3.DataWindowObject = "dw_bill_stockmodi_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_stockmodi_fath_tree";
			// Detail rows are keyed by code, barcode and acceptid together, so a code can appear
			// once for each distinct barcode and acceptid pair.
			dw_2.PrimaryKeyColumn = "code,barcode,acceptid";
		}
		
		
		// 重写add函数 增加默认主供应商的操作
		public override bool ue_addtive()
		{
			bool ib_flag = false;
			ib_flag = base.ue_addtive();
			if(!ib_flag) return false ;
			
			// Both header fields start as 主供应商, which NewRequestJson treats as exempt from
			// provider control.
			dw_1.SetItemString(dw_1.il_CurrentRow,"provider","主供应商");
			dw_1.SetItemString(dw_1.il_CurrentRow,"contractid","主供应商");
			return true ;
		}
		                                                                                                                                    
		// 修改子项目 重写ItemChanged函数 在计算上使用成本价格成本价格为调整前的 结果是调整后的
		// 需要合同号
		public override void dw_2_ItemChanged (object sender, ItemChangedEventArgs e)
		{
			string ls_provider = string.Empty ;
			string ls_barcode= string.Empty;
			string ls_lrstatus = string.Empty ;
			string ls_colvalue= string.Empty;
			string ls_contract = string.Empty ;
			string ls_contract1 = string.Empty ;
			double ld_sumscore = 0 ;
			double ld_sumgivescore = 0;
			double ld_discount = 0 ;
			double ld_bPrice = 0 ;
			double ld_bAmount = 0 ;
			double ld_sum = 0;
			double ld_amount = 0;
			double ld_amount1 = 0;
			double ld_amount2 = 0 ;
			double ld_price = 0 ;
			double ld_Qty= 0 ;
			int   li_i =0;
			
			// Every detail edit is rejected until the header has both a provider and a contract; a
			// null cell counts as empty.
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"provider") ;
			if (ls_provider == string.Empty)
			{
				MessageBox.Show("请先输入调整供应商!" );
				e.Action = ItemChangedAction.Reject;
				return ;
			}
			ls_contract = dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"contractid") ;
			if(ls_contract == string.Empty)
			{
				MessageBox.Show("请先选择供应商合同!");
				e.Action = ItemChangedAction.Reject ;
				return  ;
			}
			// Cost price is read once before the switch and used unchanged, so sum_cost is always
			// target quantity times the pre-adjustment price; a null price gives zero cost.
			ld_price = dw_2.IsItemNull(e.RowNumber,"costprice")?0:dw_2.GetItemDouble(e.RowNumber,"costprice") ;
			switch(e.ColumnName)
			{
				case "code":
					base.dw_2_ItemChanged(sender,e) ;
					if(e.Action == ItemChangedAction.Reject)
					{
						return  ;
					}
					// Once the base accepts the code, the row takes the header's provider and
					// contract, and the target starts equal to current stock with a zero change.
					dw_2.SetItemString(e.RowNumber,"provider",ls_provider) ;
					dw_2.SetItemString(e.RowNumber,"contractid", ls_contract) ;
					ld_amount = dw_2.IsItemNull(e.RowNumber,"stock_amou")?0:dw_2.GetItemDouble(e.RowNumber,"stock_amou");
					dw_2.SetItemDouble(e.RowNumber,"stock_now",ld_amount) ;
					dw_2.SetItemDouble(e.RowNumber,"amount",0) ;
					break ;
				case "amount" ://
					// The change column is a delta. For example, stock 10 with a change of -3
					// gives target 7, and at price 2.5 the cost is 17.5. Empty or non-numeric
					// text is rejected.
					if (!double.TryParse(e.Data, out ld_amount1))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ld_amount2 = dw_2.IsItemNull(e.RowNumber,"stock_amou")?0:dw_2.GetItemDouble(e.RowNumber,"stock_amou") ;
					ld_amount = ld_amount1 + ld_amount2 ;
					dw_2.SetItemDouble(e.RowNumber,"stock_now",ld_amount) ;
					dw_2.SetItemDouble(e.RowNumber,"sum_cost",Math.Round(ld_amount*ld_price,2)) ;
					break;
				case "stock_now":
					if (!double.TryParse(e.Data, out ld_Qty))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ld_amount2 = dw_2.IsItemNull(e.RowNumber,"stock_amou")?0:dw_2.GetItemDouble(e.RowNumber,"stock_amou") ;
					// This is the inverse of the amount case: stock 10 and a typed target of 7
					// give a change of -3 and, at price 2.5, a cost of 17.5.
					ld_amount1 = ld_Qty - ld_amount2 ;
					dw_2.SetItemDouble(e.RowNumber,"amount",ld_amount1) ;
					dw_2.SetItemDouble(e.RowNumber,"sum_cost",Math.Round(ld_Qty*ld_price,2)) ;
					break ;
				case "acceptid":
					base.dw_2_ItemChanged(sender,e);
					if(e.Action == ItemChangedAction.Reject)
					{
						return  ;
					}
					// Current stock is read after the base handler has accepted the acceptid; the
					// row is then set to clear it, with target 0 and a change of minus current
					// stock, so 12 becomes -12. sum_cost is not recalculated in this branch.
					ld_amount = dw_2.IsItemNull(e.RowNumber,"stock_amou")?0:dw_2.GetItemDouble(e.RowNumber,"stock_amou") ;
					dw_2.SetItemDouble(e.RowNumber,"stock_now",0) ;
					dw_2.SetItemDouble(e.RowNumber,"amount",0-ld_amount);
					break ;
				default:
					// Any other column goes only through the base handler.
					base.dw_2_ItemChanged(sender,e) ;
					if(e.Action == ItemChangedAction.Reject)
					{
						return ;
					}
					break ;
			}
		}
		/// <summary>
		/// 批量录入数据
		/// </summary>
		/// <param name="ai_row"></param>
		/// <param name="as_column"></param>
		/// <param name="as_data"></param>
		/// <returns></returns>
		public override bool BatchSetDataWindowData(int ai_row,string as_column ,string as_data)
		{
			// The event carries the new text so dw_2_ItemChanged can recompute the paired column
			// and the cost exactly as it does for a typed edit.
			ItemChangedEventArgs e = new ItemChangedEventArgs(ai_row,as_column,as_data,0) ;
			switch(as_column)
			{
				case "amount":
				case "stock_now":
					// The value is written first because the handler sets only the other columns.
					// double.Parse throws on text that is not a number, whereas the handler itself
					// uses TryParse.
					dw_2.SetItemDouble(ai_row,as_column,double.Parse(as_data)) ;
					dw_2_ItemChanged(dw_2,e) ;
					return true ;
				// Only amount and stock_now are handled; any other column returns false and
				// nothing is changed.
				default:
					return false  ;
			}
		}
		/// <summary>
		/// 批量修正时 更改默认参数
		/// </summary>
		/// <param name="as_type">传入参数如果是修正那么可以控制供应商 厂编</param>
		/// <param name="js"></param>
		/// <returns></returns>
		public override xdic NewRequestJson(string as_type ="" , xdic js = null)
		{
			string ls_zg_provider = string.Empty;
			string ls_provider = string.Empty ;
			
			// 超级供应商直接影响 本地是否能校验通过
			ls_zg_provider = Program.GetSystemConfig("ZG_PROVIDER","message","") ;
			if(ls_zg_provider == string.Empty) ls_zg_provider = GetWindowConfig("ZG_PROVIDER","message","");
			
			// js is replaced by the base request, so a js passed in is not used. Both controls
			// start at YES, and only provider_ctrl can be relaxed.
			js = base.NewRequestJson(as_type) ;
			js["provider_ctrl"] = "YES";
			js["depart_ctrl"] = "YES";
			if(dw_1.DataWindowColumnExists("provider"))
			{
				ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"provider") ;
				/// 如果在那个范围内。则不需要控制
				if(ls_provider != string.Empty && (ls_zg_provider.IndexOf(ls_provider) >= 0 || ls_zg_provider == "%" || ls_provider == "主供应商"))
				{
					js["provider_ctrl"] = "NO";
				}
			}
			return js  ;
		}
		
		/// <summary>
		/// 批量修正 录入文本文件 固定格式为 部门+供应商+编号
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			string ls_tag = string.Empty ;
          	string ls_ret = string.Empty;
           	string filepath = string.Empty ; // 导入的文件路径		
          	string ls_barcode = string.Empty ;
          	string ls_depart = string.Empty ;
          	string ls_provider = string.Empty ;
          	
          	string ls_lastdp = string.Empty;
          	string ls_lastprovider = string.Empty;
          	string ls_barcodes = string.Empty;
          	
          	bool lb_flag = false ;
          	List<xdic> lj = new List<xdic>() ;
          	xdic rj = null ;
          	int li_go = 0 ;
          	
          	
          	// 取到点击按钮的TAG 
			if(sender is Button)
			{
				Button thisBtn = sender as Button ;
				// Only a Button sender supplies a tag; any other sender leaves it empty and falls
				// through to the base handler.
				ls_tag = thisBtn.Tag.ToString() ;
			}
			
			switch(ls_tag)
			{					
				case "批量修正":
					MsgBox.Show("请选择要导入的部门+供应商+商品编号的文本文件!");
					 // 设置文件选择对话框
		            OpenFileDialog open_dlg = new OpenFileDialog();
		            // The dialog starts in the directory used by the last import, or on the
		            // desktop otherwise. The chosen file's directory is stored back after
		            // selection.
		            if (Program.CurrentDirectory != string.Empty && Directory.Exists(Program.CurrentDirectory)) open_dlg.InitialDirectory = Program.CurrentDirectory;
		            else  open_dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
		            open_dlg.Filter = "文本文件(*.txt)|*.txt";
		            
		            
		            if(open_dlg.ShowDialog(this) != DialogResult.OK) return ;
		           // 取得文件路径
		            filepath = open_dlg.FileName;

		            if(filepath == string.Empty) return ;
		            Program.CurrentDirectory = base_function.GetFileInfo(filepath).path ;
		            
		            // 开始导入 
		            TextReader input_reader = new StreamReader(filepath,Encoding.Default) ;
		            while( (ls_barcode = input_reader.ReadLine()) != null)
		            {
		            	// Lines shorter than 4 characters, and lines with fewer than three
		            	// tab-separated fields, are skipped. When iContinue is false, reading
		            	// stops, but the groups already built are still imported.
		            	if(ls_barcode.Length < 4) continue  ;
		            	
		            	if(!iContinue) break ;
		            	
		            	string[] rs = ls_barcode.Split('\t');
		            	if(rs.Length < 3) continue;
		            	
		            	
		            	ls_depart = rs[0] ;
		            	ls_provider = rs[1] ;
		            	ls_barcode = rs[2] ;
		            	// 部门或者供应商 发生了变化
		            	if(ls_depart != ls_lastdp || ls_provider != ls_lastprovider ) // 前面的条件 一旦为真 则后边的条件不再进行判断 
		            	{
		            		rj = new xdic()  ;
		            		rj["depart"] = ls_depart ;
		            		rj["provider"] = ls_provider ;
		            		ls_barcodes = string.Empty ;
		            		lj.Add(rj) ;
		            	}
		            	
		            	ls_barcodes = ls_barcodes + ls_barcode + "\r\n" ;
		            	
		            	// The growing text is written back on every line, so data always holds the
		            	// full list for its group.
		            	rj["data"] = ls_barcodes;
		            	
		            	ls_lastprovider = ls_provider ;
		            	
		            	ls_lastdp = ls_depart;
		            }
		            input_reader.Close() ;
		            
		            // 根据生成的JSON对象 依次导入数据
		            foreach(xdic kj in lj)
		            {
		            	ls_barcode = ForestJson.GetItem(kj ,"data") ;
		            	// A group whose text is under 5 characters is skipped; a single code "AB"
		            	// plus its line break is 4 characters.
		            	if(ls_barcode.Length < 5) continue ;
		            	
		            	
		            	// 开始导入!
		            	lb_flag = ue_addtive();
		            	if(!lb_flag) return ;
		            	li_go = dw_1.il_CurrentRow ;
		            	dw_1.ScrollToRow(li_go) ;
		            	// Provider and department go in through SetColumn, SetText and AcceptText
		            	// so the header's item-change checks run as if the values were typed. The
		            	// department goes into the export column.
		            	dw_1.SetColumn("provider");
		            	dw_1.SetText(ForestJson.GetItem(kj,"provider"));
		            	if(!dw_1.AcceptText()) return  ;
		            	dw_1.SetColumn("export");
		            	dw_1.SetText(ForestJson.GetItem(kj,"depart"));
		            	if(!dw_1.AcceptText()) return  ;
		            	// The group's codes are imported into the detail grid's code column.
		            	ue_import(dw_2 , ls_barcode ,"code") ;
		            	if(!dw_2.AcceptText()) return ;
		            }
		            // This tag returns here, so the base handler never receives it.
		            return  ;
				default:
					break ;
			}
			base.RightMenuClicked(sender, e);
		}
		
		/// <summary>
		/// 保存前 如果有小于零的库存数 那么先要检查是否有调低权限
		/// </summary>
		/// <param name="ai_state"></param>
		/// <returns></returns>
		public override bool ue_CheckData(int ai_state)
		{
			bool ib_flag = false ;
			int li_row = 0;
			string ls_find = string.Empty ;
			ib_flag = base.ue_CheckData(ai_state);
			if(!ib_flag) return false ;
			switch(ai_state)
			{
				case 1:
					break ;
				// In state 2, one detail row with a negative change is enough to require the TD
				// right. State 1 and any other state add no check.
				case 2:
					ls_find = "amount<0" ;
					li_row = dw_2.FindRow(ls_find,1,dw_2.RowCount);
					if(li_row>0)
					{
						if(!uf_pur("TD") )
						{
							MsgBox.ShowError("无库存调低权限!") ;
							return false;
						}
					}
					break;
			}
			return ib_flag ;
		}
		
		/// <summary>
		/// 按允许修正的商品性质校验商品信息
		/// </summary>
		/// <param name="rs"></param>
		/// <param name="cfg"></param>
		/// <param name="as_change"></param>
		/// <returns></returns>
		public override bool VerifyCommodityInfo(xdic rs ,xdic cfg = null ,string as_change = null)
		{
			// Any cfg passed in is replaced, so only these commodity natures pass the check in
			// this window.
			cfg = new xdic("nature" , "联营单品,单品,散货,服装商品,服装商品明细,产成品");
			return base.VerifyCommodityInfo(rs ,cfg ,as_change) ;
		}
		
		/// <summary>
		/// 刷新的时候 使树状菜单不让变更部门
		/// </summary>
		/// <returns></returns>
		public override bool ue_refresh()
		{
			if(!base.ue_refresh()) return false ;
			// 修正的时候不让增加部门
			dw_tree.Modify("datawindow.Readonly='yes'") ;
			return true  ;
		}
		
	}
}
