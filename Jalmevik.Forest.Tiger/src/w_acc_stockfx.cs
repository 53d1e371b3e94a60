/*
 * Builds the stock statistics report with two radio groups. One sets the grouping level (厂商, 大类,
 * 中类, 明细类) in is_type; the other sets whether to split by organization in is_cxfs. ModifyQueryData
 * copies both into the query data. A radio change clears the report, resizes the organ column and
 * rebuilds the right-click menu. "保存到类别" is added only for 明细类 without the split, and writes each
 * row's kxts back to comm_sort in one transaction. Default query dates run from 91 days ago to
 * yesterday.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/*
		进销存统计分析
	 */
public class w_acc_stockfx : w_basic_zgreport
{
	/// <summary>
	/// Both defaults match the default buttons created in SetFormLayout.
	/// </summary>
	public string is_type="厂商";
	public string is_cxfs = "分机构"; //窗口方式
	public w_acc_stockfx()
	{}
	
	public override void SetFormLayout()
	{
		base.SetFormLayout();
		this.QuickBox.Visible=false;
		this.label1.Visible=false;

        GroupBox groupbox;
        groupbox = CreateHRedioBox("厂商,大类,中类,明细类", "厂商", 10);
        panel1.Controls.Add(groupbox);
        // QuickBox is hidden, but its Right still anchors the first group; the second group sits
        // 30 pixels to the right of the first.
        groupbox.Location = new System.Drawing.Point(QuickBox.Right+20, (panel1.Height - groupbox.Height) / 2);
        groupbox.Text = "查询方式";

        GroupBox groupbox1;
        groupbox1 = CreateHRedioBox("分机构,不分机构", "分机构", 10);
        panel1.Controls.Add(groupbox1);
        groupbox1.Location = new System.Drawing.Point(groupbox.Right + 30, (panel1.Height - groupbox1.Height) / 2);
        groupbox1.Text = "窗口方式";
	}
	
	public override void ue_initializtion()
	{
		this.is_query_window="dw_repo_kdjfx_query";
		base.ue_initializtion();
		// dw_acc_stockfx is loaded only if base initialization left no object set.
		if (this.dw_report.DataWindowObject == string.Empty)
		{
			dw_report.LibraryList = this.is_LibraryList;
			dw_report.DataWindowObject = @"dw_acc_stockfx";
		}
	}
	
	public override bool ModifyQueryData(g.xdic qs)
	{
		base.ModifyQueryData(qs);
		// qs must not be null here, because it is written to directly.
		qs["type"]=is_type;
		// The split view sends an empty cxfs; the unsplit view sends "noorgan".
		qs["cxfs"] = is_cxfs == "分机构" ? "" : "noorgan";//特制! 
		return true;
	}

	public override void radio_CheckedChanged(object sender, EventArgs e)
	{
		string ls_describe = string.Empty;
		string ls_type=string.Empty;
	    if(!(sender as RadioButton).Checked) return;
	    ls_type =(sender as RadioButton).Text;
		dw_report.SetRedrawOff();

	    // Organization-mode buttons set is_cxfs and show the organ column at width 626 or hide it
	    // with width 0; any other button sets the grouping level.
	    if (ls_type == "分机构" || ls_type == "不分机构")
	    {
	    	this.is_cxfs =ls_type;
	    	if(ls_type == "分机构")	dw_report.Modify("organ.width=626");
			else  dw_report.Modify("organ.width=0");
	    }
	    else is_type=ls_type;
		dw_report.Reset();
		
		// The menu is emptied and rebuilt by SetOperatorMenu before the conditional item is put at
		// the front.
		dw_report.RightMenu="";
		SetOperatorMenu();//右键按钮最后增加的按钮
	   if(this.is_type == "明细类"&&this.is_cxfs=="不分机构"){
	   	dw_report.RightMenu="保存到类别,"+dw_report.RightMenu;
	   }
	   SetControlStyle(dw_report,"NO");//重置控制项目的按钮样式
		DataWindowChildLoadInfo("local");
		dw_report.SetRedrawOn();
	}
  
