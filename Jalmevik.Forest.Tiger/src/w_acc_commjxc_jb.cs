/*
 * Builds the commodity purchase, sale and stock report for handler accounting over the account
 * table, with a radio choice between tax-inclusive and tax-exclusive purchase price. The radio
 * handler stores the choice in as_type and rewrites the header text of four cost columns by adding
 * or stripping a "无税" prefix. AddCondition turns each query field into a SQL fragment over
 * account, commodity, comm_barcode and sys_depart. ModifyQueryData fills in only a default start
 * date.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik.Forest;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
	/*
	商品进销存（经办人核算）
	 */
	internal class w_acc_commjxc_jb : w_basic_zgreport
	{
		public string as_type = "含税进价";
		public w_acc_commjxc_jb()
		{
		}
		
		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_acc_commjxc_query";
			base.ue_initializtion();
			dw_report.LibraryList = this.is_LibraryList;
			dw_report.DataWindowObject = @"dw_acc_commjxc_jb";
			// These two flags are set after base initialization.
			DataWindowClearDate="NO";
			//----------加载查询窗体来源------------------
			ReplaceFromQueryWindow="YES";
		}
		
		public override void SetFormLayout()
		{
			//---------------------窗口初始化---------------------------------------
			base.SetFormLayout();
			
			txtInput.Visible=false;
			QuickBox.Visible=false;
			this.label1.Visible=false;
            GroupBox groupbox;
            groupbox = CreateHRedioBox("含税进价,无税进价", "含税进价", 10);
            panel1.Controls.Add(groupbox);
            groupbox.Location = new System.Drawing.Point(50, (panel1.Height - groupbox.Height) / 2);
            groupbox.Text = "查询方式";
		}
		
		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_type="";
			string ls_col_all="sum_cost,cost_jh,cost_th,cost_qm";
			string ls_colname="";
			string ls_title="";
			// Accepts a view name as a string or a RadioButton's Text. Any other sender leaves
			// ls_type empty, which is handled as tax-exclusive. The Checked state is not tested.
			if(sender is string)
			{
				ls_type = sender as string;
			}
			else if(sender is RadioButton)
			{
				ls_type=(sender as RadioButton).Text;
			}
			
			try{
				dw_report.SetRedrawOff();	
				this.as_type=ls_type;
				foreach(string col in ls_col_all.Split(new char[]{','})){
					if(col==string.Empty){continue;}
					ls_colname=dw_report.Describe(col+"_t.text");
					// For example, under tax-exclusive a header "成本" becomes "无税成本", and an
					// existing "无税成本" first becomes "无税无税成本" and is collapsed back to "无税成本".
					// Under tax-inclusive every "无税" is removed, giving "成本".
					ls_title=ls_type=="含税进价"?ls_colname.Replace("无税",""):("无税"+ls_colname).Replace("无税无税","无税");
					dw_report.Modify(col+"_t.text='"+ls_title+"'");
				}
			}catch(Exception e1){
				// Errors are shown to the user, and redraw is restored in finally either way.
				MsgBox.ShowError(e1.Message);
			}finally{
				dw_report.SetRedrawOn();
			}
			
			
		}
		
		
		//拼接查询
		public override string AddCondition(string ls_item, string ls_value)
		{
			string w = string.Empty;
			string ls_sort=string.Empty;
			string[] ls_arr;
			string cnt=string.Empty;
			// An empty value returns three spaces rather than an empty string.
			if (ls_value.ToString()==string.Empty) return "   ";
			ls_value = ls_value.Replace("'", "''");

			switch (ls_item)
			{
				case "code":
					//从comm_barcode表获取code
					if(((ls_value.Length>=8)) && base_function.IsNumber(ls_value))
					{
						ls_sort=string.Format("select count(*) from comm_barcode where barcode like '%{0}'", ls_value);
						cnt=zg.GetSQLResult(ls_sort);
						if (!cnt.StartsWith("0"))
						{
							w = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=account.code) ", ls_value);
						}
						else
						{
							w = string.Format(" and account.code like '{0}%' ", ls_value);						}
					}
					else
					{
						w = string.Format(" and account.code like '{0}%' ", ls_value);//与商品编码的查询方式不一样
					}
					break;
				case "barcode": 
					w = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=account.code) ", ls_value);
					break;
				case "name": w = string.Format(" and commodity.name like '%{0}%' ", ls_value); 		break;
				case "depart":w = string.Format(" and account.depart like '{0}%' ", ls_value);break;
				case "shop":
				case "organ":
					// Both shop and organ select the departments whose branch_id equals the value.
					w = string.Format(
						" and exists(select 1 from sys_depart where sys_depart.branch_id='{0}' and sys_depart.code=account.depart) ",ls_value);
					break;
				case "sort":
					if(ls_value.IndexOf(",")>=0)
					{
						// A comma list becomes ORed prefix matches with blank parts skipped; for
						// example, "01,02" gives " and ( commodity.sort like '01%'  or
						// commodity.sort like '02%' ) ".
						ls_arr=ls_value.Split(new char[]{','});
						cnt=string.Empty;
						foreach(string i in ls_arr)
						{
							if (i.Trim()==string.Empty) continue;
							if(cnt!=string.Empty) cnt+=" or ";
							cnt+=string.Format(" commodity.sort like '{0}%' ", i);//与商品编码的查询方式不一样
						}
						w=" and ("+cnt+") ";
					}
					else
					{
						w = string.Format(" and commodity.sort like '{0}%' ", ls_value);
					}
					break;
				case "provider":		w = string.Format(" and account.provider like '{0}%' ", ls_value);	break;
				case "jyfs":			w = string.Format(" and account.jyfs like '{0}%' ", ls_value);	break;
				case "acctype":      w = string.Format(" and account.acctype like '{0}%' ", ls_value);      break;
				case "nature":			w = string.Format(" and commodity.nature like '{0}%' ", ls_value);	break;
				case "startdate":
				// These keys return only blanks, so this method adds no lower date bound; the end
				// date gives a <= bound.
				case "busdate1":		w = string.Format("              ", ls_value);	break;
				case "enddate":
				case "busdate2":		w = string.Format(" and account.busdate<='{0}' ", ls_value);	break;
                case "acceptid":     w = string.Format(" and account.billid like '{0}%' ", ls_value); break;
				// Unlisted keys add only blanks.
				default: 				w = "  ";		break;
			}
			return w;
		}
		
		public override bool ModifyQueryData(g.xdic obj=null)
		{
			string err="";
			if(obj==null) obj=new g.xdic();
			// A missing or null startdate is set to "2000-01-01" in the dictionary the caller
			// passed in. This method does not call the base class.
			if (!obj.ContainsKey("startdate") || obj["startdate"]==null) obj["startdate"]="2000-01-01";
			return true;
		}
	}
	
}
