/*
 * Reports stock movement bills from billdata_fath in five views, from a detail list up to totals
 * per department alone or with commodity, category or provider. One radio group picks the view,
 * stores it in as_type and hides detail columns outside that view's list. A second group picks the
 * bill type, which is kept in isBilltype and added as a LIKE test by AddOperatorPurCondition. A
 * text box sets as_bigsort, and AddCondition maps query items onto billdata_fath, billdata_chi and
 * sys_depart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Sybase.DataWindow;
using System.ServiceProcess;



namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_movecomm : w_basic_zgreport
	{
		/// <summary>
		/// Holds the tag of the last view button; "明细" matches the preselected button.
		/// </summary>
		public string as_type = "明细";
		
		public string isBilltype = "%";	
		
		/// <summary>
		/// Changes only when the 类别长度 box holds numeric text.
		/// </summary>
		public int as_bigsort = 2;	//大类排序取长度
		
		public w_repo_movecomm()
		{ 
		}
		
		public override void ue_initializtion()
		{
			DSTable = "billdata_fath";
			is_query_window = "dw_bill_move_query";
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_movecomm";
		}
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			this.txtInput.Visible = false;
			this.QuickBox.Visible = false;
			this.label1.Visible = false;
			GroupBox GroupBox0 = CreateHRedioBox("明细,部门,部门+商品,部门+大类,部门+厂商", "明细", 10, "");
			panel1.Controls.Add(GroupBox0);
			GroupBox0.Location = new Point(50, (panel1.Height-GroupBox0.Height)/2);
			GroupBox0.Text = "查询方式";
			
			// Both radio groups call the same radio_CheckedChanged, which tells them apart by tag.
			GroupBox GroupBox1 = CreateHRedioBox("全部,商品调拨单,商品配送单,商品退库单,商品批发配送单,商品内部退货单", "全部" , 10, "");
			panel1.Controls.Add(GroupBox1);
			GroupBox1.Location = new Point(GroupBox0.Right+15, (panel1.Height-GroupBox1.Height)/2);
			GroupBox1.Text = "单据范围";
			
			GroupBox GroupBox2 = CreateTextGroupBox("类别长度", as_bigsort.ToString(), "", 40);
			panel1.Controls.Add(GroupBox2);
			GroupBox2.Location = new Point(GroupBox1.Right+15, (panel1.Height-GroupBox2.Height)/2);
			GroupBox2.Text = "";
		}
		
		public override void  radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string billtype = String.Empty;
			string colList = String.Empty;
			string ls_text = String.Empty;
			string ls_tag = String.Empty;
			string ls_syntax = String.Empty;
			string ls_dataobject = String.Empty;

			// The event from the button being unchecked returns here, so each switch runs the body
			// once.
			if(!(sender as RadioButton).Checked)
				return ;
			ls_tag = (sender as RadioButton).Tag.ToString();
			ls_dataobject = this.dw_report.DataWindowObject;
			this.dw_report.SetRedrawOff();
			dw_report.iSort="busdate,code,provider";
			switch(ls_tag) {
				case "明细":
					colList = "busdate,organ,export,import,billid,code,main_barcode,name,spec,unit,amount,sum_cost,sum_price,sell_price,accetpid,provider,operator,verifier,recdate,ver_date,price,jyfs,sort,bill_type,bigsort";
					as_type=ls_tag;
					break;
				case "部门+商品":
					colList = "organ,export,import,code,main_barcode,name,spec,unit,amount,sum_cost,sum_price,sell_price,sort,bigsort";
					as_type=ls_tag;
					break;
				case "部门":
					colList = "organ,export,import,amount,sum_cost,sum_price,sell_price";
					as_type=ls_tag;
					break;
				case "部门+大类":
					colList = "organ,export,import,amount,sum_cost,sum_price,sell_price,bigsort";
					as_type=ls_tag;
					break;
				case "部门+厂商":
					colList = "organ,export,import,amount,sum_cost,sum_price,sell_price,provider";
					as_type=ls_tag;
					break;
				
				// The bill-range buttons only set the bill_type LIKE pattern; "%" matches every
				// move kind that the report reads.
				case "全部":
					isBilltype = "%";
					break;
				// Any tag that is neither a view nor "全部" is taken as a bill type and used
				// unchanged as the LIKE pattern.
				default:
					isBilltype = ls_tag;
					break;
			}
			// This is a substring test on the list, so every view tag passes ("部门" is part of
			// "部门+商品"). "全部" and the bill-type tags do not pass, so those buttons leave the
			// columns untouched.
			if("明细,门店,部门+商品,部门+大类,部门+厂商".Contains(ls_tag)) {
				// Setting the object empty and back reloads its definition, so columns hidden by
				// an earlier view show again before this view's hiding.
				dw_report.DataWindowObject = string.Empty;
				dw_report.DataWindowObject = ls_dataobject;
				// colList ends up wrapped twice, e.g. ",,organ,export,,". Searching for ",sort,"
				// still matches only whole names, so sort does not match bigsort.
				colList = (colList==string.Empty ? string.Empty : "," +colList+",");
				foreach(DataWindowColumn col in this.dw_report.dwColumn) {
					// Only detail-band columns are hidden, and a Modify failure on a column is
					// ignored.
					if(col.Band!="detail")
						continue;
					if( colList!=string.Empty && ("," + colList +",").IndexOf("," +col.ColumnName+",")<0) {
						try {
							this.dw_report.Modify(col.ColumnName+".visible=0");
						}catch {
							
						}
					}
				}
			}
			// These run after every click, including bill-type clicks.
			this.dw_report.Modify("datawindow.Readonly='yes'");
			DataWindowChildLoadInfo("local");
			this.dw_report.SetRedrawOn();			
		}
		
		
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = String.Empty;
			// Full-width spaces become plain spaces before trimming, so a value made only of them
			// counts as empty.
			ls_value = ls_value.Replace("　"," ").Trim();
			if(ls_item==String.Empty || ls_value==String.Empty) 
				return ls_sql;
			// base.AddCondition gets the trimmed value before its quotes are doubled.
			string ls_raw = ls_value;
			ls_value = ls_value.Replace("'", "''");
			switch(ls_item.ToLower())
			{
				case 	"id":
					ls_sql = string.Format(" and billdata_fath.id like '{0}%' ", ls_value );
					break;
				case 	"operator":
					ls_sql = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_value, ls_item );
					break;
				case "busdate1":
					ls_sql = String.Format(" and billdata_fath.busdate>='{0}' ",ls_value);	
					break;
				case "recdate1":
					ls_sql = String.Format(" and billdata_fath.recdate>='{0}' ",ls_value);
					break;
				case "busdate2":
					ls_sql = String.Format(" and billdata_fath.busdate<='{0}' ",ls_value);
					break;
				case "recdate2":
					// Comparing with the next day's midnight keeps recdate values with a time
					// during the end day.
					ls_sql = String.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ",ls_value);
					break;
				case "export_organ":
					// export must be a department code in sys_depart whose organ starts with the
					// value; import_organ does the same for import.
					ls_sql = String.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ",ls_value);
					break;
				case "import_organ" :
					ls_sql = String.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ",ls_value);
					break;
				case "provider" :
					// provider is read from the child table billdata_chi, not from the bill
					// header.
					ls_sql = String.Format(" and billdata_chi.provider like '{0}%' ",ls_value);
					break;
				case 	"export":
				case 	"import":
					ls_sql = String.Format(" and billdata_fath.{0} like '{1}%' ",ls_item,ls_value);
					break;
				case 	"statu":
					// "0" selects bills with no treasurer and no bill_treasurer row in state 1,
					// and "1" selects bills with a treasurer. Both exclude bills whose organ_code
					// equals SYS.organ_code, and any other value adds nothing.
					if(ls_value=="0") {
						ls_sql = String.Format(" and ifnull(billdata_fath.treasurer,'')='' and not exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1) and billdata_fath.organ_code<>'{0}' ",SYS.organ_code);
					} else if(ls_value=="1") {
						ls_sql = String.Format(" and ifnull(billdata_fath.treasurer,'')<>'' and billdata_fath.organ_code<>'{0}' ",SYS.organ_code);
					}
					break;
				default :
					ls_sql = base.AddCondition(ls_item,ls_raw);
					break;
			}
			return ls_sql;
		}
		
		
		public override void GroupTextBox_TextChanged(object sender, System.EventArgs e)
		{
			string type = String.Empty;
			type = (sender as TextBox) == null ? null : (sender as TextBox).Text;
			// Text that is not numeric leaves as_bigsort at its last value.
			if(base_function.IsNumber(type)) {
				as_bigsort = int.Parse(type);
			}
		}

		public override string AddOperatorPurCondition(string as_sql, string as_operator)
		{
			string rsql = String.Empty;
			rsql = base.AddOperatorPurCondition(as_sql, as_operator);
			
			// isBilltype starts as "%" (the default "全部" button) and the bill-range radio
			// changes it.
			rsql = base_function.gf_add_where(rsql, " and bill_type like '"+isBilltype+"'");
			return rsql;
		}		
	}
}
