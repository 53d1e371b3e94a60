/*
 * A sales report grouped by a level the user picks with a radio group: department, maker, category
 * levels or item. The chosen level is kept in is_type and passed to the query as "type". Changing
 * the level rebuilds the report empty until the next retrieve. CheckQuery cuts the start and end
 * time values down to HH:mm. ModifyDefaultQueryData sets yesterday and the whole day as defaults.
 * ue_retrieveend writes the date range and time range into the t_datexx caption.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger {
	public class w_repo_sdsell_sortzb : w_basic_zgreport {
		/// <summary>
		/// The default matches the default radio button 大类. ModifyQueryData copies it into the
		/// query as "type".
		/// </summary>
		public String is_type = "大类";
		public w_repo_sdsell_sortzb() {
		}

		public  override void  SetFormLayout() {
			base.SetFormLayout();
			QuickBox.Visible = false;
			label1.Visible = false;
			GroupBox rb = CreateHRedioBox("部门,厂商,大类,中类,明细类,商品","大类",10,"");
			panel1.Controls.Add(rb);
			rb.Location = new System.Drawing.Point(QuickBox.Right+20,(panel1.Height-rb.Height)/2);	//查询方式	
			rb.Text = "查询方式";
		}

		public override void ue_initializtion() {
			// Assigned before the base call, so the query window name is in place during base
			// initialisation.
			is_query_window = "dw_graph_waste_sdrtb_query";
			base.ue_initializtion();
			// The report object is set only when base initialisation left it empty.
			if(dw_report.DataWindowObject==String.Empty) {
				dw_report.LibraryList = is_LibraryList;
				dw_report.DataWindowObject = "dw_repo_sdsell_sortzb";
			}
		}
		
		public override bool  ModifyQueryData(g.xdic qs) {
			base.ModifyQueryData(qs);
			qs["type"] = is_type;
			return true;
		}
		
		/// <summary>
		/// Cuts time values to HH:mm. Empty or shorter than 5 becomes 00:00 or 23:59, lengths 6–15
		/// keep the first 5 characters, and 16 or more take characters 11–15. For example, a
		/// yyyy-MM-dd HH:mm:ss value yields its HH:mm part. A value of exactly 5 characters is left
		/// as is.
		/// </summary>
		public override bool CheckQuery(ref String as_errmsg, g.xdic qs) {
			String _v = String.Empty;
			_v = ForestJson.GetItemString(qs,"starttime");
			if(_v==String.Empty || _v.Length<5) qs["starttime"] = "00:00";
			else if(_v.Length>5 && _v.Length<16) qs["starttime"] = g.xapi.left(_v,5);
			else if(_v.Length>=16) qs["starttime"] = _v.Substring(11,5);
			_v = ForestJson.GetItemString(qs,"endtime");
			if(_v==String.Empty || _v.Length<5) qs["endtime"] = "23:59";
			else if(_v.Length>5 && _v.Length<16) qs["endtime"] = g.xapi.left(_v,5);
			else if(_v.Length>=16) qs["endtime"] = _v.Substring(11,5);
			return true;
		}
		
		public override void radio_CheckedChanged(System.Object sender, System.EventArgs e) {
			String _item = String.Empty, _v = String.Empty;
			if(!((RadioButton)sender).Checked) return;
			_item = ((RadioButton)sender).Text;
			dw_report.SetRedrawOff();
			// Clearing and setting the DataWindowObject again, then calling Reset, leaves an empty
			// report for the new grouping. is_type is set before the child data loads.
			_v = dw_report.DataWindowObject;
			dw_report.DataWindowObject = "";
			dw_report.DataWindowObject = _v;
			dw_report.Reset();
			is_type = _item;
			SetControlStyle(dw_report, "NO");
			DataWindowChildLoadInfo("local");
			dw_report.SetRedrawOn();
		}

		public override void ModifyDefaultQueryData(g.xdic qs) {
			base.ModifyDefaultQueryData(qs);
			String ls_date = String.Empty;
			// Each default applies only when that query field exists and is visible. Both dates
			// become yesterday at midnight.
			if(dw_query.DataWindowObjectExists("startdate") && dw_query.GetProperty("startdate.visible")=="1") {
				ls_date = DateTime.Today.AddDays(-1).ToString();
				qs["startdate"] = DateTime.Parse(ls_date);
			}
			if(dw_query.DataWindowObjectExists("enddate") && dw_query.GetProperty("enddate.visible")=="1") {
				ls_date = DateTime.Today.AddDays(-1).ToString();
				qs["enddate"] = DateTime.Parse(ls_date);
			}
			if(dw_query.DataWindowObjectExists("starttime") && dw_query.GetProperty("starttime.visible")=="1") {
				qs["starttime"] = "00:00";
			}
			if(dw_query.DataWindowObjectExists("endtime") && dw_query.GetProperty("endtime.visible")=="1") {
				qs["endtime"] = "23:59";
			}
		}
		
		public override bool ue_retrieveend(IForestConnection zgpipe, String as_currentid = "", String as_redraw = "YES")  {
			String ls_date1 = String.Empty, ls_date2 = String.Empty;
			String ls_time1 = String.Empty, ls_time2 = String.Empty, ls_title = String.Empty;
			String ls_temp = String.Empty, ls_temp1 = String.Empty, ls_temp2 = String.Empty, ls_filter = String.Empty,ls_type =String.Empty;
			int _i = 0; double d_temp;
			// The base class always gets "YES" as its redraw flag, whatever the caller passed.
			if(!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
			if(dw_report==null) return true;
			if(!dw_report.IsValid) return true;
			try {
				if(as_redraw=="YES") dw_report.SetRedrawOff();
				if(jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate")) {
					// A start date that is missing or not a date falls back to 2000-01-01, and an
					// invalid end date falls back to today.
					if(jquery["startdate"]!=null && (((jquery["startdate"] is DateTime)) || base_function.IsDateTime(jquery.GetString("startdate"))))
						ls_date1 = jquery.GetDateTime("startdate").ToString("yyyy-MM-dd");
					else ls_date1 = "2000-01-01";
					if(jquery["enddate"]!=null && ((jquery["enddate"] is DateTime) || base_function.IsDateTime(jquery.GetString("enddate"))))
						ls_date2 = jquery.GetDateTime("enddate").ToString("yyyy-MM-dd");
					else ls_date2 = DateTime.Now.ToString("yyyy-MM-dd");
				}
				if(jquery.ContainsKey("starttime") && jquery.ContainsKey("endtime")) {
					if(jquery["starttime"]!=null)
						ls_time1 = ForestJson.GetItemString(jquery,"starttime");
					else ls_date1 = "00:00";
					if(jquery["endtime"]!=null)
						ls_time2 = ForestJson.GetItemString(jquery,"endtime");
					else ls_date1 = "23:59";
				} else {
					// Without both time keys the caption is left as it was, but the finally block
					// still runs.
					return true;
				}
				ls_temp = String.Empty;
				if(ls_date1!=String.Empty) {
					// The caption shows the date range, then adds the time range, such as 00:00 --
					// 23:59, when a start time is set.
					ls_temp = "统计日期:"+ls_date1+" -- "+ls_date2;
				}
				if(ls_time1!=String.Empty) {
					ls_temp += "  时段:"+ls_time1+" -- "+ls_time2;
				}
				dw_report.Modify("t_datexx.text='"+ls_temp+"'");
				return true;
			} catch(Exception e) {
				// An error is kept in Errmsg, and the method still reports success.
				Errmsg = e.Message;
				return true;
			} finally {
				// On every exit, including the early returns inside try, the report becomes
				// read-only, and redraw comes back when it was turned off.
				dw_report.ReadOnly = "yes";
				if(as_redraw=="YES") dw_report.SetRedrawOn();
			}
		}
	}
}
