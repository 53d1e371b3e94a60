/*
 * Runs a screen that lists point-of-sale terminals and maintains their settings. On load it runs
 * maintenance SQL, then fills the ListView from a grouped query over the terminal table and the
 * daily sales log. Each result row is kept both as the item's Tag and in the poslist field. Menu
 * clicks reach RightMenuClicked, which switches on the clicked item's Text. The actions open
 * editors, import or export key maps as .kbs JSON files, copy key maps or settings between
 * terminals, flag data for resend and edit payment-channel settings. Most actions read the first
 * selected row, and most writes go through zg.ExecuteSQLTransaction, with the error text shown on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    //继承自基础界面类
    internal class w_poslist_main : w_base_component
    {
        //定义右键点击菜单
        ContextMenuStrip cmsitem = new ContextMenuStrip();
        ContextMenuStrip cmsblank = new ContextMenuStrip();
        /// <summary>
        /// Details-view grid of terminals. Column 0's text is the posid, which every menu action
        /// reads back from SelectedItems[0].Text. Each item's Tag holds the full query row for that
        /// terminal.
        /// </summary>
        private ListView PosList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        //工作列表数据
        List<g.xdic> poslist = new List<g.xdic>();
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader10;
        public string as_state = "禁用";
        /// <summary>
        /// Disposed in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 构造方法
        /// </summary>
        public w_poslist_main()
        {
            // Builds PosList and its column headers before the constructor touches any other
            // state.
            InitializeComponent();

            // Menu item names for the base component, written in the comma-wrapped form
            // ',m_close,m_print,'.
            is_MenuItems = ",m_close,m_print,";

            // Reads this window's entry from the base appconfig by ClassName. The 'as' cast gives
            // null if the entry is missing or is not a g.xdic.
            var appconfig = this.appconfig[ClassName] as g.xdic;
            // Replaces the ApplicationConfig list with this screen's option descriptors. Each
            // entry has a code, a title, a control type and a value string. In the value string,
            // options are separated by '/' and each option is display text and stored value split
            // by a tab. For example, 启用会员价\tYES/不启用会员价\tNO pairs each text with YES or NO.
            // 'default' names the preset stored value.
            appconfig["ApplicationConfig"] = new List<g.xdic>()
            {
                 new g.xdic(){
                     { "code","MempriceON"},
                     { "title","启用会员价"},
                     { "type","checkbox"},
                     { "text","启用会员价"},
                     { "value","启用会员价\tYES/不启用会员价\tNO"},
                     {"default","NO"},
                     {"tips","是否启用会员价功能,要启用此功能,注意检查售价100,会员价1元这种情况!" }                  
                 },
                 new g.xdic(){
                     { "code","MaxposDump"},
                     { "title","收银机异机备份"},
                     { "type","checkbox"},
                     { "text","收银机异机备份"},
                     { "value","收银机异机备份\tYES/收银机异机备份\tNO"},
                     { "default","YES" },
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","SYS_VIPZK"},
                     { "title","启用卡类折扣促销"},
                     { "type","checkbox"},
                     { "text","启用卡类折扣促销"},
                     { "value","启用卡类折扣促销\tYES/启用卡类折扣促销\tNO"},
                     { "default","NO" },
                     { "tips","启用按会员卡不同卡类享受不同折扣功能!"}
                 },
                 new g.xdic(){
                     { "code","StorePayList"},
                     { "title","零钱包支付设置"},
                     { "type","listbox"},
                     { "value","所有零钱\t#00#,#01#,#02#/收银存零\t#02#/余额支付\t余额支付/"},
                     { "default","#00#,#01#,#02#"},
                     { "tips","收银机上零钱支付设置!"}
                 },
                 new g.xdic(){
                     { "code","debit_payrate"},
                     { "title","返利支付设置"},
                     { "type","DropDownListBox"},
                     { "value","\t/单据设置\t单据设置/"},
                     { "default","单据设置"},
                     { "tips","注意:此项不确定规则表达时,禁止胡乱修改!"}
                 },
                 new g.xdic(){
                     { "code","MoneyPrintMode"},
                     { "title","打印提货卡余额"},
                     { "type","listbox"},
                     { "value","打印\t打印/不打印\t不打印/"},
                     { "default","打印"},
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","DiscBarType"},
                     { "title","电子钱包识别"},
                     { "type","checkbox"},
                     { "text","自动识别电子钱包"},
                     { "value","自动识别电子钱包付款码\tYES/自动识别电子钱包付款码\tNO"},
                     { "default","NO"},
                     { "tips","允许扫码框扫描微信/支付宝付款码!"}
                 },
                 new g.xdic(){
                     { "code","WX_ALLPAY"},
                     { "title","电子钱包全额支付"},
                     { "type","checkbox"},
                     { "text","微信支付宝全额支付"},
                     { "value","微信支付宝全额支付\tYES/微信支付宝全额支付\tNO"},
                     { "default","NO"},
                     { "tips","防止不小心输入了金额时扣款问题!"}
                 },
                  new g.xdic(){
                     { "code","maxpos_flautopay"},
                     { "title","返利自动支付"},
                     { "type","checkbox"},
                     { "text","返利自动支付"},
                     { "value","返利自动支付\tYES/返利自动支付\tNO"},
                     { "default","NO"},
                     { "tips","如果顾客卡里存在返利,自动抵扣"}
                 },
                 new g.xdic(){
                     { "code","remark"},
                     { "title","备注"},
                     { "type","text"},
                     { "value",""},
                     { "default","" }
                 }
            };
        }

        /// <summary>
        /// 设定收银机工具菜单
        /// </summary>
        /// <param name="as_menu"></param>
        /// <returns></returns>
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> menus = null;
            // Starts from the base component's menu list and appends this screen's entries.
            menus = base.CreateMenuList(as_menu);

            // Each entry is a name/title pair. The titles match case labels in RightMenuClicked,
            // which switches on the clicked item's Text, so the title, not the name, picks the
            // action.
            var js = new g.xdic() { { "name", "m_movetoaccx" }, { "title", "设置收银机通用信息" } };
            menus.Add(js);

            js = new g.xdic() { { "name", "m_movetoacc" }, { "title", "自助收银功能设置" } };
            menus.Add(js);

            js = new g.xdic() { { "name", "m_movetoacc" }, { "title", "支付通道随机启用设置" } };
            menus.Add(js);
            js = new g.xdic() { { "name", "m_movetoacc" }, { "title", "微信/支付宝通道切换" } };
            menus.Add(js);

            // The card-list entry is added only for these two corpid values. Its title matches the
            // case that opens campus_list as a child window.
            if (SYS.corpid == "502341" || SYS.corpid=="500936")
            {
                js = new g.xdic() { { "name", "m_movetoacc1" }, { "title", "一卡通名单管理" } };
                menus.Add(js);
            }

            return menus;
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_sql = string.Empty;
            // Runs the base load first, then the maintenance SQL, then fills the list.
            base.OnLoad(e);

            //增加支付通道操作
            ls_sql = "update keymap inner join code_sys on code_sys.class='KS' and code_sys.option1=keymap.keycode\r\n\t"+
                        "set keymap.keytag=code_sys.name;";
            //导入收银机返利方式
            ls_sql += string.Format("insert into window_config(corpid,operator,`window`,code,status,message,title,type,state)\r\n\t"+
                "select '{0}','SYSTEM','w_poslist_main','debit_payrate',1,message,'返利支付设置','SYSTEM','正常'from pos_config\r\n\t\twhere code='debit_payrate' and (organ='ALL' or organ='{1}')\r\n\t\t\tand not exists(select 1 from window_config where `window`='w_poslist_main' and code='debit_payrate')\r\n\t\t\t\torder by (case when organ='{1}' then 0 else 1 end) limit 1;",this.SYS.corpid,this.SYS.organ_code);
           
            // Both statements go in one ExecuteSQL call. The first copies the code_sys class KS
            // name into keymap.keytag wherever option1 equals the key's keycode. The second seeds
            // window_config with a debit_payrate row from pos_config, but only when no such row
            // exists yet. The order by and limit 1 prefer this organ's pos_config row over the ALL
            // row.
            zg.ExecuteSQL(ls_sql);

            // Fills PosList and the poslist cache after the SQL above has run.
            refreshposlist();

           

        }

        public override void SetFormLayout()
        {
            // Hides the base splitContainer1, leaving PosList, docked to Fill, as the visible
            // content.
            this.splitContainer1.Visible = false;
        }

        //创建右建菜单
        private void buildmenus()
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem();
            menuItem.Name = "edit";
            menuItem.Text = "编辑本机信息...";
            menuItem.Click += (object sender2, EventArgs e2) =>
            {
                // Passes the selected row's Tag, so posadd opens the editor on that terminal's
                // data. With nothing selected, SelectedItems[0] throws
                // ArgumentOutOfRangeException.
                posadd(PosList.SelectedItems[0].Tag as g.xdic);
            };
            cmsitem.Items.Add(menuItem);

            menuItem = new ToolStripMenuItem();
            menuItem.Name = "keymap";
            menuItem.Text = "设置本机键位图...";
            menuItem.Click += (object sender2, EventArgs e2) =>
            {
                // The key map dialog receives the corp, the selected posid, the whole poslist
                // cache from the last refresh and the data connection.
                var f = new w_keymap();
                f.CorpID = is_corpid;
                f.PosID = PosList.SelectedItems[0].Text;
                f.js = poslist;
                f.cp = zg;
                f.ShowDialog();
            };
            cmsitem.Items.Add(menuItem);

            menuItem = new ToolStripMenuItem();
            menuItem.Name = "delete";
            menuItem.Text = "删除本机";
            // Added disabled and with no Click handler.
            menuItem.Enabled = false;
            cmsitem.Items.Add(menuItem);

            cmsitem.Items.Add("-");
            menuItem = new ToolStripMenuItem();
            menuItem.Text = "收银机设置...";
            menuItem.Click += (object sender2, EventArgs e2) =>
            {
            };
            cmsitem.Items.Add(menuItem);

            cmsitem.Items.Add("-");
            menuItem = new ToolStripMenuItem();
            menuItem.Text = "新增收银机...";
            menuItem.Click += (object sender2, EventArgs e2) =>
            {
                // Passes null instead of a row, the same call the add case in RightMenuClicked
                // makes.
                posadd(null);
            };
            cmsitem.Items.Add(menuItem);


            cmsitem.Items.Add("-");
            menuItem = new ToolStripMenuItem();
            menuItem.Text = "刷新数据";
            // Same F5 key the form-level KeyDown handler uses for a refresh.
            menuItem.ShortcutKeys = Keys.F5;
            menuItem.Click += (object sender2, EventArgs e2) =>
            {
                refreshposlist();
            };
            cmsitem.Items.Add(menuItem);
        }

        //新增或修改收银机
        void posadd(g.xdic js)
        {
            // Opens the terminal editor on the given row, or on null for a new terminal.
            var f = new w_pos_add();
            f.js = js;
            f.CorpID = is_corpid;
            f.cp = this.zg;
            // The list reloads only when the dialog returns OK, so a cancel leaves PosList and
            // poslist as they were.
            if (f.ShowDialog() == DialogResult.OK)
                refreshposlist();
        }

        void refreshposlist()
        {
            string ls_sql = string.Empty;
            string posid = string.Empty;
            string state = string.Empty;
            string ls_serverid = string.Empty;
            string remark = string.Empty;

            // Cleared first so that repeated refreshes do not add duplicate items.
            PosList.Items.Clear();

            // Returns one row per poslist terminal whose type is not PUMA. The left join to
            // sell_waste_day keeps only check-in, hand-over, payment and change rows, and
            // terminals with no such rows still appear. receid1 is the cashier on the terminal's
            // latest log row, and name is looked up for that code. sum_sell adds only payment and
            // change amounts. outtime is the latest hand-over only when it is later than the
            // latest check-in. For example, check-in at 09:00 with hand-over at 08:00 gives null,
            // and a hand-over at 18:00 gives 18:00.
            ls_sql = string.Format("select \r\n\tposlist.posid,\r\n\tposlist.remark,\r\n\t(select s1.receid from sell_waste_day s1 where s1.posid=poslist.posid order by selldate desc limit 1) as receid1,"+
                "\r\n\t(select name from receiver where receiver.code=receid1) as name,\r\n\tsum(case when sell_waste_day.type in ('付款','找钱') then sell_waste_day.sum_sell else 0 end) as sum_sell,"+
                "\r\n\t'' as state,\r\n\tdate_format(max(case when sell_waste_day.type='签到' then sell_waste_day.selldate else null end),'%Y-%m-%d %H:%i') as logtime,"+
                "\r\n\t(case when max(case when sell_waste_day.type='交班' then sell_waste_day.selldate else null end)>max(case when sell_waste_day.type='签到' then sell_waste_day.selldate else null end) "+
                "\r\n\t\t\tthen date_format(max(case when sell_waste_day.type='交班' then sell_waste_day.selldate else null end),'%Y-%m-%d %H:%i') else null end) as outtime,"+
                "\r\n\tdate_format(max(selldate),'%Y-%m-%d %H:%i') as maxtime,"+
                "\r\n\tposlist.serverid,\r\n\tposlist.ipaddress\r\n"+
                "from poslist left join sell_waste_day on poslist.posid=sell_waste_day.posid and sell_waste_day.type in ('签到','交班','付款','找钱')\r\nwhere poslist.type<>'PUMA' "+
                "\r\n\t-- and poslist.statu<>'{0}'"+
                "\r\n\tand poslist.serverid like '{1}'\r\ngroup by poslist.posid,\r\n\tposlist.remark,"+
                "\r\n\tposlist.ipaddress\r\norder by poslist.serverid,poslist.posid",as_state,SYS.nature=="9" ? SYS.organ : "%");

            // serverid is filtered to SYS.organ when SYS.nature is "9", otherwise by '%', which
            // matches every server. Rows come back as g.xdic dictionaries.
            var js = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            foreach (var item in js)
            {
                posid = ForestJson.GetItem(item, "posid");
                // posid becomes the item text, which every later action reads back as the terminal
                // id.
                var l = PosList.Items.Add(posid);
                // The whole row stays on the item, so edit actions can pass it unchanged to
                // w_pos_add.
                l.Tag = item;

                // Subitems must follow the column order set in InitializeComponent: remark,
                // cashier code, cashier name, total, state, check-in and shutdown.
                l.SubItems.Add(ForestJson.GetItem(item, "remark"));
                l.SubItems.Add(ForestJson.GetItem(item, "receid1"));
                l.SubItems.Add(ForestJson.GetItem(item, "name"));
                l.SubItems.Add(ForestJson.GetItem(item, "sum_sell"));
                l.SubItems.Add(ForestJson.GetItem(item, "state"));
                l.SubItems.Add(ForestJson.GetItem(item, "logtime"));
                l.SubItems.Add(ForestJson.GetItem(item, "outtime"));

                // serverid fills the store column and maxtime the last-upload column. Swapping
                // these two lines would mislabel columnHeader9 and columnHeader10.
                l.SubItems.Add(ForestJson.GetItem(item, "serverid"));
                l.SubItems.Add(ForestJson.GetItem(item, "maxtime"));
            }

            // Cached for the key map dialogs and the common-settings branch, which look up rows by
            // posid and serverid without querying again.
            poslist = js;
        }


        private void PosList_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a right-button release opens the menu; other buttons return at once.
            if (e.Button != MouseButtons.Right) return;
            // Each label in this spec is a text that RightMenuClicked compares against once the
            // base CreateRightMenu has built the menu from it.
            CreateRightMenu(sender, "新增收银机,删除收银机,-,编辑本机信息,设置本机键位图,设置本机键位图(Tab),设置收银机信息,-,配置导入导出->导出本机键位图&导出本机配置&-&导入键位图&导入收银机配置&-&复制键位图&复制收银机配置&-&显示所有收银机,数据下传->本机数据&本店收银机数据&全部收银机数据,刷新数据,-,更多操作功能->支付宝直接开通&微信直连开通");
        }

        private void PosList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Edits the first selected row, the same as the edit menu entry.
            posadd(PosList.SelectedItems[0].Tag as g.xdic);
        }

        private void w_poslist_main_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so the form sees F5 even while PosList has
            // focus.
            if (e.KeyCode == Keys.F5)
            {
                refreshposlist();
            }
        }

        //转义SQL字符串中的特殊字符
        private static string sqltext(string value)
        {
            // Doubles backslashes and single quotes so that a value can sit inside a single-quoted
            // SQL literal. For example, it's becomes it''s and a\b becomes a\\b. A null input
            // returns null.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        //数据重传
        private void senddown(string ls_sql)
        {
            // Runs the given update through ExecuteSQLTransaction. It shows the connection's error
            // text on failure; on success it says the data takes effect once the terminal next
            // communicates.
            if (!zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.ShowError("数据传传失败：" + zg.ErrorMessage);
            }
            else
            {
                MsgBox.Show("数据重传成功,收银通讯后生效！");
            }
        }

        //右键菜单点击动作
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string action = string.Empty;
            string ls_posid = string.Empty;
            string ls_sql = string.Empty;
            string file = string.Empty;
            string ls_js = string.Empty;
            string ls_posids = string.Empty;
            string ls_keyword = string.Empty;
            string ls_file = string.Empty;
            string ls_servername = string.Empty;
            string ls_server = string.Empty;
            int li_type = 0;
            w_basic_edition f = null;
            List<g.xdic> js = null;
            List<g.xdic> lsjs = null;
            string ls_filter = string.Empty;
            string ls_filter1 = string.Empty;

            g.xdic param = null;
            var s = new System.Text.StringBuilder();
            List<g.xdic> wallet_list = null;

            // Senders that are not menu items leave action empty, which matches no case, so
            // nothing happens.
            if (sender is ToolStripMenuItem)
            {
                action = (sender as ToolStripMenuItem).Text;
            }

            switch(action)
            {
                // The submenu header itself does nothing.
                case "数据下传":
                    break;
                case "新增收银机":
                    posadd(null);
                    break;
                case "编辑本机信息":
                    // The edit, key map and config actions act only when something is selected,
                    // and they use the first selected item.
                    if (PosList.SelectedItems.Count > 0)
                    {
                        posadd(PosList.SelectedItems[0].Tag as g.xdic);
                    }
                    break;
                case "设置本机键位图":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        // Same key map dialog as the context menu opens, plus the library list.
                        var f1 = new w_keymap();
                        f1.CorpID = is_corpid;
                        f1.PosID = PosList.SelectedItems[0].Text;
                        f1.js = poslist;
                        f1.cp = this.zg;
                        f1.is_LibraryList = is_LibraryList;
                        f1.ShowDialog();
                    }
                    break;
                case "设置本机键位图(Tab)":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        // The table variant of the key map editor gets posid and corpid through
                        // its Tag rather than through properties.
                        var f1 = new w_keymap_table();
                        f1.Tag = new g.xdic() { { "posid", PosList.SelectedItems[0].Text },{"corpid",SYS.corpid } };
                        f1.is_LibraryList = is_LibraryList;
                        f1.zg = zg;
                        f1.ShowDialog();
                    }
                    break;
                case "设置收银机信息":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        // Opens the per-terminal configuration for the selected posid.
                        var f1 = new w_pos_config();
                        f1.zg = zg;
                        f1.corpid = SYS.corpid;
                        f1.is_corpid = SYS.corpid;
                        f1.is_LibraryList = is_LibraryList;
                        f1.posid = PosList.SelectedItems[0].Text;

                        f1.ShowDialog();
                    }
                    break;
                case "设置收银机通用信息":
                    if(PosList.SelectedItems.Count>0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        if (string.IsNullOrEmpty(ls_posid)) return;

                        // Looks in the cached poslist rather than the database. If the cache no
                        // longer holds this posid, the action stops.
                        var rs = poslist.FirstOrDefault(row => row.GetString("posid") == ls_posid);
                        if (rs == null) return;

                        // Candidate terminals are the cached rows that share the selected
                        // terminal's serverid.
                        var serverList = poslist.FindAll(row => row.GetString("serverid") == rs.GetString("serverid"));

                        var f1 = new w_pos_config();
                        f1.zg = zg;
                        f1.corpid = SYS.corpid;
                        f1.is_corpid = SYS.corpid;
                        f1.is_LibraryList = is_LibraryList;
                        // posid "public" with the selected terminal as sourceid opens the shared
                        // settings rather than one terminal's own.
                        f1.posid = "public";
                        f1.sourceid = ls_posid;
                        f1.poslist = serverList;
                        f1.ShowDialog();
                    }
                    break;
                case "删除收银机":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        // Asks for confirmation first; any answer but Yes returns without
                        // deleting.
                        if (MessageBox.Show("确认删除本收银机?", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
                        ls_posid = PosList.SelectedItems[0].Text;
                        // Removes only the poslist row; this statement does not touch keymap or
                        // posetup rows for the posid.
                        ls_sql = string.Format("delete from poslist where posid='{0}'", sqltext(ls_posid));
                        if (!zg.ExecuteSQLTransaction(ls_sql))
                        {
                            MsgBox.ShowError("删除失败:" + zg.ErrorMessage);
                            return;
                        }
                        MsgBox.Show("收银机已删除.");
                        // Reloads so the deleted terminal disappears from both PosList and
                        // poslist.
                        refreshposlist();
                    }
                    break;
                case "导入键位图":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        if (ls_posid == string.Empty) return;

                        var dialog = new OpenFileDialog();
                        // Falls back to the desktop when Program.CurrentDirectory is blank or no
                        // longer exists.
                        if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                        {
                            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        }
                        else
                        {
                            dialog.InitialDirectory = Program.CurrentDirectory;
                        }

                        dialog.Filter = "收银机键盘(*.kbs)|*.kbs";

                        if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;

                        file = dialog.FileName;
                        if (file == string.Empty) return;

                        try
                        {
                            // Reading and parsing share one try, so a failure in either reports a
                            // bad keyboard file format.
                            ls_js = base_function.ReadAllFormatText(file);
                            js = ForestJson.to_xdiclist(ls_js);
                        }
                        catch
                        {
                            MsgBox.ShowError("键盘文件格式不正确");
                            return;
                        }
                        // A file that parses to null stops the import without changes.
                        if (js == null) return;

                        // Sets keycode to 0 on every existing key of this terminal first. Keys
                        // that the file does not list are left with keycode 0, while the keys it
                        // lists are replaced.
                        ls_sql = string.Format("update keymap set keycode=0 where posid='{0}';",sqltext(ls_posid));

                        foreach(var item in js)
                        {
                            // Each row becomes one REPLACE INTO, with corpid and posid fixed as
                            // the first two columns and values.
                            ls_keyword = "replace into keymap(corpid,posid,";
                            ls_file = string.Format("values('{0}','{1}',", SYS.corpid, sqltext(ls_posid));
                            foreach(var v in item as System.Collections.Generic.Dictionary<string,object>)
                            {
                                // Only keys shaped like plain SQL identifiers become column names.
                                // Other keys are skipped together with their values, so the column
                                // and value lists stay aligned.
                                if (!System.Text.RegularExpressions.Regex.IsMatch(v.Key, "^[A-Za-z_][A-Za-z0-9_]*$")) continue;
                                ls_keyword += v.Key + ",";
                                // Each value is formatted as SQL text through
                                // base_function.AddToSQLString and followed by a comma.
                                ls_file += base_function.AddToSQLString(v.Value) + ",";

                            }
                            // Cuts the trailing comma from each list and closes it. For example, a
                            // row with code and keycode gives keymap(corpid,posid,code,keycode)
                            // values('corp','pos',<code>,<keycode>);
                            ls_keyword = ls_keyword.Substring(0, ls_keyword.Length - 1) + ")";
                            ls_file = ls_file.Substring(0, ls_file.Length - 1) + ");";
                            ls_sql += ls_keyword + ls_file + "\r\n";
                        }

                        // The zeroing update and every REPLACE are sent together in one
                        // ExecuteSQLTransaction call.
                        if (!zg.ExecuteSQLTransaction(ls_sql))
                        {
                            MsgBox.ShowError("键位图导入失败："+zg.ErrorMessage);
                            return;
                        }

                        MsgBox.Show("本机键位图导入成功！");
                    }
                    break;
                case "导出本机键位图":
                // The second label is the whole submenu string, so that text also runs the export.
                case "导出本机键位图&导出本机配置&-&导入键位图&导入收银机配置":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        if (ls_posid == string.Empty) return;

                        // Exports seven keymap columns without corpid or posid. The import adds
                        // both back from the selected terminal.
                        ls_sql = string.Format("select code,program,notes,keycode,keytag,type,state from keymap where posid='{0}'", sqltext(ls_posid));

                        lsjs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        // An empty key map stops with a message before any file dialog opens.
                        if (lsjs.Count == 0)
                        {
                            MsgBox.Show("该收银机未设定键位图！");
                            return;
                        }

                        ls_js = g.xjson.to_string(lsjs);


                        var dialog = new SaveFileDialog();
                        if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                        {
                            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        }
                        else
                        {
                            dialog.InitialDirectory = Program.CurrentDirectory;
                        }

                        dialog.Filter = "收银机键盘(*.kbs)|*.kbs";

                        if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;

                        file = dialog.FileName;
                        if (file == string.Empty) return;

                        // Deletes any existing file at the chosen path before writing.
                        if (System.IO.File.Exists(file)) System.IO.File.Delete(file);

                        // Encoding.Default is the machine's default code page on .NET Framework,
                        // so the file's bytes depend on that setting.
                        File.WriteAllText(file, ls_js, Encoding.Default);

                    }
                    break;
                case "本机数据":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        // Sets down=1 on only the selected terminal's row.
                        ls_sql = string.Format("update poslist set down=1 where posid='{0}'", sqltext(ls_posid));
                        
                        senddown(ls_sql);
                    }
                    break;
                case "本店收银机数据":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        // Joins poslist to the selected row p1. It sets the fixed early lastdate
                        // on rows whose posid equals p1's serverid.
                        ls_sql = string.Format("update poslist inner join poslist p1 on p1.posid='{0}' and p1.serverid=poslist.posid \r\n" +
                                                    "\t\t\t\t\t\t\t\t\tset poslist.lastdate = '2000-01-01' ", sqltext(ls_posid));
                        
                        senddown(ls_sql);
                    }
                    break;
                case "全部收银机数据":
                    // Sets the same fixed early lastdate on every poslist row.
                    ls_sql = "update poslist set lastdate='2000-01-01'";
                    senddown(ls_sql);
                    break;
                case "刷新数据":
                    refreshposlist();
                    break;
                case "复制键位图":
                case "复制收银机配置":
                    if (PosList.SelectedItems.Count > 0)
                    {
                        ls_posid = PosList.SelectedItems[0].Text;
                        if (ls_posid == string.Empty) return;

                        // Server of the source terminal. The settings copy uses it to decide
                        // whether a target keeps its SERVER_NAME item.
                        ls_sql = string.Format("select serverid from poslist where posid='{0}'", sqltext(ls_posid));
                        ls_server = zg.GetString(ls_sql);

                        // Candidates are the other maxpos terminals on the source's server, each
                        // preselected with ifchoosed 1.
                        ls_sql = string.Format("select 1 as ifchoosed,posid as code,posid as name from poslist where serverid=(select serverid from poslist where posid='{0}') and type='maxpos' and posid<>'{0}';", sqltext(ls_posid));
                        lsjs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        // The chooser gets the library list, a data window name and the candidate
                        // rows through its Tag.
                        param = new g.xdic() { { "LibraryList", is_LibraryList }, { "DataWindowObject", "dw_payment_list" } };
                        param["list"] = lsjs;

                        var form = new w_basic_choose();
                        form.is_LibraryList = is_LibraryList;
                        form.is_corpid = SYS.corpid;
                        form.Tag = param;
                        form.Tag = param;
                        var v = form.ShowDialog();


                        if (v != System.Windows.Forms.DialogResult.OK) return;
                        // The chooser hands back its result in Tag. A null Tag after OK stops the
                        // action.
                        if (form.Tag == null) return;

                        ls_posids = form.Tag as string;
                        // The result is a comma-separated posid list. Anything shorter than 5
                        // characters is treated as no selection.
                        if (ls_posids.Length < 5) return;

                        ls_sql = string.Empty;
                        if (action == string.Format("复制键位图"))
                        {
                            // The test ',list,' LIKE '%,posid,%' matches whole ids in the chosen
                            // list. With 0102,0103, posid 0102 matches ',0102,0103,' but 010 does
                            // not. The statement deletes the targets' key maps, then inserts the
                            // source's key rows once for each target through the cross join with
                            // poslist.
                            ls_sql = string.Format("delete from keymap where ',{0},' like concat('%,',posid,',%');\r\n"+
                                                        "\t\t\t\t\t\t\tinsert into keymap(corpid,posid,code,program,notes,keycode,keytag,type,state) \r\n"+
                                                        "\t\t\t\t\t\t\t\tselect \r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.corpid,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tposlist.posid as posid,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.code,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.program,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.notes,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.keycode,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.keytag,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.type,\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tkeymap.state \r\n" +
                                                        "\t\t\t\t\t\t\t\tfrom poslist,keymap \r\n" +
                                                        "\t\t\t\t\t\t\t\twhere \r\n" +
                                                        "\t\t\t\t\t\t\t\t\tkeymap.posid='{1}'\r\n"+
                                                        "\t\t\t\t\t\t\t\t\tand ',{0},' like concat('%,',poslist.posid,',%') ;", sqltext(ls_posids),sqltext(ls_posid));
                            ls_filter = "键位图";
                        }
                        else if (action == string.Format("复制收银机配置"))
                        {
                            // Deletes every item of each target except SERVER_NAME when the target
                            // is not on the source's server; same-server targets are compared with
                            // '', so all their items go. It then inserts the source's items,
                            // except posid, that the target no longer has, so a kept SERVER_NAME
                            // is not overwritten.
                            ls_sql = string.Format("delete from posetup where ',{0},' like concat('%,',posid,',%') and item<>(case when exists(select 1 from poslist where poslist.posid=posetup.posid and poslist.serverid='{2}') then '' else 'SERVER_NAME' end);\r\n" +
                                                        "\t\t\t\t\t\t\tinsert into posetup(posid,item,value) \r\n" +
                                                        "\t\t\t\t\t\t\t\tselect \r\n" +
                                                        "\t\t\t\t\t\t\t\t\tposlist.posid as posid,\r\n" +
                                                        "\t\t\t\t\t\t\t\t\tposetup.item,\r\n" +
                                                        "\t\t\t\t\t\t\t\t\tposetup.value \r\n" +
                                                        "\t\t\t\t\t\t\t\tfrom posetup,poslist \r\n" +
                                                        "\t\t\t\t\t\t\t\twhere posetup.posid='{1}' \r\n" +
                                                        "\t\t\t\t\t\t\t\t\tand posetup.item<>'posid' \r\n" +
                                                        "\t\t\t\t\t\t\t\t\t-- and posetup.item<>(case when poslist.serverid='{2}' then '' else 'SERVER_NAME' end)\r\n" +
                                                        "\t\t\t\t\t\t\t\t\tand not exists(select 1 from posetup p1 where p1.posid=poslist.posid and p1.item=posetup.item)\r\n" +
                                                        "\t\t\t\t\t\t\t\t\tand ',{0},' like concat('%,',poslist.posid,',%') ;", sqltext(ls_posids), sqltext(ls_posid),sqltext(ls_server));
                            ls_filter = "收银机配置";
                        }
                        
                        if(ls_sql!=string.Empty)
                        {
                            // Shows the chosen list and the source id; any answer but Yes returns
                            // without running the SQL.
                            if (MessageBox.Show("是否确认将" + ls_posids + ls_filter + "更改为" + ls_posid+"的"+ls_filter+"?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;

                            // The delete and insert run together in one ExecuteSQLTransaction
                            // call.
                            if(!zg.ExecuteSQLTransaction(ls_sql))
                            {
                                MsgBox.ShowError(zg.ErrorMessage);
                            }
                            else
                            {
                                MsgBox.Show(action + "成功！");
                            }
                        }
                    }
                    break;
                case "支付宝直接开通":
                    // Opens the Alipay authorization form maximized, passing the corp and the
                    // organ code.
                    var cp = new w_alipay_auth();
                    cp.is_corpid = SYS.corpid;
                    cp.OrganCode = SYS.organ_code;
                    cp.WindowState = FormWindowState.Maximized;
                    cp.ShowDialog();
                    break;
                case "微信直连开通":
                    MsgBox.Show("功能开发中");
                    break;
                case "自助收银功能设置":
                    // Runs the self-service option editor defined below.
                    ue_set_option();
                    break;
                case "支付通道随机启用设置":
                    // Lists the normal WT channels from code_list, left-joined to their BR rows in
                    // runninginfo. organ comes from the BR row, and state comes from it when one
                    // exists, otherwise from code_list.
                    ls_sql = string.Format("select c1.organ,code_list.*, ifnull(c1.state,code_list.state) as state  from code_list left join runninginfo c1 on c1.class='BR' and c1.code=code_list.code " +
                                    "\r\n\t\t\t\t\t\t\t\t\t\t\twhere code_list.class='WT' and code_list.state='正常'" +
                                    "\r\n\t\t\t\t\t\t\t\t\t\t\torder by c1.organ,code_list.code");
                    lsjs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                    // Shows the rows in a generic editor and writes nothing unless the editor
                    // returns OK.
                    f = new w_basic_edition();
                    f.is_corpid = SYS.corpid;
                    f.is_LibraryList = is_LibraryList;
                    f.DataWindowObject = "dw_bill_interface_list";
                    f.FormTitle = "修改前,请了解修改规则";
                    f.iw_parent = ClassName;
                    f.Width = 1000;
                    f.Tag = lsjs;
                    f.zg = zg;

                    if (f.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;
                    // Keeps only rows with both code and name. FindAll returns an empty list
                    // rather than null.
                    js = (f.Tag as List<g.xdic>).FindAll(row => row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);

                    if (js == null) return;

                    // Only a super user may save. The check runs after the editor closes, so other
                    // users can open it but not save from it.
                    if (UserType != "超级用户")
                    {
                        MsgBox.ShowError("仅超级用户允行进行设置,请用超级用户操作!");
                        return;
                    }

                    // Every kept row with a code must also have an organ.
                    if (js.Exists(row => row.GetString("code") != string.Empty && row.GetString("organ") == string.Empty))
                    {
                        MsgBox.ShowError("门店不允许为空!");
                        return;
                    }

                    if (js != null && js.Count > 0)
                    {
                        // Rejects the save if any code is shorter than 2 characters.
                        var jsOptions = js.FindAll(row => row.GetString("code").Length < 2);
                        if (jsOptions != null && jsOptions.Count > 0)
                        {
                            MsgBox.ShowError("代码必须为数字且长度为4!");
                            return;
                        }

                        // Stamps corpid and class BR so the REPLACE writes over the runninginfo
                        // rows read above.
                        foreach(var item in js)
                        {
                            item["corpid"] = SYS.corpid;
                            item["class"] = "BR";
                        }

                        // ForestJson.to_sql builds REPLACE statements into runninginfo for the
                        // listed columns, separated by ';'.
                        ls_sql = ForestJson.to_sql(js, "runninginfo", "replace", "corpid,organ,class,code,name,option1_c,state,notes", "", ";", 0);
                        s.AppendLine(ls_sql);
                    }

                    if(!zg.ExecuteSQLTransaction(s.ToString()))
                    {
                        MsgBox.ShowError("数据保存失败:"+zg.ErrorMessage);
                    }
                    else
                    {
                        MsgBox.Show("数据保存成功!");
                    }
                    break;
                case "微信/支付宝通道切换":
                    // Service property used as the key for decrypting the stored token parameters.
                    var ls_password = zg.GetServiceProperty("sys_config", "AppSecrect");                    
                    var ls_organ = SYS.organ;

                    // Picks one SYSTEM token whose organ starts with SYS.organ, preferring an
                    // exact organ_code match.
                    ls_sql = string.Format("select * from sys_token where type='SYSTEM' and organ like '{0}%' " +
                        "\r\n\t\t\t\t\t\torder by (case when organ='{1}' then 0 else 1 end) limit 1",ls_organ, SYS.organ_code);
                    var u = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    var tokenInfo = u.FirstOrDefault();
                    // With no token the action ends without a message.
                    if (tokenInfo == null) return;
                    file = tokenInfo.GetString("parm");
                    // Decrypts the token's parm text into the JSON that holds the wallet channel
                    // configurations.
                    file = Jalmevik.xsec.v3decrypt(file, ls_password);
                                            
                    // Parsed as an object array. The lookup below reads each element as a g.xdic
                    // with type and LogID.
                    var wallet_configlist = g.xjson.to_object(file) as object[];
                    
                    // Loads wallet keys (code starting with wp and keycode above 0) on terminals
                    // whose serverid equals SYS.organ. option1 mirrors keycode, and notes prefer
                    // the key_function text.
                    ls_sql = string.Format("select \r\n" +
                        "\t\t\t\t\t\t\tkeymap.*,\r\n"+
                        "\t\t\t\t\t\t\tkeymap.keycode as option1,\r\n"+
                        "\t\t\t\t\t\t\tifnull((select notes from key_function where key_function.code=keymap.code),keymap.notes) as notes \r\n" +
                        "\t\t\t\t\t\tfrom keymap \r\n"+
                        "\t\t\t\t\t\twhere posid in (select posid from poslist where serverid='{0}') and code like 'wp%' and keycode>0",ls_organ);
                    
                    wallet_list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                    ls_sql = string.Format("select code_sys.* from code_sys where class='WT' and state='正常' order by code asc");
                    var ds10 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    foreach (var row10 in ds10)
                    {
                        // For each WT channel, option2_c gets the LogID of the decrypted config
                        // whose type equals the channel's option1_c, or null when none matches.
                        var rs10 = wallet_configlist.FirstOrDefault(row => (row as g.xdic).GetString("type") == row10.GetString("option1_c")) as g.xdic;
                        row10["option2_c"] = rs10?.GetString("LogID");
                        // The label adds the code's third character; Substring(2, 1) needs codes
                        // of at least three characters.
                        row10["option3_c"] = "电子钱包(微信/支付宝)"+row10.GetString("code").Substring(2, 1);
                    }
                    // A synthetic 0000 row for the standard channel goes first, which shifts every
                    // WT channel down one position.
                    ds10.Insert(0, new g.xdic() { { "code", "0000" },{"notes", "电子钱包(微信/支付宝)"}, { "option1_c", "标准通道" }, { "option3_c", "电子钱包(微信/支付宝)" } });

                    foreach(var item in wallet_list)
                    {
                        // Only wp keys whose code ends in a digit from 1 to 9 get channel fields;
                        // other keys keep their values.
                        var ls_key = g.xapi.right(item.GetString("code"), 1);
                        switch (ls_key)
                        {
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                            case "9":
                                break;
                            default:
                                continue;
                        }

                        li_type = int.Parse(ls_key);                        

                        // Digit n picks the nth row of ds10, counting the 0000 row as the first. A
                        // code ending in 1 gets the standard channel and one ending in 2 gets the
                        // first WT channel. If n is past the end, rs is null and the key is left
                        // as loaded.
                        var rs = ds10.Skip(li_type - 1).Take(1).FirstOrDefault();
                        if(rs!=null)
                        {
                            item["option1_c"] = rs.GetString("option1_c");
                            item["option2_c"] = rs.GetString("option2_c");
                        }

                    }

                    f = new w_basic_edition();
                    f.is_corpid = SYS.corpid;
                    f.is_LibraryList = is_LibraryList;
                    f.DataWindowObject = "dw_wallet_set";
                    f.FormTitle = "修改前,请了解修改规则";
                    f.iw_parent = ClassName;
                    f.Width = 1000;
                    // The editor gets ds10 as its code list and the wallet keys as its data. sFunc
                    // is passed as its callback.
                    f.code_list = ds10;
                    f.Tag = wallet_list;
                    f.zg = zg;
                    f.sFunc = sFunc;

                    if (f.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;
                    // Keeps only rows that have a code after editing.
                    js = (f.Tag as List<g.xdic>).FindAll(row => row.GetString("code") != string.Empty);

                    if (js == null) return;

                    // The same super-user check as the channel settings, applied after the editor
                    // closes.
                    if (UserType != "超级用户")
                    {
                        MsgBox.ShowError("仅超级用户允行进行设置,请用超级用户操作!");
                        return;
                    }

                    // Builds a quoted, escaped posid list for IN; rows for 01 and 02 give
                    // '01','02'.
                    ls_posids = "'"+string.Join("','", js.Select(row => sqltext(row.GetString("posid"))))+ "'";
                    // Deletes all wp keys of the edited terminals before the kept rows are written
                    // back.
                    ls_sql = string.Format("delete from keymap where posid in ({0}) and code like 'wp%';", ls_posids);
                    s.AppendLine(ls_sql);

                    // Every written wallet key gets type Function and state 0.
                    foreach(var item in js)
                    {
                        item["type"] = "Function";
                        item["state"] = 0;
                    }

                    ls_sql = ForestJson.to_sql(js, "keymap", "replace", "corpid,posid,code,program,notes,keycode,keytag,type,state", "", ";", 0);
                    s.AppendLine(ls_sql);

                    // Refreshes program and notes on every wp key from key_function, overriding
                    // what the editor returned.
                    ls_sql = string.Format("update keymap inner join key_function on keymap.code=key_function.code\r\n\t\t\t\t\t\t\t"+
                            "set keymap.notes=key_function.notes,keymap.program=key_function.program\r\n\t\t\t\t\t\t\twhere keymap.code like 'wp%';");
                    s.AppendLine(ls_sql);

                    // Adds each wp function missing on any maxpos terminal, with null keycode and
                    // keytag, so every terminal ends up with the full wp set.
                    ls_sql = "insert into keymap(corpid,posid,code,program,notes,keycode,keytag,type,state)\r\n\tselect\r\n\t\tposlist.corpid,\r\n\t\tposlist.posid,"+
                        "\r\n\t\tkey_function.code,\r\n\t\tkey_function.program,\r\n\t\tkey_function.notes,\r\n\t\tnull,\r\n\t\tnull,\r\n\t\t'Function',\r\n\t\t0\r\n\tfrom poslist,key_function"+
                        "\r\n\twhere poslist.type='maxpos'\r\n\t\tand key_function.code like 'wp%'\r\n\t\tand not exists(select 1 from keymap where keymap.posid=poslist.posid and keymap.code=key_function.code);";
                    s.AppendLine(ls_sql);

                    // Recomputes keytag for wp keys from the code_sys KS names, the same mapping
                    // OnLoad applies to all keys.
                    ls_sql = "update keymap inner join code_sys on code_sys.class='KS' and code_sys.option1=keymap.keycode\r\n\tset keymap.keytag=code_sys.name\r\n\twhere keymap.code like 'wp%';";
                    s.AppendLine(ls_sql);

                    // All five statements go in one ExecuteSQLTransaction call, in the order they
                    // were appended.
                    if (!zg.ExecuteSQLTransaction(s.ToString()))
                    {
                        MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
                    }
                    else
                    {
                        MsgBox.Show("数据保存成功!");
                    }

                    break;
                case "一卡通名单管理":
                    var form1 = new campus_list();
                    // Opens the card list form as a child window in mode "M".
                    this.OpenChildWindow(form1, "M", "", "");
                    break;
            }
        }


        /// <summary>
        /// Callback handed to the wallet editor; it returns null for any input.
        /// </summary>
        private object sFunc(object obj1, object obj2)
        {
            return null;
        }

        public virtual bool ue_set_option()
        {
            string ls_sql = string.Empty;
            List<g.xdic> js = null;
            string ls_ref = string.Empty;
            string ls_choose = string.Empty;

            // Option descriptors for the self-service checkout window, in the same format as the
            // constructor's list.
            var js_config = new List<g.xdic>()
            {
                 new g.xdic(){
                     { "code","sspos_barctrl"},
                     { "title","扫描条码设置"},
                     { "type","checkbox"},
                     { "text","条码错误是否需要授权"},
                     { "value","条码错误是否需要授权\tYES/条码错误是否需要授权\tNO"},
                     { "default","NO" },
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","sspos_cancelauth"},
                     { "title","取消交易设置"},
                     { "type","checkbox"},
                     { "text","取消交易是否需要授权"},
                     { "value","取消交易是否需要授权\tYES/取消交易是否需要授权\tNO"},
                     { "default","NO" },
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","sspos_sqjj"},
                     { "title","数量修改设置"},
                     { "type","checkbox"},
                     { "text","修改数量是否授权"},
                     { "value","修改数量是否授权\tYES/修改数量是否授权\tNO"},
                     { "default","NO" },
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","auto_flpay"},
                     { "title","返利自动抵扣"},
                     { "type","checkbox"},
                     { "text","会员返利自动抵扣"},
                     { "value","会员返利自动抵扣\tYES/会员返利自动抵扣\tNO"},
                     { "default","NO"},
                     { "tips",""}
                 },
                 new g.xdic(){
                     { "code","scan_authcode"},
                     { "title","授权码扫码动作"},
                     { "type","listbox"},
                     { "value","重打小票\t重打小票"},
                     { "default","" },
                     { "tips","商品扫码界面扫授权码动作"}
                 },
                 new g.xdic(){
                     { "code","TimerReached"},
                     { "title","倒计时完成动作"},
                     { "type","listbox"},
                     { "value","返回欢迎界面\t返回欢迎界面/无动作\t无动作"},
                     { "default","" },
                     { "tips","倒计时完成动作"}
                 },
                 new g.xdic(){
                     { "code","remark"},
                     { "title","备注"},
                     { "type","text"},
                     { "value",""},
                     { "default",""}
                 },
            };
            // Reads the saved SYSTEM-level rows for w_sspos_main whose state is normal.
            ls_sql = string.Format("select * from window_config where `window`='{0}' and state='正常' and operator='SYSTEM'", "w_sspos_main");
            var js1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

            // Round-trips the rows through JSON text, turning stored "true" and "false" into "YES"
            // and "NO" to match the checkbox values.
            ls_sql = g.xjson.to_string(js1).Replace("\"true\"", "\"YES\"").Replace("\"false\"", "\"NO\"");
            js1 = (g.xjson.to_object(ls_sql) as object[]).Cast<g.xdic>().ToList();

            // Combines the descriptors with the stored rows through the base SetWindowConfig. A
            // null result or a failed VerifyConfigInfo returns false without saving.
            js_config = SetWindowConfig(js_config, js1);

            if (js_config == null || !VerifyConfigInfo(js_config)) return false;

            // A non-super user may still save when the running module's file name is zgprint,
            // compared case-insensitively.
            if (UserType != "超级用户")
            {
                string proName = string.Empty;
                proName = Jalmevik.NoName.ModuleFileName;
                if (proName.ToLower() != "zgprint")
                {
                    MsgBox.ShowError("仅超级用户允行进行设置,请用超级用户操作!");
                    return false;
                }
            }

            // Every row is written under w_sspos_main, not under this window's name.
            foreach (var item in js_config)
            {
                item["window"] = "w_sspos_main";
            }

            ls_sql = ForestJson.to_sql(js_config, "window_config", "replace", "corpid,operator,window,code,status,message,title,type,state", "", ";", 0);
            // Reverses the load mapping and stores YES and NO as true and false. It changes every
            // quoted 'YES' or 'NO' literal in the SQL text.
            ls_sql = ls_sql.Replace("'YES'", "'true'").Replace("'NO'", "'false'");
            if (!zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return false;
            }
            else
            {
                MsgBox.Show("系统配置保存成功!");
                return true;
            }
        }




        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Lays out the form: PosList fills it inside 6-pixel padding with full-row selection, and
        /// the mouse and KeyDown handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.PosList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // PosList
            // 
            this.PosList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8,
            this.columnHeader9,
            this.columnHeader10});
            this.PosList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PosList.FullRowSelect = true;
            this.PosList.Location = new System.Drawing.Point(6, 6);
            this.PosList.Name = "PosList";
            this.PosList.Size = new System.Drawing.Size(827, 472);
            this.PosList.TabIndex = 0;
            this.PosList.UseCompatibleStateImageBehavior = false;
            this.PosList.View = System.Windows.Forms.View.Details;
            this.PosList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.PosList_MouseDoubleClick);
            this.PosList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PosList_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "收银机号";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "备注";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader2.Width = 100;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "收银员编号";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "收银员姓名";
            this.columnHeader4.Width = 80;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "收款合计";
            this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader5.Width = 90;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "状态";
            this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "签到时间";
            this.columnHeader7.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader7.Width = 110;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "关机时间";
            this.columnHeader8.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader8.Width = 110;
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "所属门店";
            this.columnHeader9.Width = 80;
            // 
            // columnHeader10
            // 
            this.columnHeader10.Text = "最后上传时间";
            this.columnHeader10.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader10.Width = 110;
            // 
            // w_poslist_main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(839, 484);
            this.Controls.Add(this.PosList);
            this.KeyPreview = true;
            this.Name = "w_poslist_main";
            this.Padding = new System.Windows.Forms.Padding(6);
            this.Text = "收银机监控及信息设置 (右键点击获取更多操作)";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.w_poslist_main_KeyDown);
            this.ResumeLayout(false);

        }
    }
}
