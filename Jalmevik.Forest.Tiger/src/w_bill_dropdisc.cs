/*
 * Drives a reduction-request bill kept in adjust_fath and adjust_chi. The constructor registers
 * this window's configuration options and allowed business kinds. ue_initializtion sets the bill
 * code, procedures, tables and DataWindow objects, shares the header's data with the tree and
 * footer grids, and inserts an empty header row. New bills get a seven-day window, the provider
 * must be of kind 联营 or 租赁, and in each detail row the reduction and the new rate add up to the
 * base rate. Stopping a verified bill moves its end date before its start and reruns the verify
 * procedure, and an extra menu command rewrites sales costs in account for the bill's period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 扣点申请
    /// </summary>
    class w_bill_dropdisc : w_bill_adjust
    {
        /// <summary>
        /// Replaces this window's ApplicationConfig with three options. Each value string holds
        /// choices separated by '/', with the caption and the stored value split by a tab.
        /// DefaultProvider is read back in ue_addtive, and jyfs lists the same two kinds that the
        /// provider check in dw_1_ItemChanged accepts. The appconfig entry for ClassName must
        /// already be a g.xdic, since the as-cast gives null otherwise.
        /// </summary>
        public w_bill_dropdisc()
        {
            ( appconfig[ClassName] as g.xdic )["ApplicationConfig"] = new List<g.xdic>{
                new g.xdic{   {"code","AutoTre"},
                              {"title","单据自动复核"},
                              {"type","checkbox"},
                              {"text","单据自动复核"},
                              {"value",@"单据自动复核\tYES/单据自动复核\tNO"},
                              {"default","NO"},
                              {"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}
                              },
                new g.xdic{   {"code","DefaultProvider"},
                              {"title","默认供应商"},
                              {"type","listbox"},
                              {"value",@"主供应商\t主供应商/\t/"},
                              {"default",""},
                              {"tips","" }
                              }
                ,
                new g.xdic{   {"code","remark"},
                              {"title","备注"},
                              {"type","text"},
                              {"value",@""},
                              {"default",""}
                              }
            };
            ( appconfig[ClassName] as g.xdic )["jyfs"] = "联营,租赁";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panel = CreateHButtonPanel( "引入商品,批量设置",3 );

            this.splitContainer1.Panel2.Controls.Add( panel );
            panel.BringToFront();
            panel.Location = new Point( 10 , 25 ) ; 
        }
        public override void ue_initializtion()
        {
  
            // The bill code is set before the title because the title reads the system
            // configuration under that code.
            is_bill_code = "bill_024";
            is_bill_type = "降扣申请单";
            // Throws if the organ code is shorter than 2 characters, as in the requisition form;
            // a shorter configured message is taken whole.
            is_bill_title = ( SYS.organ_code.Substring( 2 ) + g.xapi.left(Program.GetSystemConfig( is_bill_code, "message", "" ), 2) );
            
            // ue_stop also reruns the verify procedure after it moves the end date.
            is_verify_proc = "up_dropdisc_verify";
            is_treasurer_proc = "up_dropdisc_treasurer";

            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            // Adds stop and postpone to the menu; the stop item's enabled state comes from
            // GetMenuConfig.
            this.is_MenuItems += ",m_stop,m_postpone,";
            this.dw_1.DataWindowObject = "dw_bill_dropdisc_fath";
            this.dw_2.DataWindowObject = "dw_bill_dropdisc_chi";
            this.dw_3.DataWindowObject = "dw_bill_dropdisc_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_dropdisc_fath_tree";

            // The tree and footer grids share the header's rows, so edits in one show in the
            // others. InsertRow(0) then appends a blank header row.
            this.dw_1.ShareData( this.dw_tree );
            this.dw_1.ShareData( this.dw_3 );
            this.dw_1.InsertRow( 0 );
        }
       public override List<g.xdic> CreateMenuList( string as_menu )
        {
            List<g.xdic> ls_menu_list = null;
            ls_menu_list = base.CreateMenuList( as_menu );
            // This title must match the caption that RightMenuClicked compares against, or the
            // command falls through to the base handler.
            g.xdic menu_child = new g.xdic{
                    {"name","m_movetoaccxx"},{"title","降扣同步销售"}
            };

            ls_menu_list.Add(menu_child);

            return ls_menu_list;
        }
        public override bool ue_addtive()
        {
            if (!base.ue_addtive())
                return false;

            // A new bill runs from today to seven days later, e.g. a start on the 1st gives an end
            // on the 8th.
            this.dw_1.SetItemDateTime( this.dw_1.il_CurrentRow, "startdate", System.DateTime.Today );
            this.dw_1.SetItemDateTime( this.dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays( 7 ) );
            // With a non-empty CenterID, moreitem holds the current organ code wrapped in commas.
            if (this.CenterID != string.Empty)
                this.dw_1.SetItemString( this.dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + "," );

            // When the DefaultProvider option is set to 主供应商, that literal text goes into
            // provider.
            if (this.GetWindowConfig("", "DefaultProvider", "message", "") == "主供应商")
                this.dw_1.SetItemString( this.dw_1.il_CurrentRow, "provider", "主供应商" );
            return true;
        }
       public override bool SetDataWindowCommodityInfo( n_dwobject dw_target , int ai_row , object obj , bool ab_refresh = true , string as_dropcolumn = "" )
        {
            bool lb_return = false;
            double ld_temp = 0;

            lb_return = base.SetDataWindowCommodityInfo(dw_target, ai_row, obj, ab_refresh, as_dropcolumn );
            if ( lb_return )
            {
                // After the base fills in the commodity, its rate (0 when null) seeds the old,
                // base and new rates, and agio is set to 100. A rate of 25 gives 25 in all three,
                // so there is no reduction yet. The values are written to dw_2 whatever dw_target
                // is.
                ld_temp = this.dw_2.IsItemNull(ai_row, "rate") ? 0 : this.dw_2.GetItemDouble(ai_row, "rate");
                this.dw_2.SetItemDouble(ai_row, "cost_old", ld_temp);
                this.dw_2.SetItemDouble(ai_row, "costprice", ld_temp);
                this.dw_2.SetItemDouble(ai_row, "cost_new", ld_temp);
                this.dw_2.SetItemDouble(ai_row, "agio", 100);
            }

            return lb_return;
        }
       public override void dw_1_ButtonClicked( object sender , ButtonClickedEventArgs e )
        {
            // Header buttons do nothing when CenterID is non-empty.
            if ( CenterID != string.Empty )
                return ;
            base.dw_1_ButtonClicked( sender , e );
        }
       public override void dw_1_ItemChanged( object sender , ItemChangedEventArgs e )
        {
            DataWindowChild provider;
            int li_return = 0;
            string jyfs = string.Empty, contract = string.Empty;

            // The base check runs first, and if it rejected the value no provider rules are
            // applied.
            base.dw_1_ItemChanged(sender, e);

            if (e.Action == ItemChangedAction.Reject)
                return;

            switch (e.ColumnName)
            {
                case "provider":
                    provider = this.dw_1.GetChild("provider");
                    li_return = provider.FindRow("code='" + e.Data + "'", 1, provider.RowCount);
                    if (li_return <= 0)
                    {
                        MsgBox.Show("无效的供应商,请检查!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Only providers whose jyfs is exactly 联营 or 租赁 are accepted; a null or any
                    // other value is rejected.
                    jyfs = provider.GetItemString(li_return, "jyfs");
                    if (jyfs != "联营" && jyfs != "租赁")
                    {
                        MsgBox.Show("该供应商非联营供应商,不允许进行本项操作!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    provider = this.dw_1.GetChild("contractid");
                    // The contract dropdown keeps this provider filter afterward. A contract is
                    // filled in only when exactly one remains, so zero or several leave contractid
                    // unchanged.
                    provider.SetFilter("provider='" + e.Data + "'");
                    provider.Filter();
                    if (provider.RowCount == 1)
                    {
                        contract = provider.GetItemString(1, "id");
                        this.dw_1.SetItemString(e.RowNumber, "contractid", contract);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ldw_2 新扣率 = 原扣率 - 投入扣率
        ///   随意的改变任何一个扣率的值都会导致另一个扣率根据原扣率计算的得出
        /// </summary>
        public override void dw_2_ItemChanged( object sender , ItemChangedEventArgs e )
        {
            // costprice is the base rate, and droprate plus cost_new always equals it: base 25 and
            // droprate 3 give cost_new 22; entering cost_new 20 gives droprate 5. Empty or
            // non-numeric input is rejected.
            double ld_cost_old = 0 , ld_olddrop , ld_newdrop ;

            switch (e.ColumnName)
            {
                case "droprate": //投入扣率
                    // A null base rate counts as 0, so entering droprate 3 then gives cost_new -3.
                    ld_cost_old = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice"); //原进价
                    if (!double.TryParse(e.Data, out ld_olddrop))  //投入扣率
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_newdrop = ld_cost_old - ld_olddrop; //得到 新扣率
                    // Setting the partner column from code does not raise ItemChanged, so the two
                    // cases do not call each other.
                    this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_newdrop);
                    break;
                case "cost_new":  //新扣率
                    if (!double.TryParse(e.Data, out ld_newdrop))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_cost_old = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
                    ld_olddrop = ld_cost_old - ld_newdrop;
                    this.dw_2.SetItemDouble(e.RowNumber, "droprate", ld_olddrop);
                    break;
                default:
                    // Columns other than the two rates go to the base handler, and those two never
                    // reach it.
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }
       public override bool BatchSetDataWindowData( int ai_row , string as_column , string as_data )
        {
            // A synthetic change event lets batch edits reuse the same rate arithmetic as typing
            // into the grid.
            ItemChangedEventArgs e  = new ItemChangedEventArgs( ai_row , as_column , as_data , 0 );
            switch (as_column)
            {
                case "droprate":
                case "cost_new":
                    // The edited column is written first because the handler sets only the partner
                    // column. double.Parse throws on non-numeric text, whereas the handler's
                    // TryParse rejects it instead.
                    this.dw_2.SetItemDouble(ai_row, as_column, double.Parse(as_data));
                    dw_2_ItemChanged( this.dw_2 , e );
                    break;
                default:
                    // Only the two rate columns can be batch set, and false reports any other
                    // column as unhandled.
                    return false;
            }

            return true;
        }
       public override g.xdic NewRequestJson( string as_type = "" , g.xdic js = null )
        {
            js = base.NewRequestJson( as_type, null );
            // The base builds the request from null and provider_ctrl is added to it, so any js
            // passed in is replaced.
            js[ "provider_ctrl" ] = "YES";
            return js;
        }
       public override string GetMenuConfig( string as_menu , string as_item )
        {
            string value = string.Empty;

            // Stop is reported enabled only when the end date is on or after the start. A null end
            // defaults to a date earlier than the null-start default, so with both null the value
            // stays empty.
            if (as_menu == "m_stop" && as_item == "enabled" && this.dw_main.il_CurrentRow > 0)
            {
                DateTime start = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "startdate") ? new DateTime(2000, 1, 1) : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "startdate");
                DateTime end = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "enddate") ? new DateTime(1990, 1, 1) : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "enddate");
                if(end >= start)
                    value = "true";
                ue_setMenu(as_menu, "enabled", "true");
            }
            else
            {
                value = base.GetMenuConfig(as_menu, as_item);
            }

            return value;
        }

        /// <summary>
        /// 终止单据
        /// </summary>
        public override bool ue_stop()
        {
            // Stopping requires a verified bill with an id and a current row inside the row range;
            // otherwise false is returned before any prompt.
            bool ib_return = true;
            string ls_sql = string.Empty;
            DateTime ld_t1 = new DateTime( 2000 , 1 , 1 );
            DateTime ld_t2 = DateTime.Today;
            string ls_caption = string.Empty;
            string ls_yestoday;
            ls_yestoday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

            if (!this.ib_verify)
            {
                return false;
            }

            if (this.is_billid == string.Empty)
                return false;

            if (this.dw_main.il_CurrentRow <= 0 || this.dw_main.il_CurrentRow > this.dw_main.RowCount)
                return false;

            // Without a stored start the early default is used, and without a stored end, today.
            if (this.dw_main.DataWindowColumnExists("startdate") && this.dw_main.il_CurrentRow > 0)
                ld_t1 = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "startdate") ? DateTime.Parse("2000-01-01") : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "startdate");
            if (this.dw_main.DataWindowColumnExists("enddate") && this.dw_main.il_CurrentRow > 0)
                ld_t2 = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "enddate") ? DateTime.Today : this.dw_main.GetItemDateTime(this.dw_main.il_CurrentRow, "enddate");

            // Any answer other than Yes, including Cancel or closing the box, abandons the stop.
            if (MessageBox.Show("是否确认终止单据?", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                return false;

            // When the end is on or after the start, the end becomes the day before the start, so
            // the period is empty: a start on the 10th and an end on the 20th give an end on the
            // 9th. A bill whose end already precedes its start skips straight to refresh and
            // returns true.
            if (ld_t2 >= ld_t1)
            {
                ld_t2 = ld_t1.AddDays(-1);
                ls_yestoday = ld_t2.ToString("yyyy-MM-dd");

                ls_sql = string.Format("update {0} set enddate='{2}' where id='{1}';", this.FathTable, this.is_billid, ls_yestoday);
                // If the date update fails, the verify procedure is not rerun.
                if (!zg.ExecuteSQLTransaction(ls_sql))
                {
                    MsgBox.ShowError("终止失败:" + zg.ErrorMessage);
                    return false;
                }

                // After the end date is saved, the verify procedure is rerun with the corp id,
                // bill id and operator name.
                ls_sql = string.Format("execute {0} '{1}','{2}','{3}'", this.is_verify_proc, SYS.corpid, this.is_billid, this.op_name);
                ib_return = zg.ExecuteProc(ls_sql);

                ls_caption = "终止" + this.FormTitle + ":" + this.is_billid + (ib_return ? "成功" : "失败");
                // The log entry records success or failure and is written either way; its own
                // outcome is not checked.
                ls_sql = this.GenerateOperatorLogSQL(null, ls_caption);
                zg.ExecuteSQLTransaction(ls_sql);

                MsgBox.Show(ls_caption);
                if (!ib_return)
                    return false;

                // The grid gets the same end date and the row is marked not modified, so the value
                // is not treated as a pending edit.
                this.dw_main.SetItemDateTime(this.dw_main.il_CurrentRow, "enddate", DateTime.Parse(ls_yestoday));
                this.dw_main.SetRowStatus(this.dw_main.il_CurrentRow, DataBuffer.Primary, RowStatus.NotModified);

            }
            // Refresh also runs when the dates were left unchanged.
            ue_refresh();
            return ib_return;
            
        }
        public override void RightMenuClicked( object sender , EventArgs e )
        {
            string ls_caption=string.Empty , ls_sql=string.Empty , ls_action=string.Empty,ls_provider=string.Empty,ls_where,ls_sales;
            string ls_branch = string.Empty,ls_stock=string.Empty,ls_pandian=string.Empty;
            DateTime ld_t1 = DateTime.Today, ld_t2 = DateTime.Today;

            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem tem = sender as ToolStripMenuItem;
                ls_caption = tem.Text;
            }
            // Senders that are not menu items leave the caption empty and so go to the base
            // handler.
            if ( ls_caption != "降扣同步销售" )
            {
                base.RightMenuClicked( sender, e );
                return ;
            }

            if ( this.is_billid == string.Empty )
                return ;

            if ( !this.ib_verify )
                return ;

            // Dates and provider come from dw_1's current row. A null date defaults to before the
            // 2001 cutoff, so a missing date or provider ends the command silently.
            ld_t1 = this.dw_1.IsItemNull( this.dw_1.il_CurrentRow, "startdate" ) ? new DateTime( 2000 , 1 , 1 ) : this.dw_1.GetItemDateTime( this.dw_1.il_CurrentRow, "startdate" );
            ld_t2 = this.dw_1.IsItemNull( this.dw_1.il_CurrentRow, "enddate" ) ? new DateTime( 2000 , 1 , 1 ) : this.dw_1.GetItemDateTime( this.dw_1.il_CurrentRow, "enddate" );
            ls_provider = this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "provider" ) ? string.Empty : this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "provider" );
            if ( ld_t1 < new DateTime( 2001 , 1 , 1 ) || ld_t2 < new DateTime( 2001 , 1 , 1 ) || ls_provider == string.Empty )
                return ;


            // Any sales header for this provider in the period, in the current organ or its
            // branches, blocks the sync with an error.
            ls_sql = string.Format("select 1 from shopsell_fath where provider='{1}' and busdate>='{2}' and busdate<='{3}' and organ in (select code from sys_organ where branch_id='{0}' or code='{0}')", SYS.organ_code , ls_provider,ld_t1.ToString("yyyy-MM-dd"),ld_t2.ToString("yyyy-MM-dd") );
            ls_pandian = zg.GetString(ls_sql);
            if (ls_pandian != string.Empty)
            {
                MsgBox.ShowError("已生成联营成本对帐单,不允许进行本项操作!");
                return;
            }
            // Recomputes cost for sales and returns in the period: sum_cost = sum_price × (100 −
            // (contractrate − disc_rate)) / 100, rounded to 4 places. Contract rate 25 and
            // reduction 3 give a 22 rate, so price 100 costs 78. This update covers the current
            // organ and its branches, as the check above does.
            ls_sql = string.Format(@"update account inner join dropdisc_info on dropdisc_info.billid='{0}' and dropdisc_info.code=account.code and dropdisc_info.organ=account.organ and account.busdate>=dropdisc_info.startdate and account.busdate<=dropdisc_info.enddate
					set account.sum_cost=round(account.sum_price * (100 - (dropdisc_info.contractrate - dropdisc_info.disc_rate)) * 0.01,4)
					where account.busdate>='{3}' 
						and account.busdate<='{4}' 
						and account.provider='{2}'
						and account.resume in ('销售','销售退货')
						and account.jyfs in ('联营','租赁')
						and account.organ in (select code from sys_organ where branch_id='{1}' or code='{1}');
					",this.is_billid , SYS.organ_code , ls_provider, ld_t1.ToString("yyyy-MM-dd"),ld_t2.ToString("yyyy-MM-dd")
					);
            try
            {
                // The progress text is cleared in finally on every path, including the early
                // return after a failed update.
                u_infobox.setinfo("正在同步扣率,请稍候...");
                if (!zg.ExecuteSQLTransaction(ls_sql))
                {
                    MsgBox.ShowError(zg.ErrorMessage);
                    return;
                }
            }
            catch (Exception e1)
            {
                MsgBox.ShowError(e1.Message);
                return;
            }
            finally
            {
                u_infobox.setinfo("");
            }

            // This is reached only when the update succeeded without an exception.
            MsgBox.Show("销售扣率已同步成功!");
        }
    }
}