 	public override void ModifyDefaultQueryData(g.xdic qs)
	{
		base.ModifyDefaultQueryData(qs);
      
		//计算日期
		string sDate = string.Empty;
		// Defaults are set only for date fields that exist and are visible. For example, with
		// today as day D, startdate is D−91 and enddate is D−1.
		if ((dw_query.DataWindowObjectExists("startdate") && dw_query.GetProperty("startdate.visible") == "1") )
		{
			System.DateTime lDate=System.DateTime.Today;
			lDate = lDate.AddDays(-91);//前91天
			sDate=lDate.ToString();
			// The date is formatted and parsed with the same current culture, so the value
			// round-trips.
			qs["startdate"]=System.DateTime.Parse(sDate);
		}
		if ((dw_query.DataWindowObjectExists("enddate") && dw_query.GetProperty("enddate.visible") == "1") )
		{
			System.DateTime lDate=System.DateTime.Today;
			lDate = lDate.AddDays(-1);//昨天-早晨的数据不完整
			// The end date is passed as a date value, independent of the current culture's
			// date format.
			sDate=lDate.ToString();
			qs["enddate"]=lDate;
		}
	}
	
	public override void RightMenuClicked(object sender, EventArgs e)
	{
		string ls_name=string.Empty;
		string sql=string.Empty;
		g.xdic query=new g.xdic();
		string code=string.Empty;
		decimal kxts;
		StringBuilder rownum=new StringBuilder();
		string rtf=string.Empty;
		
		if(dw_report.RowCount<1) return;//防止Reset的时候，能触发右键tag错误

		//优先处理右键！
			if(sender is System.Windows.Forms.Button)
			{
				// The action name comes from a Button's text, a string or a menu item's text. Any
				// other sender leaves it empty and falls through to the base handler.
				ls_name=(sender as System.Windows.Forms.Button).Text;
			}
			else if(sender is string)
			{
				ls_name=sender as string;
			}
			else if(sender is ToolStripMenuItem)
			{
				ls_name=(sender as ToolStripMenuItem).Text;
			}

		switch(ls_name)
		{
			case "保存到类别":
			// DataWindow rows are 1-based. Rows with a null item or kxts, or with kxts outside the
			// range above 1 to 999, are skipped. A bracketed code is extracted from the item, so
			// "Name[0102]" gives "0102".
			for(int i=1;i<=dw_report.RowCount;i++)
			{
				if(dw_report.IsItemNull(i,"item")) {continue;}
				if(dw_report.IsItemNull(i,"kxts")) {continue;}
				if(dw_report.GetItemDecimal(i,"kxts")>1 && dw_report.GetItemDecimal(i,"kxts")<=999)
				{
					code=dw_report.GetItemString(i,"item");
					if(code.Contains("[")) code=code.Substring(code.IndexOf("[")+1);
					if(code.Contains("]")) code=code.Substring(0,code.IndexOf("]"));
				    kxts=dw_report.GetItemDecimal(i,"kxts");
				    sql=string.Format("update comm_sort set kxts ={0} where code='{1}';",kxts,code.Replace("'", "''"));
				    rownum.AppendLine(sql);
				}
			}
			// A builder longer than 10 characters holds at least one statement. If no rows
			// qualified, nothing runs and no message appears.
			if(rownum.Length>10)
			{
				// All updates run as one transaction; on failure the zg error is shown and the
				// success message is skipped.
				if(!zg.ExecuteSQLTransaction(rownum.ToString())){
					MsgBox.ShowError(zg.ErrorMessage);
					return;
				}
				MsgBox.Show("可销天数保存到类别成功!");
			}
			     break;
			     
			default:
			base.RightMenuClicked(sender, e);
			break;
		}
	}
}
}
