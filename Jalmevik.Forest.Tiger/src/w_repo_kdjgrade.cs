/*
 * Shows a report of sales receipts grouped into amount bands, with a detail or summary mode. The
 * radio box sets is_type, which GetQueryData sends with each query, and reloads the DataWindow
 * layout, hiding the date columns in summary mode. CheckQuery checks and pads the list of band
 * bounds before a query runs. Double-clicking a band row turns the saved query conditions and that
 * row's bounds into SQL on the archive sales table, and shows the matching sale lines in a modal
 * detail window.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_kdjgrade: w_basic_zgreport
	{
		/// <summary>
		/// The current mode, either "明细" or "汇总"; it starts as "明细" in SetFormLayout and is
		/// replaced on each radio change.
		/// </summary>
		string is_type=String.Empty;
		GroupBox gbox1=null;

		public w_repo_kdjgrade()
		{
            
		}

		public override void SetFormLayout()
		{
            base.SetFormLayout();
			this.QuickBox.Visible = false;
			label1.Visible = false;

			// The radio Tag values "明细" and "汇总" are the strings radio_CheckedChanged switches on.
			gbox1 = CreateHRedioBox("明细,汇总","明细", 10, "");
			this.panel1.Controls.Add(gbox1);
			// Centres the radio box vertically in panel1, 60 pixels from its left edge.
			gbox1.Location=new Point(60,(panel1.Height-gbox1.Height)/2);
			gbox1.Text="";
			is_type="明细";
		}

		public override void ue_initializtion()
		{
			this.is_query_window = "dw_repo_kdjgrade_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_kdjgrade";
		}

		/// <summary>
		/// Accepts either a radio button or a plain string naming the mode. Resetting
		/// DataWindowObject reloads the default layout so that columns hidden by an earlier mode
		/// show again.
		/// </summary>
		public  override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string lv_type=string.Empty,lv_dw=string.Empty;
			if(sender!=null&&sender is string)
			{
                lv_type = sender as String;
            }
			else
			{
				// CheckedChanged fires for the button being cleared as well as the one being
				// checked, so only the newly checked button goes on.
				if(!(sender as RadioButton).Checked)return;
				lv_type = (sender as RadioButton).Tag.ToString();
			}
			lv_dw=this.dw_report.DataWindowObject;
			this.dw_report.SetRedrawOff();
			this.dw_report.DataWindowObject="";
			this.dw_report.DataWindowObject=lv_dw;
			this.is_type = lv_type;
			switch(lv_type)
			{
				case "明细":lv_type="";break;
				// In summary mode these columns are hidden; the comma wrapping keeps names from
				// matching part of a longer column name.
				case "汇总":lv_type = "busdate,date_2";break;
			}				
			// For example, "busdate,date_2" becomes ",busdate,date_2,"; in detail mode the string
			// stays empty, IndexOf finds nothing, and no column is hidden.
			lv_type = lv_type == String.Empty ? String.Empty : "," + lv_type + ",";
			foreach(DataWindowColumn col in dw_report.dwColumn)
			{
				// Columns that are already hidden are skipped, so Modify is called only for
				// visible columns named in the list.
				if(!col.Visible)continue;
				if(lv_type.IndexOf("," + col.ColumnName + ",") < 0)continue;
				string f = col.ColumnName + ".visible=0";
				dw_report.Modify(f);
			}
			this.DataWindowChildLoadInfo("local");
			this.dw_report.InsertRow(0);
			dw_report.SetRedrawOn();
		}

		public override g.xdic GetQueryData(g.xdic qs, string QueryWindow="")
		{
			
            qs = base.GetQueryData(qs, QueryWindow);
			// Sends the current mode with the query conditions, so the query can tell detail from
			// summary.
			qs["type"]=is_type;
            return qs;
		}
		/// <summary>
		/// Normalises full-width commas and edge commas, then requires 5 to 15 numeric bounds. For
		/// example, "100,200,300,400,500" becomes "-99999,100,200,300,400,500,99999".
		/// </summary>
		public override bool CheckQuery(ref string as_errmsg,g.xdic qs)
		{
			string lv_value=string.Empty;
            Decimal ld_dec=0m;
            lv_value = ForestJson.GetItemString(qs, "grade");
			lv_value = lv_value.Replace("，",",");
            lv_value = lv_value.Trim();
			if (lv_value.StartsWith(",")) lv_value = lv_value.Substring(1);
			if (lv_value.EndsWith(",")) lv_value = lv_value.Substring(0,lv_value.Length-1);
			string[] lv_strs = g.xapi.split(lv_value,new string[]{","});
			// The count is checked on the user's bounds before padding, so 15 bounds can become 17
			// once the outer bands are added.
			if(lv_strs.Length < 5 || lv_strs.Length > 15)
			{
				as_errmsg="分级数不能少于5个或多于15个！";
				return false;
			}
			for(int ii = 0; ii < lv_strs.Length; ii++)
			{
                // Any bound that Decimal.Parse cannot read rejects the whole list.
                try
                {
                    ld_dec = Decimal.Parse(lv_strs[ii]);
                }
                catch (Exception e)
                {
					as_errmsg="分级数据只能是以逗号分隔的数字型！";
					return false;
                }
			}
			// Adds open-ended outer bands unless the user's own bounds already go beyond ±9999.
			if(Decimal.Parse(lv_strs[0])>=-9999)
			{
				lv_value = "-99999," + lv_value;
			}
			if(Decimal.Parse(lv_strs[lv_strs.Length -1])<=9999)
			{
				lv_value = lv_value + ",99999";
			}
			// Writes the normalised and padded list back into the conditions, so the query uses it
			// in place of the user's text.
			qs["grade"] = lv_value;
			return true;
		}

		/// <summary>
		/// Doubles backslashes and single quotes for use inside a single-quoted SQL literal; a null
		/// or empty value is returned unchanged.
		/// </summary>
		private static string uf_SqlText(string as_value)
		{
			if (string.IsNullOrEmpty(as_value)) return as_value;
			return as_value.Replace("\\", "\\\\").Replace("'", "''");
		}

        /// <summary>
        /// Opens the receipts whose totals fall in [startnum, endnum) for the clicked grade row,
        /// but only when that row counts between 1 and 1000.
        /// </summary>
        public override void dw_report_DoubleClick(object sender,EventArgs e)
		{
			string lv_value=string.Empty;
			string lv_obj=string.Empty;
			Sybase.DataWindow.ObjectAtPointer m_pointer=dw_report.ObjectUnderMouse;
			string lv_name=m_pointer.Gob.Name;
			string ls_title=string.Empty;
			string lv_reportTitle = string.Empty;
			string lv_growth=string.Empty;
			StringBuilder lv_where=new StringBuilder();		
			string lv_alias=string.Empty;
			decimal ldec_num=0.000m;
			decimal ldec_num1=0.000m;
			decimal ldec_num2=0.000m;

			if(dw_report.DataWindowObject==string.Empty)return;
			if(dw_report.RowCount<=0)return;
			if(jquery ==null) return;
			// When the click lands on the DataWindow itself, the current object is used instead; a
			// text object is replaced by its displayed text.
			if(lv_name.ToUpper()=="DATAWINDOW")lv_name=dw_report.CurrentObject;
			if(lv_name.ToUpper()=="DATAWINDOW" || lv_name==string.Empty) return;
			lv_value=dw_report.Describe(lv_name+".type");
			if(lv_value=="text")lv_name=dw_report.Describe(lv_name+".text");
			g.xdic qs=ForestJson.Clone(jquery);
			// The current row must lie between 1 and RowCount before any of its items are read.
			if(dw_report.il_CurrentRow<=0 || dw_report.il_CurrentRow>dw_report.RowCount)return ;
			// Null bounds and counts are read as 0, so a row with a null or zero count stops at
			// the next check.
			ldec_num1=this.dw_report.IsItemNull(dw_report.il_CurrentRow,"startnum")?0:this.dw_report.GetItemDecimal(dw_report.il_CurrentRow,"startnum");
			ldec_num2=this.dw_report.IsItemNull(dw_report.il_CurrentRow,"endnum")?0:this.dw_report.GetItemDecimal(dw_report.il_CurrentRow,"endnum");
			ldec_num=this.dw_report.IsItemNull(dw_report.il_CurrentRow,"coms")?0:this.dw_report.GetItemDecimal(dw_report.il_CurrentRow,"coms");
			if(ldec_num<=0)return;
			if(ldec_num>1000)
			{
				System.MsgBox.ShowError("数据量太大,不支持双击查看");
				return;
			}
			try
			{
				u_infobox.setinfo("正在检索数据......");
				this.dw_4.DataWindowObject="dw_sell_waste_all";
				lv_obj=dw_4.DataWindowObject;
				// Only startdate, enddate, organ and vip_type become filters; null or empty values
				// and any other keys add nothing. Here the end date is inclusive (<=).
				foreach(var pair in qs)
				{
					if(pair.Value == null)continue;
					lv_value=pair.Value.ToString();
					if(lv_value == string.Empty)continue;
					lv_value=uf_SqlText(lv_value);
					switch(pair.Key.ToLower())
					{
						case "startdate":
							lv_where.Append(string.Format(" and sell_waste_all.selldate>='{0}' ",lv_value));
							break;
						case "enddate":
							lv_where.Append(string.Format(" and sell_waste_all.selldate<='{0}' ",lv_value));
							break;
						case "organ":
							// The organ code is matched as a prefix, so an organ code also takes
							// in every organ whose code starts with it.
							lv_where.Append(string.Format(" and sell_waste_all.depart in (select code from sys_depart where sys_depart.organ like '{1}%') ",pair.Key,lv_value));
							break;
						case "vip_type":
							lv_where.Append(string.Format(" and sell_waste_all.cardid<>'' and exists(select 1 from vip_cards where vip_cards.card_id=sell_waste_all.cardid and vip_cards.vip_type='{1}')",pair.Key,lv_value));
							break;
					}					
				}
				// Picks out the receipts for each day and till whose sales-plus-returns total lies
				// in the band; {0} and {1} are the band bounds.
				string ss="select date_format(sell_waste_all.selldate,'%Y-%m-%d') as busdate,sell_waste_all.posid,sell_waste_all.receipt from sell_waste_all \r\n"+
								"\t\t\t\t\t\t\t\twhere sell_waste_all.type in ('单品销售','退货') group by date_format(sell_waste_all.selldate,'%Y-%m-%d'),sell_waste_all.posid,sell_waste_all.receipt\r\n\t" +
                                "\t\t\t\t\t\t\t\thaving sum(sell_waste_all.sum_sell) >={0} and sum(sell_waste_all.sum_sell)<{1} ";
                // For example, a row with startnum 100 and endnum 200 keeps receipts whose total
                // is at least 100 and below 200.
                ss=string.Format(ss, ldec_num1,ldec_num2);
                // The receipt query gets the same date, organ and card filters as the detail
                // query, so both cover the same sales.
                String conwhere = base_function.gf_add_where(ss, lv_where.ToString());
				// Points the detail DataWindow's SQL at the archive table, then joins it to the
				// matching receipts by inserting an inner join before the commodity join.
				ss = Regex.Replace(this.dw_4.is_sql,"SELL_WASTE_DAY","SELL_WASTE_ALL",RegexOptions.IgnoreCase);
                ss = base_function.gf_add_where(ss, lv_where.ToString());
                // This depends on the detail SQL containing the exact text "left join commodity";
                // without it no join is inserted and the receipt band does not filter the lines.
                ss=ss.Replace("left join commodity","inner join ("+conwhere+") as a1 on a1.receipt=sell_waste_all.receipt and a1.posid=sell_waste_all.posid left join commodity");
				// Missing start or end dates show as 2000-01-01 and today in the detail title.
				DateTime ldt_startdate=(jquery["startdate"]==null? new DateTime(2000,1,1):jquery.GetDateTime("startdate"));
                DateTime ldt_enddate = (jquery["enddate"] == null? System.DateTime.Today: jquery.GetDateTime("enddate"));
				ls_title=ldt_startdate.ToString("yyyy-MM-dd")+" -- "+ldt_enddate.ToString("yyyy-MM-dd")+"    ("+ lv_reportTitle.Replace("'","")+")";
				// The query result string is passed unchanged to the detail window as its data.
				lv_growth = zg.GetSQLResult(ss);
				w_basic_showdetail lw_detail=new w_basic_showdetail();
				lw_detail.ParentWindow=this.WindowName;
                lw_detail.CorpName = this.CorpName;
				lw_detail.as_dateinfo=ls_title;
				lw_detail.LibraryList = this.is_LibraryList;
				lw_detail.DataWindowObject = lv_obj;
				lw_detail.zg=zg;
                lw_detail.is_corpid = SYS.corpid;
                lw_detail.as_data = lv_growth;
				lw_detail.Width=1020;
				lw_detail.Height=520;
				lw_detail.ShowDialog();
			}
			finally
			{
				// Runs even when building or showing the detail throws, so the status text is
				// always cleared.
				u_infobox.setinfo("");
			}
		}
	}
}
