/*
 * Report windows built on PowerBuilder DataWindows. They let the user pick a query mode, reshape
 * the report to suit it, and hand that mode to the query. All but one window create a horizontal
 * radio group in panel1 during SetFormLayout and keep the chosen label in is_type. The radio
 * handler reloads the DataWindow object, hides the columns the mode does not use, and adds an
 * empty row. GetQueryData, ModifyQueryData and ModifyDefaultQueryData copy is_type into the query
 * dictionary, or AddOperatorPurCondition places it in the SQL. Some windows write the queried date
 * ranges into report text objects after retrieval.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using g;

namespace Jalmevik.Forest.Tiger
{
  /// <summary>
  /// Supplier report window with three modes: detail, supplier summary and store summary. Each mode
  /// only changes which columns are visible. The radio handler compares the button Tag with the
  /// same label strings passed to CreateHRedioBox, so a label and its switch case must match
  /// character for character.
  /// </summary>
  internal class w_repo_provider_yfhx : w_basic_zgreport
  {
    /// <summary>
    /// Starts empty rather than "明细". That way the first call from ue_initializtion gets past the
    /// same-mode guard in radio_CheckedChanged and the detail layout is applied once.
    /// </summary>
    public string is_type = string.Empty;
    public w_repo_provider_yfhx()
    {
      this.DataWindowClearDate = "NO";
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();
      this.txtInput.Visible = false;   //过滤框
      this.QuickBox.Visible = false; //查询框.
      this.label1.Visible = false;     //常用条件显示框


      GroupBox radioshopbox = CreateHRedioBox("明细,供应商汇总,门店汇总", "明细", 10, "");
      this.panel1.Controls.Add(radioshopbox);
      // The y value centres the box vertically in panel1. For example, a panel 60 high and a box
      // 40 high give y = (60 - 40) / 2 = 10. The x value is measured from QuickBox even though
      // QuickBox was hidden above.
      radioshopbox.Location = new Point(QuickBox.Right - 30, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";


    }
    public override void ue_initializtion()
    {
      base.ue_initializtion();
      // The library list is assigned before the DataWindow object name because the DataWindow
      // control looks the object up in that list.
      this.dw_report.LibraryList = this.is_LibraryList;
      this.dw_report.DataWindowObject = "dw_repo_provider_yfhx";
      is_query_window = "dw_repo_provider_yfhx_query";
      // Passes the label itself as sender, which takes the string branch of the handler, so the
      // initial layout is applied without a real click.
      radio_CheckedChanged("明细", null);

    }
    /// <summary>
    /// Accepts either a mode name passed as a string or the RadioButton that raised CheckedChanged.
    /// WinForms raises that event both for the button being unchecked and for the one being
    /// checked, so the early return on Checked == false lets only the newly checked button act.
    /// </summary>
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string lsformat = string.Empty;
      string hideCol = string.Empty;
      string strsql = string.Empty;
      string strcond = string.Empty;
      string strmodify = string.Empty;
      string columnname = string.Empty;

      if (sender != null && sender is string)
      {
        typename = sender as string;
      }
      else
      {
        if ((sender as RadioButton).Checked == false) return;
        typename = (sender as RadioButton).Tag.ToString();

      }
      // Re-selecting the current mode does nothing, which avoids reloading the DataWindow and
      // losing its rows.
      if (is_type == typename) return;
      is_type = typename;
      // Assigning an empty name and then the same name again reloads the object definition. The
      // loop below only ever hides columns, so without this reload, columns hidden by the previous
      // mode would stay hidden in the new one.
      strsql = this.dw_report.DataWindowObject;
      this.dw_report.SetRedrawOff();
      this.dw_report.DataWindowObject = "";
      this.dw_report.DataWindowObject = strsql;
      // "明细" has no case, so hideCol stays empty and every column keeps the visibility the
      // reloaded definition gives it.
      switch (typename)
      {
        case "供应商汇总":
          hideCol = "busdate,organ,billid,resume,remark";
          break;
        case "门店汇总":
          hideCol = "busdate,provider,contractid,billid,resume,remark";
          break;
      }
      strcond = strcond == string.Empty ? string.Empty : ",compute_1," + strcond + ",";
      // Wrapping the list in commas makes IndexOf match whole names only. For example, hideCol
      // becomes ",busdate,organ,billid,resume,remark,", and the column "organ" is found by
      // searching ",organ,". A column whose name merely appears inside another name would not
      // match.
      hideCol = hideCol == string.Empty ? string.Empty : "," + hideCol + ",";

      foreach (DataWindowColumn dw in this.dw_report.dwColumn)
      {
        // Only columns that are currently visible are considered. Each match is hidden through a
        // Modify expression of the form "<column>.visible=0".
        if (dw.Visible == true)
        {
          if (strcond != string.Empty)
          {
            if (strcond.IndexOf("," + dw.ColumnName + ",") < 0)
            {
              strmodify = dw.ColumnName + ".visible=0";
              this.dw_report.Modify(strmodify);
            }
          }

          if (hideCol.IndexOf("," + dw.ColumnName + ",") >= 0)
          {
            strmodify = dw.ColumnName + ".visible=0";
            this.dw_report.Modify(strmodify);
          }
        }
      }
      this.DataWindowChildLoadInfo("local");
      // InsertRow(0) appends a blank row after the last row, so the freshly reloaded report shows
      // one empty line until a query fills it.
      this.dw_report.InsertRow(0);

      this.dw_report.SetRedrawOn();

    }
    /// <summary>
    /// Adds the current mode under "type" after the base class has built the query dictionary, so
    /// the mode reaches the query along with the other conditions.
    /// </summary>
    public override xdic GetQueryData(xdic qs, string QueryWindow = "")
    {
      qs = base.GetQueryData(qs, QueryWindow);
      qs["type"] = is_type;
      return qs;
    }

    public override void ModifyDefaultQueryData(xdic qs)
    {
      base.ModifyDefaultQueryData(qs);
      // op_code comes from the base window and is put in as the default operator alongside the
      // mode.
      qs["operator"] = op_code;
      qs["type"] = is_type;
    }

    public override bool ModifyQueryData(xdic obj = null)
    {
      bool rt = false;
      // A false result from the base stops the method before the mode is written. Otherwise the
      // method returns true.
      rt = base.ModifyQueryData(obj);
      if (rt == false) return false;
      if (obj == null) obj = new xdic();

      obj["type"] = is_type;

      return true;
    }

  }
  /// <summary>
  /// Order report window with four modes: detail, goods summary, supplier summary and batch
  /// summary. It passes the mode under "cxfs" rather than "type" and adds two items to the window
  /// menu.
  /// </summary>
  internal class w_repo_order_els : w_basic_zgreport
  {
    public string ls_Filter1 = string.Empty;
    /// <summary>
    /// Starts as "明细" to match the radio group's default. ue_initializtion never calls the handler,
    /// so nothing is reapplied at start-up.
    /// </summary>
    public string is_type = "明细";

    public w_repo_order_els()
    {

      this.DataWindowClearDate = "NO";
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();
      this.QuickBox.Visible = false; //查询框.
      this.label1.Visible = false;     //常用条件显示框


      GroupBox radioshopbox = CreateHRedioBox("明细,商品汇总,供应商汇总,批次汇总", "明细", 20, "");
      this.panel1.Controls.Add(radioshopbox);
      radioshopbox.Location = new Point(50, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";

    }
    public override void ue_initializtion()
    {
      // DSTable and is_query_window are set before base.ue_initializtion runs, while the library
      // list and object name are assigned after it.
      this.DSTable = "cur_stock";
      this.is_query_window = "dw_repo_order_els_query";
      base.ue_initializtion();
      this.dw_report.LibraryList = this.is_LibraryList;
      this.dw_report.DataWindowObject = "dw_repo_order_els";

    }
    public override List<xdic> CreateMenuList(string as_menu)
    {
      List<xdic> rt = null;
      rt = base.CreateMenuList(as_menu);
      // Each menu entry is an xdic built from alternating key and value items, giving a "name"
      // used as the menu identifier and a "title" shown to the user.
      xdic menu = new xdic(new object[] { "name", "m_movetoacc", "title", "商品清退" });
      rt.Add(menu);
      menu = new xdic(new object[] { "name", "m_accepttoadjust", "title", "商品撤柜" });
      rt.Add(menu);
      return rt;
    }
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string lsformat = string.Empty;
      string hideCol = string.Empty;
      string strsql = string.Empty;
      string strcond = string.Empty;
      string strmodify = string.Empty;
      string columnname = string.Empty;

      string strOrganCode = string.Empty;

      if (sender != null && sender is string)
      {
        typename = sender as string;
      }
      else
      {
        if ((sender as RadioButton).Checked == false) return;
        typename = (sender as RadioButton).Tag.ToString();

      }


      // No same-mode guard here, so every checked event reapplies the layout.
      is_type = typename;

      strsql = this.dw_report.DataWindowObject;
      // Reloads the object to bring back columns hidden by the previous mode. SetControlStyle then
      // restyles the freshly loaded definition.
      this.dw_report.DataWindowObject = "";
      this.dw_report.DataWindowObject = strsql;
      this.dw_report.SetRedrawOff();
      this.SetControlStyle(dw_report);
      switch (typename)
      {
        case "明细":
          hideCol = "";
          break;
        case "商品汇总":
          // Summary modes hide the identity columns they aggregate over. Goods summary drops bill
          // and order ids and the supplier. Supplier summary drops the goods and price columns as
          // well.
          hideCol = "billid,ordid,id,provider";
          break;
        case "批次汇总":
          hideCol = "provider,costprice,price,unit,nature,code,barcode,name,spec,mark";
          break;
        case "供应商汇总":
          hideCol = "billid,ordid,id,code,barcode,name,spec,mark,costprice,price,unit,nature";
          break;
      }
      strcond = strcond == string.Empty ? string.Empty : ",compute_1," + strcond + ",";
      hideCol = hideCol == string.Empty ? string.Empty : "," + hideCol + ",";

      foreach (DataWindowColumn dw in this.dw_report.dwColumn)
      {
        // Skips anything that is not a column or a computed field, the getrow() row-number
        // compute, and every object outside the detail band. Headers and totals therefore keep
        // their visibility whatever the mode.
        if (dw.Type != "column" && dw.Type != "compute") continue;
        if (dw.Expression == "getrow()") { continue; }
        if (dw.Band.ToLower() != "detail") { continue; }
        if (dw.Visible == true)
        {
          if (strcond != string.Empty)
          {
            if (strcond.IndexOf("," + dw.ColumnName + ",") < 0)
            {
              strmodify = dw.ColumnName + ".visible=0";
              this.dw_report.Modify(strmodify);
            }
          }
          if (hideCol.IndexOf("," + dw.ColumnName + ",") >= 0)
          {
            strmodify = dw.ColumnName + ".visible=0";
            this.dw_report.Modify(strmodify);
          }
        }
      }
      this.DataWindowChildLoadInfo(null, dw_report, "", "local");
      this.dw_report.InsertRow(0);
      this.dw_report.SetRedrawOn();

    }
    public override xdic GetQueryData(xdic qs, string QueryWindow = "")
    {
      qs = base.GetQueryData(qs, QueryWindow);

      // Creates a dictionary if the base returns null, so "cxfs" can always be written.
      if (qs == null) qs = new xdic();
      qs["cxfs"] = is_type;
      return qs;
    }
  }

  /// <summary>
  /// Time-slot sales report grouped by department, maker, category level or item. The mode is only
  /// stored and sent as "type", and the report layout does not change with it. A checkbox switches
  /// to a whole-day time window, which CheckQuery applies to the query.
  /// </summary>
  public class w_repo_qsdxs : w_basic_zgreport
  {
    public string is_type = "大类";
    /// <summary>
    /// Holds the strings "Yes" or "No" rather than a bool. CheckQuery compares against "Yes"
    /// exactly.
    /// </summary>
    public string is_alltime = "No";
    /// <summary>
    /// Fixed bounds that replace the user's times when the whole-day option is on.
    /// </summary>
    public string is_starttime = "00:00";
    public string is_endtime = "23:59";
    public w_repo_qsdxs()
    {
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();
      this.QuickBox.Visible = false; //查询框.
      this.label1.Visible = false;     //常用条件显示框

      GroupBox radioshopbox = CreateHRedioBox("部门,厂商,大类,中类,明细类,商品", "大类", 10, "");
      this.panel1.Controls.Add(radioshopbox);
      radioshopbox.Location = new Point(QuickBox.Right + 20, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";
      // The checkbox label must equal the case string in chk1_CheckedChanged, which matches on the
      // checkbox Text.
      GroupBox CheckBox = CreateHCheckBox("显示全天时段销售", "", 5, "", 0, 16);
      this.panel1.Controls.Add(CheckBox);
      CheckBox.Location = new Point(radioshopbox.Right + 10, (panel1.Height - CheckBox.Height) / 2);
      CheckBox.Text = "显示全天";
    }
    public override void ue_initializtion()
    {

      this.is_query_window = "dw_graph_waste_sdrtb_query";
      base.ue_initializtion();

      // The default object is assigned only when base initialization left the DataWindow without
      // one.
      if (dw_report.DataWindowObject == string.Empty)
      {
        this.dw_report.LibraryList = this.is_LibraryList;
        this.dw_report.DataWindowObject = "dw_repo_sdsell_sortzball";
      }
    }
    /// <summary>
    /// Adds the mode, an empty "mark" and the whole-day flag. The method returns true whatever the
    /// base call returned.
    /// </summary>
    public override bool ModifyQueryData(xdic qs)
    {
      base.ModifyQueryData(qs);
      qs["type"] = this.is_type;
      qs["mark"] = "";

      qs["alltime"] = this.is_alltime;

      return true;
    }
    /// <summary>
    /// Normalises starttime and endtime to five-character HH:mm values and never rejects the query.
    /// An empty value or one shorter than 5 characters gets the default. A value 6 to 15 characters
    /// long keeps its first five characters, so "08:30:00" becomes "08:30". A value of 16
    /// characters or more is read as "yyyy-MM-dd HH:mm..." and characters 11 to 15 give the time. A
    /// value of exactly 5 characters is left unchanged.
    /// </summary>
    public override bool CheckQuery(ref string as_errmsg, xdic qs)
    {
      string ls_value = string.Empty;
      //	check starttime
      ls_value = qs.GetItemString("starttime");
      if (ls_value == string.Empty || ls_value.Length < 5)
        qs["starttime"] = "00:00";
      else if (ls_value.Length > 5 && ls_value.Length < 16)
        qs["starttime"] = xapi.left(ls_value, 5);
      else if (ls_value.Length >= 16)
        qs["starttime"] = ls_value.Substring(11, 5);

      //	check endtime

      ls_value = qs.GetItemString("endtime");
      if (ls_value == string.Empty || ls_value.Length < 5)
        qs["endtime"] = "23:59";
      else if (ls_value.Length > 5 && ls_value.Length < 16)
        qs["endtime"] = xapi.left(ls_value, 5);
      else if (ls_value.Length >= 16)
        qs["endtime"] = ls_value.Substring(11, 5);
      // Runs after normalisation, so the whole-day option overrides whatever times the user
      // entered with 00:00 and 23:59.
      if (is_alltime=="Yes")
      {
        qs["starttime"] = is_starttime;
        qs["endtime"] = is_endtime;
      }


      return true;
    }

    /// <summary>
    /// Unlike the other handlers, this one reads the button Text rather than its Tag and has no
    /// string-sender path. The object is reloaded and Reset clears its rows, and is_type is updated
    /// before SetControlStyle runs.
    /// </summary>
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string strsql = string.Empty;
      if ((sender as RadioButton).Checked == false) return;
      typename = (sender as RadioButton).Text;

      this.dw_report.SetRedrawOff();
      strsql = this.dw_report.DataWindowObject;
      this.dw_report.DataWindowObject = "";
      this.dw_report.DataWindowObject = strsql;
      this.dw_report.Reset();
      is_type = typename;
      SetControlStyle(dw_report);
      this.DataWindowChildLoadInfo("local");
      this.dw_report.SetRedrawOn();
    }
    /// <summary>
    /// 修改查询的默认参数供子窗口创建查询框使用.
    /// </summary>
    /// <param name="qs"></param>
    public override void ModifyDefaultQueryData(xdic qs)
    {
      base.ModifyDefaultQueryData(qs);
      string startdate = string.Empty;
      DateTime dtmModifyDate;
      // A default is set only for a field that exists in the query DataWindow and is visible. Both
      // dates default to yesterday at midnight, because DateTime.Today carries no time of day.
      if (dw_query.DataWindowObjectExists("startdate") && dw_query.GetProperty("startdate.visible") == "1")
      {
        dtmModifyDate = DateTime.Today; dtmModifyDate =  dtmModifyDate.AddDays(-1);
        startdate = dtmModifyDate.ToString();
        qs["startdate"] = DateTime.Parse(startdate);
      }
      if (dw_query.DataWindowObjectExists("enddate") && dw_query.GetProperty("enddate.visible") == "1")
      {
        dtmModifyDate = DateTime.Today; dtmModifyDate = dtmModifyDate.AddDays(-1);
        startdate = dtmModifyDate.ToString();
        qs["enddate"] = DateTime.Parse(startdate);
      }
      if (dw_query.DataWindowObjectExists("starttime") && dw_query.GetProperty("starttime.visible") == "1")
      {
        qs["starttime"] = "00:00";
      }
      if (dw_query.DataWindowObjectExists("endtime") && dw_query.GetProperty("endtime.visible") == "1")
      {
        // The default end time is the current time of day, stored as a TimeSpan rather than a
        // string.
        qs["endtime"] = DateTime.Now.TimeOfDay;
      }
    }
    /// <summary>
    /// 假如需要对查询后的数据进行一些处理，可以对该方法进行修改.
    /// </summary>
    /// <returns>返回处理是否成功(true成功/false不成功).</returns>
    public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
    {
      string startdate = string.Empty;
      string enddate = string.Empty;
      string starttime = string.Empty;
      string endtime = string.Empty;
      string ls_sql = string.Empty;

      // The base always receives "YES" for redraw, whatever this method was given.
      if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
      if (this.dw_report == null) return true;
      if (this.dw_report.IsValid == false) return true;
      try
      {
        if (as_redraw == "YES") this.dw_report.SetRedrawOff();

        if (this.jquery.ContainsKey("startdate") && this.jquery.ContainsKey("enddate"))
        {
          if (this.jquery["startdate"] != null && (this.jquery["startdate"] is DateTime || base_function.IsDateTime(this.jquery.GetString("startdate"))))
            startdate = this.jquery.GetDateTime("startdate").ToString("yyyy-MM-dd");
          else
            startdate = "2000-01-01";
          if (this.jquery["enddate"] != null && (this.jquery["enddate"] is DateTime || base_function.IsDateTime(this.jquery.GetString("enddate"))))
            enddate = this.jquery.GetDateTime("enddate").ToString("yyyy-MM-dd");
          else
            enddate = DateTime.Now.ToString("yyyy-MM-dd");
        }

        if (this.jquery.ContainsKey("starttime") && this.jquery.ContainsKey("endtime"))
        {
          if (this.jquery["starttime"] != null)
            starttime = this.jquery.GetItemString("starttime");
          else
            starttime = "00:00";
          if (this.jquery["endtime"] != null)
            endtime = this.jquery.GetItemString("endtime");
          else
            endtime = "23:59";
        }
        else
        {
          // When either time key is absent, the method returns before writing the caption, so
          // dates alone are never shown. The finally block still runs and sets the report
          // read-only.
          return true;
        }

        if (startdate != string.Empty)
        {
          ls_sql = "统计日期:" + startdate + " -- " + enddate;
        }
        if (starttime != string.Empty)
        {
          ls_sql = ls_sql + "  时段:" + starttime + " -- " + endtime;
        }
        this.dw_report.Modify("t_datexx.text='" + ls_sql + "'");
      }
      catch (Exception ex)
      {
        // A failure while building the caption is recorded in Errmsg, and the method still reports
        // success.
        Errmsg = ex.Message;
      }
      finally
      {
        this.dw_report.ReadOnly = "yes";
      }
      return true;
    }


    /// <summary>
    /// Only the whole-day checkbox is handled here. Any other checkbox text is passed on to the
    /// base handler.
    /// </summary>
    public override void chk1_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      bool is_checked = false;
      string columnname = string.Empty;
      string sql = string.Empty;
      if (sender is CheckBox)
      {
        typename = (sender as CheckBox).Text;
        is_checked = (sender as CheckBox).Checked;
      }
      switch (typename)
      {
        case "显示全天时段销售":
          if (is_checked == true)
          {
            is_alltime = "Yes";
          }
          else
          {
            is_alltime = "No";
          }
          break;
        default:
          base.chk1_CheckedChanged(sender, e);
          break;
      }
    }
  }
  /// <summary>
  /// Cashier report that runs the stored procedure named in is_sql. It has no radio group, so
  /// "type" is always the fixed value in is_type.
  /// </summary>
  internal class w_repo_receiver_cfme : w_basic_excelreport
  {
    public string is_type = "收银员明细";

    public w_repo_receiver_cfme()
    {
      string lsformat = string.Empty;
      this.is_sql = "execute up_repo_receiver";
    }
    public override void ue_initializtion()
    {
      base.ue_initializtion();
      // Here DSTable is set after base initialization, unlike the windows that set it before.
      this.DSTable = "account";

      is_query_window = "dw_repo_receiver_query";
    }
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
    }
    public override xdic GetQueryData(xdic qs, string QueryWindow = "")
    {
      // The base result is not used. The mode is written into the dictionary the caller passed in.
      base.GetQueryData(qs, QueryWindow);
      qs["type"] = is_type;
      return qs;
    }
    public override bool ModifyQueryData(xdic obj = null)
    {
      bool rt = false;
      if (obj == null) obj = new xdic();
      return rt;
    }
  }
  /// <summary>
  /// Cashier reconciliation report with four modes, backed by the up_repo_receiver_hx stored
  /// procedure. Changing the mode only updates is_type, which reaches the query as "type". The
  /// layout is not rebuilt.
  /// </summary>
  internal class w_repo_receiver_hx : w_basic_excelreport
  {
    public string is_type = "按收银员统计";

    public w_repo_receiver_hx()
    {
      string lsformat = string.Empty;
      this.is_sql = "execute up_repo_receiver_hx";
    }
    public override void ue_initializtion()
    {
      base.ue_initializtion();
      this.DSTable = "account";
      is_query_window = "dw_repo_receiver_query";
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();


      GroupBox radioshopbox = CreateHRedioBox("按收银员统计,收银员明细,场地统计,门店每日", "按收银员统计", 10, "");
      this.panel1.Controls.Add(radioshopbox);
      radioshopbox.Location = new Point(QuickBox.Right + 20, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";

      // A quick-menu panel docked on the right of panel1. BringToFront changes its z-order, and
      // WinForms uses z-order to decide the order in which docked controls are laid out.
      Panel operbox = CreateQuickMenuPanel("刷新收银员对帐表",false, "");
      this.panel1.Controls.Add(operbox);
      operbox.BringToFront();
      operbox.Dock = DockStyle.Right;
    }
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
    }
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string strsql = string.Empty;
      if ((sender as RadioButton).Checked == false) return;
      typename = (sender as RadioButton).Tag.ToString();
      if ((sender as RadioButton).Checked == false) return;
      // Each label maps to the same string. A Tag matching none of the cases leaves is_type as it
      // was.
      switch (typename)
      {
        case "按收银员统计":
          is_type = "按收银员统计";
          break;
        case "收银员明细":
          is_type = "收银员明细";
          break;
        case "场地统计":
          is_type = "场地统计";
          break;
        case "门店每日":
          is_type = "门店每日";
          break;
      }

    }
    public override xdic GetQueryData(xdic qs, string QueryWindow = "")
    {
      base.GetQueryData(qs, QueryWindow);
      qs["type"] = is_type;
      return qs;
    }
    public override bool ModifyQueryData(xdic obj = null)
    {
      bool rt = false;
      // The dictionary is created before the base call so the base and the "type" assignment work
      // on the same object. The base result is returned.
      if (obj == null) obj = new xdic();
      rt = base.ModifyQueryData(obj);
      obj["type"] = is_type;
      return rt;
    }
  }
  /// <summary>
  /// Sales comparison report with four modes. "门店" switches to a separate store-level DataWindow
  /// object. "类别" and "供应商" use the default object with the spec, unit, category and price columns
  /// hidden. "商品" has no case and keeps the current object as it is.
  /// </summary>
  internal class w_repo_sale_db : w_basic_zgreport
  {
    public string is_type = string.Empty;
    public w_repo_sale_db()
    {
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();


      GroupBox radioshopbox = CreateHRedioBox("门店,商品,类别,供应商", "商品", 10, "");
      this.panel1.Controls.Add(radioshopbox);
      radioshopbox.Location = new Point(QuickBox.Right + 20, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";

    }
    public override void ue_initializtion()
    {
      this.DSTable = "cur_stock";
      this.is_query_window = "dw_repo_sale_db_query";
      base.ue_initializtion();
      this.dw_report.LibraryList = this.is_LibraryList;
      this.dw_report.DataWindowObject = "dw_repo_sale_db";
    }
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string lsformat = string.Empty;
      string hideCol = string.Empty;
      string strsql = string.Empty;
      string strcond = string.Empty;
      string strmodify = string.Empty;
      string columnname = string.Empty;

      string strOrganCode = string.Empty;

      if (sender != null && sender is string)
      {
        typename = sender as string;
      }
      else
      {
        if ((sender as RadioButton).Checked == false) return;
        typename = (sender as RadioButton).Tag.ToString();

      }

      is_type = typename;

      this.dw_report.SetRedrawOff();
      this.SetControlStyle(dw_report);
      switch (typename)
      {
        case "类别":
          // The object is reassigned only when another one is loaded. When it is already current,
          // the existing definition and column visibility are kept.
          if (this.dw_report.DataWindowObject != "dw_repo_sale_db")
            this.dw_report.DataWindowObject = "dw_repo_sale_db";
          hideCol = "spec,unit,sort,costprice,price,memprice";
          break;
        case "供应商":
          if (this.dw_report.DataWindowObject != "dw_repo_sale_db")
            this.dw_report.DataWindowObject = "dw_repo_sale_db";
          hideCol = "spec,unit,sort,costprice,price,memprice";
          break;
        case "门店":
          this.dw_report.DataWindowObject = "dw_repo_shopsale_db";
          break;
      }
      strcond = strcond == string.Empty ? string.Empty : "," + strcond + ",";
      hideCol = hideCol == string.Empty ? string.Empty : "," + hideCol + ",";

      foreach (DataWindowColumn dw in this.dw_report.dwColumn)
      {
        if (dw.Visible == true)
        {
          if (strcond != string.Empty)
          {
            if (strcond.IndexOf("," + dw.ColumnName + ",") < 0)
            {
              strmodify = dw.ColumnName + ".visible=0";
              this.dw_report.Modify(strmodify);
            }
          }
          if (hideCol.IndexOf("," + dw.ColumnName + ",") >= 0)
          {
            strmodify = dw.ColumnName + ".visible=0";
            this.dw_report.Modify(strmodify);
          }
        }
      }
      this.DataWindowChildLoadInfo(null, dw_report, "", "local");
      this.dw_report.InsertRow(0);

      this.dw_report.SetRedrawOn();
    }
    /// <summary>
    /// After the base fills defaults, each comparison date is set to the main date one year
    /// earlier, via AddYears(-1). A February 29 therefore maps to February 28. The casts assume the
    /// stored values are DateTime.
    /// </summary>
    public override void ModifyDefaultQueryData(xdic qs)
    {
      DateTime startdate = Convert.ToDateTime("2000-01-01");
      DateTime enddate = Convert.ToDateTime("2000-01-01");
      base.ModifyDefaultQueryData(qs);
      if (qs.ContainsKey("startdate"))
      {
        startdate = (DateTime)qs["startdate"];
        qs["startdate"] = startdate;
        qs["startdate1"] = startdate.AddYears(-1);
      }

      if (qs.ContainsKey("enddate"))
      {
        enddate = (DateTime)qs["enddate"];
        qs["enddate"] = enddate;
        qs["enddate1"] = enddate.AddYears(-1);
      }
    }
    public override xdic GetQueryData(xdic qs, string QueryWindow = "")
    {
      // Calls the base default filling, not this class's override, so startdate1 and enddate1 are
      // not added by this step. The mode then goes in under "cxfs".
      base.ModifyDefaultQueryData(qs);

      qs = base.GetQueryData(qs, QueryWindow);

      if (qs == null) qs = new xdic();
      qs["cxfs"] = is_type;
      return qs;
    }
    /// <summary>
    /// When the report has a t_db text object, writes the comparison range into it. A missing end
    /// date means today, and a missing start date means one month before the end. Missing
    /// comparison dates get a 1990 sentinel. For "年同比", any comparison date earlier than 2000 is
    /// replaced by the main date one year earlier, so a sentinel end becomes the main end minus one
    /// year. Other comparison types keep the sentinel, and the caption then shows 1990-01-01.
    /// </summary>
    public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
    {
      DateTime dtmendDate, dtmstartDate;
      string ls_comptype = string.Empty;
      DateTime startdate1 = new DateTime(1990, 1, 1);
      DateTime enddate1 = new DateTime(1990, 1, 1);
      if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
      // With no library list or object loaded there is nothing to caption, so the method returns
      // success.
      if (this.dw_report.LibraryList == string.Empty || this.dw_report.DataWindowObject == string.Empty) return true;
      try
      {
        if (this.dw_report.DataWindowObjectExists("t_db"))
        {
          string ls_datescop = string.Empty;
          dtmendDate = (jquery["enddate"] == null ) ? DateTime.Today : jquery.GetDateTime("enddate");
          dtmstartDate = (jquery["startdate"] == null ) ? dtmendDate.AddMonths(-1) : jquery.GetDateTime("startdate"); 
          ls_comptype = jquery.GetString("comptype");
          enddate1 = (jquery["enddate1"] == null ) ? new DateTime(1990, 1, 1) : jquery.GetDateTime("enddate1");
          startdate1 = (jquery["startdate1"] == null ) ? new DateTime(1990, 1, 1) : jquery.GetDateTime("startdate1");        
          //如果是年同比
          switch (ls_comptype)
          {
            case "年同比":
              enddate1 = enddate1 < new DateTime(2000, 1, 1) ? dtmendDate.AddYears(-1) : enddate1;
              startdate1 = startdate1 < new DateTime(2000, 1, 1) ? dtmstartDate.AddYears(-1) : startdate1;
              break;
          }
          
        ls_datescop = "对比日期:" + startdate1.ToString("yyyy-MM-dd") + " -- " + enddate1.ToString("yyyy-MM-dd");
        this.dw_report.Modify("t_db.text='" + ls_datescop + "'");
        }
      }
      catch (Exception ex)
      {
        Errmsg = ex.Message;
      }

      // Runs after the try block, so the report is made read-only even when captioning failed.
      this.dw_report.Modify("datawindow.Readonly='yes'");


      return true;
    }
  }
  /// <summary>
  /// Delivery-application bill report with three modes. Each mode is a list of columns to keep, and
  /// every other visible column is hidden. It also builds SQL filter fragments from query fields
  /// and puts the mode into the operator condition.
  /// </summary>
  internal class w_repo_sendapply : w_basic_zgreport
  {
    public string is_type = string.Empty;
    public w_repo_sendapply()
    {
    }
    public override void SetFormLayout()
    {
      base.SetFormLayout();
      this.QuickBox.Visible = false; //查询框.
      this.label1.Visible = false;     //常用条件显示框


      GroupBox radioshopbox = CreateHRedioBox("票据汇总,明细,汇总", "票据汇总", 10, "");
      this.panel1.Controls.Add(radioshopbox);
      radioshopbox.Location = new Point(60, (panel1.Height - radioshopbox.Height) / 2);
      radioshopbox.Text = "查询方式";

    }
    public override void ue_initializtion()
    {
      this.DSTable = "billdata_fath";
      this.is_query_window = "dw_basic_bill_query";
      base.ue_initializtion();
      this.dw_report.LibraryList = this.is_LibraryList;
      this.dw_report.DataWindowObject = "dw_repo_sendapply";
      // Applies the default layout at start-up through the string-sender path of the handler.
      radio_CheckedChanged("票据汇总",null);
    }
    public override void radio_CheckedChanged(Object sender, EventArgs e)
    {
      string typename = string.Empty;
      string strsql = string.Empty;
      string hideCol = string.Empty;
      string strcond = string.Empty;
      string strmodify = string.Empty;

      if (sender != null && sender is string)
      {
        typename = sender as string;
      }
      else
      {
        if ((sender as RadioButton).Checked == false) return;
        typename = (sender as RadioButton).Tag.ToString();
      }
      strsql = this.dw_report.DataWindowObject;

      this.dw_report.SetRedrawOff();
      // Reloads the object so columns hidden by the previous mode are visible again before the new
      // list is applied.
      this.dw_report.DataWindowObject = "";
      this.dw_report.DataWindowObject = strsql;
      is_type = typename;
      // Each case lists the columns to keep. A label that matches no case leaves strcond empty, so
      // only the compute and date objects added below stay visible.
      switch (typename)
      {
        case "明细":
          strcond = "id,busdate,organ,sort,code,barcode,name,spec,unit,provider,pack_amou,amount,costprice,sum_cost,operator,verifier,remark";
          break;
        case "汇总":
          strcond = "organ,code,barcode,name,spec,unit,provider,pack_amou,amount,sum_cost";
          break;
        case "票据汇总":
          strcond = "id,busdate,organ,provider,sort,pack_amou,amount,sum_cost,operator,verifier,remark";
          break;
      }

      strcond += ",date_1,date_2,date_3,";

      // The list is extended with the date_1..date_3 and compute_1..compute_3 objects so they
      // always stay visible, and it is wrapped in commas for whole-name matching. For "汇总", the
      // column id is not in the list, so ",id," is not found and id is hidden, while organ is
      // found and stays.
      strcond = ",compute_1,compute_2,compute_3," + strcond + ",";
      foreach (DataWindowColumn dw in this.dw_report.dwColumn)
      {
        if (dw.Visible == true)
        {
          if (strcond != string.Empty)
          {
            if (strcond.IndexOf("," + dw.ColumnName + ",") < 0)
            {
              strmodify = dw.ColumnName + ".visible=0";
              this.dw_report.Modify(strmodify);
            }
          }

          if (hideCol.IndexOf("," + dw.ColumnName + ",") >= 0)
          {
            strmodify = dw.ColumnName + ".visible=0";
            this.dw_report.Modify(strmodify);
          }
        }
      }

      this.DataWindowChildLoadInfo("local");


      this.dw_report.InsertRow(0);
      this.dw_report.SetRedrawOn();

    }
    public override string AddCondition(string ls_item, string ls_value)
    {
      string strcond = "";
      string ls_orders = string.Empty;
      // Full-width spaces become normal spaces before trimming, so a value typed with them counts
      // as empty or matches correctly. An empty item name or value adds no condition.
      ls_value = ls_value.Replace("　", " ").Trim();
      if (ls_item == string.Empty || ls_value == string.Empty) return strcond;
      // Backslashes and single quotes are doubled before the value goes inside a quoted SQL
      // literal. For example, code A'1 becomes " and billdata_chi.code like 'A''1%' ".
      string ls_safe = ls_value.Replace("\\", "\\\\").Replace("'", "''");
      switch (ls_item.ToLower())
      {
        case "id":
          strcond = string.Format(" and billdata_fath.id like '{0}%' ", ls_safe);
          break;
        case "code":
          strcond = string.Format(" and billdata_chi.code like '{0}%' ", ls_safe);
          break;
        case "name":
          // Goods name, category and supplier are matched through a commodity subquery on the
          // goods code. The name search is a substring match, while most other fields are prefix
          // matches.
          strcond = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_safe);
          break;
        case "sort":
          strcond = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_safe);
          break;
        case "provider":
          strcond = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", ls_safe);
          break;
        case "remark":
          strcond = string.Format(" and billdata_fath.{1} like '%{0}%' ", ls_safe, ls_item);
          break;
        case "client":
          strcond = string.Format(" and billdata_fath.client like '{0}%' ", ls_safe);
          break;
        case "operator":
        case "verifier":
          strcond = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_safe, ls_item);
          break;
        case "busdate1":
          strcond = string.Format(" and billdata_fath.busdate>='{0}' ", ls_safe);
          break;
        case "recdate1":
          strcond = string.Format(" and billdata_fath.recdate>='{0}' ", ls_safe);
          break;
        case "busdate2":
          strcond = string.Format(" and billdata_fath.busdate<='{0}' ", ls_safe);
          break;
        case "recdate2":
          // The upper receipt-date bound is written as "less than the next day", so every time
          // within the chosen end day is included.
          strcond = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_safe);
          break;
        case "depart":
          strcond = string.Format(" and billdata_fath.organ in(select organ from sys_depart where code like '{0}%') ", ls_safe);
          break;
        case "organ":
          strcond = string.Format(" and billdata_fath.organ like '{0}%' ", ls_safe);
          break;
        default:
          // Any other field name is left to the base, which receives the untrimmed-escaping
          // original ls_value rather than ls_safe.
          strcond = base.AddCondition(ls_item, ls_value);
          break;
      }
      return strcond;
    }
    public override string AddOperatorPurCondition(string as_sql, string as_operator)
    {
      string strcond = string.Empty;
      strcond = base.AddOperatorPurCondition(as_sql, as_operator);
      // The base condition may contain a :as_type placeholder. It is replaced with the current
      // mode label in quotes, so the SQL sees the mode the user selected.
      strcond = strcond.Replace(":as_type", "'" + this.is_type + "'");
      return strcond;

    }
    public override bool ue_refresh()
    {
      // The base result is not used. After each refresh the delete menu item is enabled and the
      // method reports success.
      base.ue_refresh();
      this.ue_setMenu("m_delete", "enabled", "true");
      return true;
    }

  }


}
