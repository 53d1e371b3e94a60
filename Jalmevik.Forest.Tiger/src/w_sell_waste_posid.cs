/*
 * Two report windows built on the daily sales-waste window. The first lists tills, lets the user
 * tick some, and exports one row per till and receipt with its rounded net total to an XML file
 * for the chosen date span. The second is a refund-ticket query. A two-option radio group switches
 * its stored base SQL between the daily table and the all-records table, and its conditions are
 * always forced to the refund type.
 */
using System;
using System.Linq;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
class w_sell_waste_posid : w_sell_waste_day
{

    public w_sell_waste_posid() : base()
    {
    }
    /// <summary>
    /// Runs after the base setup so the table, query window and report object set here take the
    /// place of the base values.
    /// </summary>
    public override void ue_initializtion()
    {
        base.ue_initializtion();
        DSTable = "sell_waste_day";
        this.is_query_window = "dw_sell_waste_day_query";
        dw_report.DataWindowObject = "dw_sell_waste_posid";
    }
    /// <summary>
    /// Once the base refresh succeeds, the report is made editable so the ifchoosed flags that
    /// ue_saveas reads can be ticked.
    /// </summary>
    public override bool ue_refresh()
    {
        if (!base.ue_refresh())
            return false;

        dw_report.Modify("datawindow.Readonly='no'");
        return true;
    }

    /// <summary>
    /// Checks export permission, asks for a file, saves the chosen folder, then builds the query
    /// from the report's date span and ticked tills. Any failed step returns false and writes no
    /// file.
    /// </summary>
    public override bool ue_saveas()
    {
        bool rtn = false;
        string error = string.Empty;
        string ls_sql = string.Empty;
        string ls_temp = string.Empty;
        string ls_startdate = string.Empty;
        string ls_enddate = string.Empty;
        string ls_posid = string.Empty;
        double ldbl_choose = 0;
        string ls_tmp = string.Empty;
        string ls_modify = string.Empty;

        //判断导出权限。
        rtn = this.uf_pur("S", ref error);

        if (!rtn)
        {
            // An empty error text means a refusal shows no message.
            if (error != string.Empty)
                System.Windows.Forms.MessageBox.Show(error, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return false;
        }

        if (dw_main == null)
            return false;
        if (dw_main.LibraryList == string.Empty || dw_main.DataWindowObject == string.Empty)
            return false;

        System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();

        dialog.InitialDirectory = this.CurrentDirectory;
        dialog.Filter = "XML文件(*.xml)|*.xml";
        dialog.FilterIndex = 2;
        dialog.RestoreDirectory = true;

        System.Windows.Forms.DialogResult result = dialog.ShowDialog();

        if (result != System.Windows.Forms.DialogResult.OK)
            return false;

        //获取文件目录路径。
        zgFile file_info = base_function.GetFileInfo(dialog.FileName);

        // The folder is saved to the options file so the next export dialog opens there.
        CurrentDirectory = file_info.path;
        opt.SetString("Main", "CurrentDirectory", this.CurrentDirectory);
        opt.Save();

        // One row per till and receipt, stamped with the earliest sale time. The total is rounded
        // to the XML_DOT decimal count (default 2). Receipts that net to zero are dropped: a 10.00
        // sale and a -10.00 refund on one receipt give 0 and are left out.
        ls_sql =
@"select
	0 as xh,
	ifnull((select message from system_config where code = 'SYS_NSR'),'') as nsrsbh,
	posid as skjbh,
	receipt as sklsh,
	date_format(min(sell_waste_all.selldate), '%Y%m%d%H%i%s') as sksj,
	round(sum(sum_sell), ifnull((select AUTOMATISM_LEN from system_config where code = 'XML_DOT'), 2)) as hjje
from
	sell_waste_all
where type in ('单品销售','退货','更正')
group by posid,receipt
having round(sum(sum_sell), ifnull((select AUTOMATISM_LEN from system_config where code = 'XML_DOT'), 2))<> 0
order by sksj asc"            ;

        // A result of "error" is treated as a failed evaluation.
        ls_startdate = dw_report.GetExpression("min(startdate)");
        ls_enddate = dw_report.GetExpression("max(enddate)");
        //验证日期是否合理。
        if (ls_startdate == "error" || ls_enddate == "error")
        {
            MsgBox.ShowError("导出日期无效1！");
            return false;
        }
        else if (!base_function.IsDateTime(ls_startdate) || !base_function.IsDateTime(ls_enddate))
        {
            MsgBox.ShowError("导出日期无效2！");
            return false;
        }
        //添加附加条件。
        for (int i = 1; i <= dw_report.RowCount; i++)
        {
            // Null or any value other than 1 counts as not ticked.
            ldbl_choose = dw_report.IsItemNull(i, "ifchoosed") ? 0 : dw_report.GetItemDouble(i, "ifchoosed");
            if (ldbl_choose != 1)
                continue;
            ls_posid = dw_report.IsItemNull(i, "posid") ? string.Empty : dw_report.GetItemString(i, "posid");

            if (ls_posid == string.Empty)
                continue;
            if (ls_tmp != string.Empty)
                ls_tmp = ls_tmp + ",";
            // Backslashes and quotes are escaped, so till O'1 becomes 'O''1'. Two ticked tills
            // give '01','02'.
            ls_tmp = ls_tmp + "'" + ls_posid.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        if (ls_tmp == string.Empty)
        {
            MsgBox.ShowError("请选择要导出的收款机！");
            return false;
        }
        // Dates are cut from the report's earliest start and latest end; the end bound adds one
        // day so the whole last day is included. At least one ticked till is present here.
        ls_temp = string.Format(" and sell_waste_all.selldate>='{0}' and sell_waste_all.selldate<date_add('{1}',interval 1 day) and sell_waste_all.posid in ({2}) ", ls_startdate, ls_enddate, ls_tmp);
        ls_sql = base_function.gf_add_where(ls_sql, ls_temp);
        zg.SQLToXmlFile(ls_sql, "xh", dialog.FileName);

        return true;

    }

}
}

namespace Jalmevik.Forest.Tiger
{
class w_sell_waste_reced : w_sell_waste_day
{



    public w_sell_waste_reced() : base()
    {

    }
    /// <summary>
    /// Adds the query-mode radio group with the first option preselected. The Left set after
    /// Location overrides its X position, placing the group 350 pixels into the panel. The report
    /// is moved below the panel.
    /// </summary>
    public override void SetFormLayout()
    {
        base.SetFormLayout();
        panel1.Visible = true;
        QuickBox.Visible = false;
        label1.Visible = false;
        System.Windows.Forms.GroupBox gr1 = CreateHRedioBox("营业中,营业后", "营业中", 20, "");

        this.panel1.Controls.Add(gr1);
        gr1.Location = new System.Drawing.Point(QuickBox.Right, (panel1.Height - gr1.Height) / 2);
        gr1.Text = "查询方式";
        this.dw_report.Top = panel1.Bottom + 5;
        gr1.Left = panel1.Left + 350;

    }
    /// <summary>
    /// The report's SQL is captured after base setup so each mode switch can start again from it.
    /// is_type matches the preselected radio option.
    /// </summary>
    public override void ue_initializtion()
    {
        base.ue_initializtion();
        this.is_sql = dw_report.is_sql; 
        dw_report.Modify("t_title.text='收银退货小票查询'");
        is_tbname = "sell_waste_day";
        this.is_type = "营业中";
    }
    public override void radio_CheckedChanged(object sender, EventArgs e)
    {
        string s_type = string.Empty;
        string exp1 = string.Empty;
        string tbname = string.Empty;

        // Unchecking a button also raises this event, so only the newly checked button goes on.
        if (!(sender as System.Windows.Forms.RadioButton).Checked)
            return;
        s_type = (sender as System.Windows.Forms.RadioButton).Text;
        
        switch (s_type)
        { 
            case "营业中":
                exp1 = is_sql;
                this.is_tbname = "sell_waste_day";
                this.is_type = s_type;
                break;
            case "营业后":
                // The all-records table is aliased with the daily table's name so column
                // references in the rest of the SQL still resolve.
                exp1 = System.Text.RegularExpressions.Regex.Replace(this.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                this.is_tbname = "sell_waste_all";
                this.is_type = s_type;
                break;
            // Other options are left to the base handler, and the report SQL is not changed here.
            default :
            base.radio_CheckedChanged(sender, e);
                    return;

        }
        // Every case starts from the stored is_sql, so switching back and forth never stacks
        // replacements.
        dw_report.is_sql = exp1;

    }

    /// <summary>
    /// The type is overwritten to the refund value before the base builds the condition, replacing
    /// any value entered by the user.
    /// </summary>
    public override string AddCondition(g.xdic rq)
    {
        rq["type"] = "退货";

        return base.AddCondition(rq);
    }

}
}
