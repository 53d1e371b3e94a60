/*
 * Drives a two-pane bill window: dw_tree on the left and the bill DataWindows on the right. dw_1
 * is the master list and shares its rows with dw_tree and dw_3. dw_2 and the other children in
 * dw_chi are filtered, and fetched once per bill id, whenever the focused row changes. During
 * setup, hidden computes, bitmaps and caption texts are injected into the DataWindow syntax with
 * Modify; the print, row-focus and FastReport code later reads or rewrites them. Printing runs
 * from a style dialog to a per-bill routine that picks an Excel, text, FastReport or
 * server-rendered psr output, checks rights, prints or previews, then logs the count through
 * RecordPrintLog. is_billid, BillRetrieved and IsAppEvent are the shared state that ties the
 * focus, retrieval and print paths together.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Data;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using Jalmevik;
using FR.Common;
using System.Speech.Synthesis;
using System.Diagnostics.CodeAnalysis;
using Gob;
using g;
using System.Collections.Concurrent;
using System.Net.Sockets;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Most members override hooks of w_basic_zgdatum. dw_tree sits in Panel1 of splitContainer1,
    /// and resizing Panel2 re-measures dw_1 and dw_3.
    /// </summary>
    public class w_basic_column : w_basic_zgdatum
    {
        public string is_bill_type = string.Empty;
        public w_basic_column()
        {
            // ControlList and is_MenuItems are comma-delimited lists, so each appended name needs
            // a leading comma to stay separate from the names the base already added.
            ControlList += ",dw_tree,splitContainer1,";

            is_MenuItems += ",m_new,m_delete,m_save,m_saveas,m_savexls,m_refresh,m_query,m_first,m_prov,m_next,m_end,m_close";
            is_main_dw = "dw_1";

            if (dw_1 != null)
            {
                // is_FindStr is the expression that marks a blank master row (null or empty id),
                // and is_Primary names the key column used for that row.
                dw_1.is_FindStr = "isnull(id) or id=''";
                dw_1.is_Primary = "id";
                dw_1.ib_dbClip = true;
            }
            if (dw_2 != null)
            {
                // dw_2 keys its own rows by code, but is_FathColumns and is_UnionColumn both name
                // id, which ties each detail row to its master bill through the id column.
                dw_2.is_FindStr = "isnull(code) or code=''";
                dw_2.is_FathColumns = "id";
                dw_2.is_UnionColumn = "id";
                dw_2.is_Primary = "code";
                dw_2.ib_dbClip = true;
            }
            if (dw_3 != null)
            {
                dw_3.ib_dbClip = true;
            }
            if (dw_4 != null)
            {
                dw_4.ib_dbClip = true;
            }
            // The Panel2 resize handler re-runs ue_resize. The wheel handler on dw_1 moves the
            // current row instead of scrolling the control.
            splitContainer1.Panel2.Resize += new EventHandler(splitContainer_Panel2_Resize);
            dw_1.MouseWheel += new MouseEventHandler(dw_1_MouseWheel);

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // ue_resize is called once here, after the base load, because the Panel2 resize
            // handler returns early while IsFormLoading is still set.
            ue_resize();
        }
        private void dw_1_MouseWheel(object sender, MouseEventArgs e)
        {
            int li_row = dw_1.il_CurrentRow;

            // A standard wheel notch reports Delta 120, so each notch moves one row, with wheel-up
            // going backwards. At row 5, a Delta of -240 gives 5 + 2 = 7. The result is then
            // clamped between 1 and RowCount.
            li_row -= e.Delta / 120;
            if (li_row <= 0)
                li_row = 1;
            else if (li_row >= dw_1.RowCount)
                li_row = dw_1.RowCount;
            dw_1.il_CurrentRow = li_row;
            // The call goes through dw_tree_RowFocusChanged rather than straight to the worker, so
            // the IsAppEvent guard applies and the children are filtered or fetched for the new
            // row as if it had been clicked.
            dw_tree_RowFocusChanged(sender, new RowFocusChangedEventArgs(li_row));
        }

        private void splitContainer_Panel2_Resize(object sender, EventArgs e)
        {
            if (IsFormLoading) return;

            ue_resize();
        }
        public override void CreateComponent()
        {
            base.CreateComponent();
            //创建浏览datawindow对象
            dw_tree.Parent = splitContainer1.Panel1;
            dw_tree.TitleBar = true;
            dw_tree.Text = "浏览";
            dw_tree.ControlBox = true;
            dw_tree.MinimizeBox = true;
            dw_tree.MaximizeBox = true;
            dw_tree.Dock = DockStyle.Fill;
            dw_tree.ScrollBars = DataWindowScrollBars.VScrollBar;
        }

        public override void SetDetailDataWindow()
        {
            // dw_2 joins dw_chi only when it has both a library list and a DataWindow object.
            // dw_chi is the list the row-focus handler filters and fetches for each bill, so an
            // unconfigured dw_2 is left out of that work.
            base.SetDetailDataWindow();
            if (dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty)
                dw_chi.Add(dw_2);
        }
        public override void CreateDataWindowStyleColumn()
        {
            // Every block below first checks that the target has a library and an object, and each
            // expression is guarded by a column or object existence check. DataWindows that lack
            // those columns are therefore left unchanged.
            string ls_create = string.Empty;

            //创建树型列表窗口风格
            if (dw_tree != null && dw_1.LibraryList != string.Empty && dw_tree.DataWindowObject != string.Empty && dw_tree.DataWindowColumnExists("id") && dw_tree.DataWindowColumnExists("verifier"))
            {
                // Gives the id cell of dw_tree a per-row background. The text before ~t is the
                // default value, and the expression after it is evaluated for each row, so rows
                // with a null or empty verifier are painted RGB(225,190,0).
                dw_tree.Modify("id.Background.Mode = 0");

                dw_tree.Modify("id.Background.Color= '536870912~tIF((isnull(verifier) or verifier=\"\"),RGB(225,190,0),553648127)'");

            }
            //创建基本列表窗口风格
            if (dw_1 != null && dw_1.LibraryList != string.Empty && dw_1.DataWindowObject != string.Empty)
            {
                // The t_company caption is replaced with the window's DisplayName;
                // SetFasetReportJson later copies this caption into the report data.
                if (dw_1.DataWindowObjectExists("t_company"))
                    dw_1.Modify("t_company.text='" + DisplayName + "'");

                // A tabsequence of 0 takes id out of the tab order, so users cannot tab into the
                // key column and type in it.
                if (dw_1.DataWindowObjectExists("id"))
                    dw_1.Modify("id.tabsequence=0");
                ls_create = "";
                // t_balanceinfo is a hidden 1x1 compute whose expression is only an image file
                // name. The row-focus handler later rewrites that expression to switch between
                // check.bmp, balance.bmp and sendmail.png, and the p_verify_flag compute shows the
                // image through bitmap(t_balanceinfo).
                ls_create += "create compute(band=detail alignment=\"2\" expression=\"'check.bmp'\"enabled=\"0\" border=\"0\" color=\"33554432\" x=\"100\" y=\"0\" height=\"1\" width=\"1\" format=\"[General]\" html.valueishtml=\"0\"  name=t_balanceinfo visible=\"0\"  font.face=\"宋体\" font.height=\"-9\" font.weight=\"400\"  font.family=\"0\" font.pitch=\"2\" font.charset=\"134\" background.mode=\"1\" background.color=\"553648127\" background.transparency=\"0\" background.gradient.color=\"8421504\" background.gradient.transparency=\"0\" background.gradient.angle=\"0\" background.brushmode=\"0\" background.gradient.repetition.mode=\"0\" background.gradient.repetition.count=\"0\" background.gradient.repetition.length=\"100\" background.gradient.focus=\"0\" background.gradient.scale=\"100\" background.gradient.spread=\"100\" tooltip.backcolor=\"134217752\" tooltip.delay.initial=\"0\" tooltip.delay.visible=\"32000\" tooltip.enabled=\"0\" tooltip.hasclosebutton=\"0\" tooltip.icon=\"0\" tooltip.isbubble=\"0\" tooltip.maxwidth=\"0\" tooltip.textcolor=\"134217751\" tooltip.transparency=\"0\" transparency=\"0\" )\r\n";
                // t_pageinfo shows the current row number over the total row count in the detail
                // band; on row 3 of 12 it reads 第 3 / 12 页.
                ls_create += "create compute(band=detail alignment=\"2\" expression=\"'第 ' + getrow() + ' / ' + rowcount() + ' 页'\"enabled=\"0\" border=\"0\" color=\"33554432\" x=\"100\" y=\"40\" height=\"68\" width=\"500\" format=\"[General]\" html.valueishtml=\"0\"  name=t_pageinfo visible=\"1\"  font.face=\"宋体\" font.height=\"-9\" font.weight=\"400\"  font.family=\"0\" font.pitch=\"2\" font.charset=\"134\" background.mode=\"1\" background.color=\"553648127\" background.transparency=\"0\" background.gradient.color=\"8421504\" background.gradient.transparency=\"0\" background.gradient.angle=\"0\" background.brushmode=\"0\" background.gradient.repetition.mode=\"0\" background.gradient.repetition.count=\"0\" background.gradient.repetition.length=\"100\" background.gradient.focus=\"0\" background.gradient.scale=\"100\" background.gradient.spread=\"100\" tooltip.backcolor=\"134217752\" tooltip.delay.initial=\"0\" tooltip.delay.visible=\"32000\" tooltip.enabled=\"0\" tooltip.hasclosebutton=\"0\" tooltip.icon=\"0\" tooltip.isbubble=\"0\" tooltip.maxwidth=\"0\" tooltip.textcolor=\"134217751\" tooltip.transparency=\"0\" transparency=\"0\" )\r\n";
                if (dw_1.DataWindowObjectExists("verifier") && dw_1.DataWindowColumnExists("id"))
                {
                    // Places the verify mark a third of the way across the id column: with id.x
                    // 200 and id.width 600, li_x is 200 + 600/3 = 400. Both values come from
                    // Describe and go through int.Parse, so a non-numeric answer throws here.
                    int li_x = int.Parse(dw_1.Describe("id.x")) + int.Parse(dw_1.Describe("id.width")) / 3;
                    string ls_x = li_x.ToString();
                    // The bitmap and the compute share one visibility rule: they are shown only
                    // when verifier and id are both non-null and non-empty, which marks verified
                    // bills.
                    ls_create += "create bitmap(band=detail filename='Check.bmp' x='" + ls_x + "' y='24' height='152' width='251' border='0'  name=p_verify_flag visible='1~tif((isnull(verifier)) or verifier=\"\" or id=\"\" or (isnull(id)),0,1)'" + " )\r\n";
                    ls_create += "create compute(band=detail expression=\"bitmap(t_balanceinfo)\" x='" + ls_x + "' y='24' height='152' width='251' border='0'  name=p_verify_flag visible='1~tif((isnull(verifier)) or verifier=\"\" or id=\"\" or (isnull(id)),0,1)'" + " )\r\n";
                    // t_printinfo is a bold, empty text. RecordPrintLog and the dw_printnum branch
                    // of the row-focus handler later fill it with the 共打印 N 次 count.
                    ls_create += "create text(band=detail alignment=\"2\" text=\"\" border=\"0\" color=\"192\" x=\"100\" y=\"118\" height=\"68\" width=\"500\" html.valueishtml=\"0\"  name=t_printinfo visible=\"1\"  font.face=\"宋体\" font.height=\"-9\" font.weight=\"700\"  font.family=\"0\" font.pitch=\"2\" font.charset=\"134\" background.mode=\"1\" background.color=\"553648127\" background.transparency=\"0\" background.gradient.color=\"8421504\" background.gradient.transparency=\"0\" background.gradient.angle=\"0\" background.brushmode=\"0\" background.gradient.repetition.mode=\"0\" background.gradient.repetition.count=\"0\" background.gradient.repetition.length=\"100\" background.gradient.focus=\"0\" background.gradient.scale=\"100\" background.gradient.spread=\"100\" tooltip.backcolor=\"134217752\" tooltip.delay.initial=\"0\" tooltip.delay.visible=\"32000\" tooltip.enabled=\"0\" tooltip.hasclosebutton=\"0\" tooltip.icon=\"0\" tooltip.isbubble=\"0\" tooltip.maxwidth=\"0\" tooltip.textcolor=\"134217751\" tooltip.transparency=\"0\" transparency=\"0\" )";
                    dw_1.ObjectList += ",t_printinfo,";
                }
                if (ls_create != string.Empty)
                    dw_1.Modify(ls_create);
                dw_1.ObjectList = null;
            }
            if (dw_3 != null && dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)
            {
                // In dw_3 the verifier column is taken out of the tab order, in the same way as id
                // in dw_1.
                if (dw_3.DataWindowObjectExists("verifier"))
                    dw_3.Modify("verifier.tabsequence=0");
            }
            // ls_create is cleared here so that the statements already applied to dw_1 are not
            // sent again to dw_2.
            ls_create = string.Empty;
            if (dw_2 != null && dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty)
            {
                if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("costprice"))
                {
                    // jjjedx, thjedx and ssjedx are hidden summary totals of amount times
                    // costprice, client_price and batch_price. Each row's product is rounded to 2
                    // decimals before summing. FormatToFastReportJson finds them through dw_2's
                    // ObjectList and passes them to CNSpell.CmycurD.
                    ls_create = "create compute(band=summary alignment='0' expression='sum(round(amount * costprice,2) for all)'enabled='0' border='0' color='33554432' x='5' y='8' height='76' width='128' format='0.00' html.valueishtml='0'  name=jjjedx visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )\r\n";

                    // The IndexOf check keeps the name from being added to ObjectList twice when
                    // this setup runs more than once.
                    if (dw_2.ObjectList.IndexOf(",jjjedx") < 0)
                        dw_2.ObjectList += ",jjjedx,";
                }
                if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("client_price"))
                {
                    ls_create += "create compute(band=summary alignment='0' expression='sum(round(amount * client_price,2) for all)'enabled='0' border='0' color='33554432' x='5' y='8' height='76' width='128' format='0.00' html.valueishtml='0'  name=thjedx visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";

                    if (dw_2.ObjectList.IndexOf(",thjedx") < 0)
                        dw_2.ObjectList += ",thjedx,";
                }
                if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("batch_price"))
                {
                    ls_create += "create compute(band=summary alignment='0' expression='sum(round(amount * batch_price,2) for all)'enabled='0' border='0' color='33554432' x='5' y='8' height='76' width='128' format='0.00' html.valueishtml='0'  name=ssjedx visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";

                    if (dw_2.ObjectList.IndexOf(",ssjedx") < 0)
                        dw_2.ObjectList += ",ssjedx,";
                }
                if (dw_2.DataWindowColumnExists("unit"))
                {
                    if (dw_2.DataWindowColumnExists("price_new"))
                    {
                        // dj_djsj takes the first price column found, in the order price_new,
                        // batch_price, price. When the trimmed, lower-cased unit is kg, 公斤 or 千克,
                        // the price is halved, so 12.50 becomes 6.25; any other unit passes the
                        // price through unchanged.
                        ls_create += "create compute(band=detail alignment='0' expression='if(lower(trim(unit))=\"kg\" or lower(trim(unit))=\"公斤\" or lower(trim(unit))=\"千克\",round(price_new / 2,2),price_new)'enabled='0' border='0' color='33554432' x='999995' y='4' height='76' width='594' format='0.00' html.valueishtml='0'  name=dj_djsj visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
                        dw_2.ObjectList += ",dj_djsj,";
                    }
                    else if (dw_2.DataWindowColumnExists("batch_price"))
                    {
                        ls_create += "create compute(band=detail alignment='0' expression='if(lower(trim(unit))=\"kg\" or lower(trim(unit))=\"公斤\" or lower(trim(unit))=\"千克\",round(batch_price / 2,2),batch_price)'enabled='0' border='0' color='33554432' x='999995' y='4' height='76' width='594' format='0.00' html.valueishtml='0'  name=dj_djsj visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
                        dw_2.ObjectList += ",dj_djsj,";
                    }
                    else if (dw_2.DataWindowColumnExists("price"))
                    {
                        ls_create += "create compute(band=detail alignment='0' expression='if(lower(trim(unit))=\"kg\" or lower(trim(unit))=\"公斤\" or lower(trim(unit))=\"千克\",round(price / 2,2),price)'enabled='0' border='0' color='33554432' x='999995' y='4' height='76' width='594' format='0.00' html.valueishtml='0'  name=dj_djsj visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
                        dw_2.ObjectList += ",dj_djsj,";
                    }

                    if (dw_2.DataWindowColumnExists("amount"))
                    {
                        // dj_djsl doubles amount for the same kilogram units, so 3 becomes 6.
                        // Multiplied by the halved dj_djsj, this gives back the original amount
                        // times price, apart from rounding.
                        ls_create += "create compute(band=detail alignment='0' expression='if(lower(trim(unit))=\"kg\" or lower(trim(unit))=\"公斤\" or lower(trim(unit))=\"千克\",round(amount * 2,2),amount)'enabled='0' border='0' color='33554432' x='999995' y='4' height='76' width='594' format='0.00' html.valueishtml='0'  name=dj_djsl visible='0'  font.face='Tahoma' font.height='-12' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
                        dw_2.ObjectList += ",dj_djsl,";
                    }
                }

                // The combined statements are applied in a single Modify with redraw turned off,
                // and config is then set to null.
                if ((dw_2 != null) && (dw_2.LibraryList != null) && dw_2.DataWindowObject != string.Empty && ls_create != string.Empty)
                {
                    dw_2.SetRedrawOff();
                    dw_2.Modify(ls_create);
                    dw_2.config = null;
                    dw_2.SetRedrawOn();
                }
            }
        }

        public override bool SetMenuEnabled(string as_menu)
        {
            base.SetMenuEnabled(as_menu);
            // The base result is ignored and true is returned, so callers always see the menu
            // update as successful.
            return true;
        }

        protected override void ue_resize()
        {
            base.ue_resize();
            // Exits while the form is closing or when dw_1 has no DataWindow object, because there
            // is nothing to measure.
            if (IsFormClosing) return;

            if (dw_1 == null || dw_1.DataWindowObject == string.Empty) return;

            int li_div = 0;

            if (dw_1.LibraryList != string.Empty && dw_1.DataWindowObject != string.Empty)
            {
                // Sets dw_1 to the height its content reports, and records that height and the
                // DataWindow width in iHeight and iWidth. dw_3 gets the same treatment below.
                li_div = dw_1.GetHeight();
                dw_1.Height = li_div;
                dw_1.iHeight = li_div;
                li_div = dw_1.GetDataWindowWidth();
                dw_1.iWidth = li_div;
            }

            if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)
            {
                li_div = dw_3.GetHeight();
                dw_3.Height = li_div;
                dw_3.iHeight = li_div;
                li_div = dw_3.GetDataWindowWidth();
                dw_3.iWidth = li_div;
            }
        }

        /// <summary>
        /// This print entry uses w_bill_print_choose, which returns the chosen ids in Tag as a
        /// comma-separated string. ue_print(bool) follows the same steps but uses w_print_choose
        /// and reads a List&lt;xdic&gt; from Tag.
        /// </summary>
        public virtual bool ue_print_v29(bool ab_preview = false)
        {
            int li_row = 0;
            string ls_billids = string.Empty;
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_corpid = string.Empty;
            bool lb_preview = false;
            bool lb_pur_ret = false;
            string ls_purview_warning = string.Empty;
            string ls_styles = string.Empty;
            IForestConnection zg1 = null;
            string ls_compute = "compute_1";
            // Print right P is checked first. When uf_pur refuses, it fills ls_purview_warning,
            // and that text is shown only if it is non-empty.
            lb_pur_ret = uf_pur("P", ref ls_purview_warning);
            if (!lb_pur_ret)
            {
                if (ls_purview_warning != string.Empty)
                    System.Windows.Forms.MessageBox.Show(ls_purview_warning, "提示",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            // Pending edits are saved before anything is printed; a failed save stops the print.
            if (!this.ue_save())
                return false;
            // The corpid in the first query row picks the server to connect to. Shop windows
            // (is_ShopWindow = yes) cannot print without one.
            if (dw_query.LibraryList != string.Empty && dw_query.DataWindowObject != string.Empty && dw_query.DataWindowColumnExists("corpid") && dw_query.RowCount > 0)
                ls_corpid = dw_query.IsItemNull(1, "corpid") ? string.Empty : dw_query.GetItemString(1, "corpid");

            if (is_ShopWindow == "yes" && ls_corpid == string.Empty)
                return false;
            if (!this.ConnectToServer(ref zg1, ls_corpid))
                return false;

            if (dw_main.RowCount == 0)
                return false;

            //将被选中的id写入id变量
            li_row = dw_main.FindRow("id<>''", 1, dw_main.RowCount);
            // FindRow returns 0 or less when no row has a non-empty id, so nothing is printed.
            if (li_row <= 0) return false;

            for (int i = 1; i <= dw_main.RowCount; i++)
            {
                ls_data = dw_main.IsItemNull(i, "id") ? string.Empty : dw_main.GetItemString(i, "id");
                if (ls_data == string.Empty) continue;
                // Builds a quoted list such as 'A1','A2', from every non-empty id, then trims the
                // last comma.
                ls_billids += "'" + ls_data + "',";
            }

            if (ls_billids.EndsWith(",") && ls_billids.Length > 1)
                ls_billids = ls_billids.Substring(0, ls_billids.Length - 1);
            if (ls_billids == string.Empty) return false;

            // The print code falls back to WindowName and is kept in is_print_id. PrintBill and
            // the bill_print rows written by RecordPrintLog then use the same type.
            string ls_PrintCode = is_print_id == string.Empty ? WindowName : is_print_id;
            if (is_print_id == string.Empty)
                is_print_id = ls_PrintCode;
            xdic[] rows;
            List<xdic> li_list;

            w_bill_print_choose lw_1 = new w_bill_print_choose();
            lw_1.iw_parent = WindowName;
            // Only styles whose cxfs equals the window parameter cxfs are offered in the dialog.
            lw_1.bill_style = bill_style.FindAll(row => row.cxfs == GetWindowParm("cxfs"));
            lw_1.StyleList = string.Join(",", lw_1.bill_style.Select(row => row.name));
            lw_1.PrintCode = ls_PrintCode;
            lw_1.IsPreview = ab_preview;
            lw_1.is_billid = is_billid;
            lw_1.PrintingSettings = PrintingSettings;
            if (!ab_preview)
            {
                // The secondary sort key is a compute whose expression starts with getrow(. If
                // compute_1 does not exist, the first entry in dw_tree.config with such an
                // expression is used instead.
                if (!dw_tree.DataWindowColumnExists(ls_compute))
                {
                    var li = dw_tree.config.FindAll(row => row.GetString("expression").ToLower().StartsWith("getrow("));
                    if (li != null && li.Count > 0)
                        ls_compute = li[0].GetString("name");
                }
                // Rows are ordered with the current bill first, then by the row-number compute
                // padded to 10 digits, so text order matches number order (0000000002 sorts before
                // 0000000010), then by id.
                rows = dw_tree.ExportJson(1, dw_tree.RowCount, "", "")
                    .OrderBy(row => row.GetString("id") == is_billid ? 0 : 1)//把当前行放在最前面
                    .ThenBy(row => row.GetString(ls_compute).PadLeft(10, '0'))
                    .ThenBy(row => row.GetString("id")).ToArray();

                ls_data = "'" + string.Join("','", rows.Select(row => uf_sqlquote(row.GetString("id")))) + "'";
                // Sums the recorded degree per id for this print type. The query is skipped under
                // the shopex module, which leaves the list empty and so shows no bill as printed.
                ls_sql = string.Format("select bill_print.id,sum(bill_print.DEGREE) as DEGREE from bill_print where bill_print.id in ({2}) and bill_print.type='{1}' group by bill_print.id", FathTable, uf_sqlquote(ls_PrintCode), ls_data, is_billid);
                li_list = new List<xdic>();
                if (Jalmevik.NoName.ModuleFileName.ToLower() != "shopex")
                    li_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                // Any bill with a matching bill_print result gets degree 1, which is a printed
                // flag in the dialog rather than the real count.
                foreach (var row in rows)//设置打印次数
                {
                    var li = li_list.Find(row1 => row1.GetString("id") == row.GetString("id"));
                    if (li != null && li.Count > 0)
                        row["degree"] = 1;
                }
                // The first sorted row, which is the current bill, is pre-ticked through
                // ifchoosed.
                rows[0]["ifchoosed"] = 1;
                // The dialog receives tab-separated columns in the order ifchoosed, id, degree.
                ls_data = ForestJson.to_result(rows, "ifchoosed,id,degree", "\t");
            }
            else
            {
                // Preview offers only the current bill, already ticked, with a degree of 0.
                ls_data = string.Format("1\t{0}\t0", is_billid);
            }
            lw_1.iw_data = ls_data;
            lw_1.Tag = is_billid;
            lw_1.is_LibraryList = is_LibraryList;
            DialogResult ret = lw_1.ShowDialog();
            // OK means print and Retry means preview; any other dialog result cancels without
            // printing.
            if (ret != DialogResult.OK && ret != DialogResult.Retry)
                return false;
            if (ret == DialogResult.Retry || ab_preview)
            {
                lb_preview = true;
            }
            // The dialog hands back the chosen ids in Tag as a comma-separated string; empty
            // pieces are skipped in the loop.
            ls_billids = lw_1.Tag.ToString();
            ls_styles = "," + lw_1.StyleList + ",";
            string[] li_array = ls_billids.Split(new char[] { ',' });
            foreach (string li_id in li_array)
            {
                if (li_id == string.Empty)
                    continue;
                bool lb_flag = false;
                int i = 0;
                foreach (str_bill_print ict_row in bill_style)
                {
                    // When the only chosen style is 默认风格, the first entry of bill_style is printed
                    // whatever its name. Otherwise a style is printed only if its name appears in
                    // the comma-wrapped ls_styles, e.g. ,A,B, contains ,B,.
                    if (i == 0 && ls_styles == ",默认风格,")
                    {
                        i++;
                    }
                    else if (ls_styles.IndexOf("," + ict_row.name + ",") < 0)
                    {
                        continue;
                    }
                    try
                    {
                        // Prints one bill in one style. A permission refusal sets lb_flag, so the
                        // loop goes on to the next style; any other failure breaks out and skips
                        // this bill's remaining styles.
                        lb_pur_ret = ue_print(zg1, li_id, lb_preview, ref lb_flag, ict_row, ict_row.bill_type);
                    }
                    catch { throw; }
                    finally { u_infobox.setinfo(""); }
                    if (!lb_pur_ret && !lb_flag)
                        break;
                }
            }
            return true;
        }

        public override bool RecordPrintLog(ref IForestConnection zg1, string as_billid, string as_style = "", int ai_degree = 1)
        {
            string ls_sql = string.Empty, ls_filter = string.Empty;
            int li_row = 1, li_print_times = 0;
            string ls_t_printinfo = string.Empty;

            //插入或保存已打印次数和打印日志
            dw_printnum.SetRedrawOff();
            // dw_printnum is filtered to this bill. With no row, one is inserted with degree
            // ai_degree; otherwise ai_degree is added to the stored value, so a stored 2 plus 1
            // becomes 3.
            ls_filter = string.Format("id='{0}'", as_billid);
            dw_printnum.SetFilter(ls_filter);
            dw_printnum.Filter();
            if (dw_printnum.RowCount == 0)
            {
                li_print_times = 1;
                li_row = dw_printnum.InsertRow(0);
                dw_printnum.SetItemString(li_row, "id", as_billid);
                dw_printnum.SetItemDouble(li_row, "degree", ai_degree);
            }
            else
            {
                li_print_times = dw_printnum.IsItemNull(li_row, "degree") ? 0 : (int)dw_printnum.GetItemDouble(li_row, "degree");
                li_print_times = li_print_times + ai_degree;
                dw_printnum.SetItemDouble(li_row, "degree", li_print_times);
            }

            dw_printnum.SetRedrawOn();

            //主表记录已打印次数
            dw_1.SetRedrawOff();
            if (li_row > 0)
                ls_t_printinfo = "共打印 " + li_print_times.ToString() + " 次";
            // The caption in dw_1 shows 共打印 N 次 with the running total. A first print shows 1,
            // because li_print_times is set to 1 for a newly inserted row.
            dw_1.Modify("t_printinfo.text=\"" + ls_t_printinfo + "\"");
            dw_1.SetRedrawOn();

            // Inserts one bill_print row with degree 1, a uuid() key and now() as busdate. The
            // select over sysobjects, limited to name='sysobjects', supplies exactly one source
            // row. Every value is passed through uf_sqlquote.
            ls_sql = string.Format(@"insert into bill_print(busdate,type,style,id,organ,workstation,opname,degree,kd)
				select now(),'{0}','{1}','{2}','{3}','{4}','{5}',1,uuid() from sysobjects where name='sysobjects'", uf_sqlquote(is_print_id), uf_sqlquote(as_style), uf_sqlquote(as_billid), uf_sqlquote(SYS.organ_code), uf_sqlquote(base_function.GetLocalComputerName()), uf_sqlquote(op_name));

            try
            {
                // Nothing is written under shopex. If the insert fails, its ErrorMessage is shown
                // and false is returned, but the dw_printnum count and the caption changed above
                // are not reverted.
                if (Jalmevik.NoName.ModuleFileName.ToLower() != "shopex" && !zg1.ExecuteSQLTransaction(ls_sql))
                    throw new Exception(zg1.ErrorMessage);
            }
            catch (Exception ex)
            {
                MsgBox.Show("订单生成失败:" + ex.Message);
                return false;
            }
            return true;
        }

        public override bool ue_print()
        {
            // The parameterless override prints without preview.
            return ue_print(false);
        }
        /// <summary>
        /// Follows the same steps as ue_print_v29, except that the dialog is w_print_choose and the
        /// chosen bills come back in Tag as a List&lt;xdic&gt;.
        /// </summary>
        public virtual bool ue_print(bool ab_preview = false)
        {
            int li_row = 0;
            string ls_billids = string.Empty;
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_corpid = string.Empty;
            bool lb_preview = false;
            bool lb_pur_ret = false;
            string ls_purview_warning = string.Empty;
            string ls_styles = string.Empty;
            IForestConnection zg1 = null;
            string ls_compute = "compute_1";
            lb_pur_ret = uf_pur("P", ref ls_purview_warning);
            if (!lb_pur_ret)
            {
                if (ls_purview_warning != string.Empty)
                    System.Windows.Forms.MessageBox.Show(ls_purview_warning, "提示",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            if (!this.ue_save())
                return false;
            if (dw_query.LibraryList != string.Empty && dw_query.DataWindowObject != string.Empty && dw_query.DataWindowColumnExists("corpid") && dw_query.RowCount > 0)
                ls_corpid = dw_query.IsItemNull(1, "corpid") ? string.Empty : dw_query.GetItemString(1, "corpid");

            if (is_ShopWindow == "yes" && ls_corpid == string.Empty)
                return false;
            if (!this.ConnectToServer(ref zg1, ls_corpid))
                return false;

            if (dw_main.RowCount == 0)
                return false;

            //将被选中的id写入id变量
            li_row = dw_main.FindRow("id<>''", 1, dw_main.RowCount);
            if (li_row <= 0) return false;

            for (int i = 1; i <= dw_main.RowCount; i++)
            {
                ls_data = dw_main.IsItemNull(i, "id") ? string.Empty : dw_main.GetItemString(i, "id");
                if (ls_data == string.Empty) continue;
                ls_billids += "'" + ls_data + "',";
            }

            if (ls_billids.EndsWith(",") && ls_billids.Length > 1)
                ls_billids = ls_billids.Substring(0, ls_billids.Length - 1);
            if (ls_billids == string.Empty) return false;

            string ls_PrintCode = is_print_id == string.Empty ? WindowName : is_print_id;
            if (is_print_id == string.Empty)
                is_print_id = ls_PrintCode;

            w_print_choose lw_1 = new w_print_choose();
            lw_1.iw_parent = WindowName;
            lw_1.bill_style = bill_style.FindAll(row => row.cxfs == GetWindowParm("cxfs"));
            lw_1.PrintCode = ls_PrintCode;
            lw_1.IsPreview = ab_preview;
            lw_1.is_billid = is_billid;
            lw_1.PrintingSettings = PrintingSettings;
            if (!ab_preview)
            {
                if (ls_compute == string.Empty || !dw_tree.DataWindowColumnExists(ls_compute))
                {
                    var li = dw_tree.config.FindAll(row => row.GetString("expression").ToLower().StartsWith("getrow("));
                    if (li != null && li.Count > 0)
                        ls_compute = li[0].GetString("name");
                }
                var rows = dw_tree.ExportJson(1, dw_tree.RowCount, "", "")
                    .OrderBy(row => row.GetString("id") == is_billid ? 0 : 1)//把当前行放在最前面
                    .ThenBy(row => row.GetString(ls_compute).PadLeft(10, '0'))
                    .ThenBy(row => row.GetString("id")).ToArray();

                ls_data = "'" + string.Join("','", rows.Select(row => uf_sqlquote(row.GetString("id")))) + "'";
                ls_sql = string.Format("select bill_print.id,sum(bill_print.DEGREE) as DEGREE from bill_print where bill_print.id in ({2}) and bill_print.type='{1}' group by bill_print.id", FathTable, uf_sqlquote(ls_PrintCode), ls_data, is_billid);
                var li_list = new List<xdic>();
                if (Jalmevik.NoName.ModuleFileName.ToLower() != "shopex")
                    li_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                foreach (var row in rows)//设置打印次数
                {
                    var li = li_list.Find(row1 => row1.GetString("id") == row.GetString("id"));
                    if (li != null && li.Count > 0)
                        row["degree"] = 1;
                }
                rows[0]["ifchoosed"] = 1;
                ls_data = ForestJson.to_result(rows, "ifchoosed,id,degree", "\t");
            }
            else
            {
                ls_data = string.Format("1\t{0}\t0", is_billid);
            }
            lw_1.iw_data = ls_data;
            lw_1.Tag = is_billid;
            // Restores the styles picked last time for this class, read from QueryInfo under
            // ClassName + SelectItem.
            lw_1.SelectItem = QueryInfo.GetString(ClassName + "SelectItem");
            lw_1.is_LibraryList = is_LibraryList;
            DialogResult ret = lw_1.ShowDialog();
            if (ret != DialogResult.OK && ret != DialogResult.Retry)
                return false;

            if (ret == DialogResult.Retry || ab_preview)
            {
                lb_preview = true;
            }
            // A Tag that is not a List<xdic> gives null here, and the Select below would then
            // throw.
            List<xdic> ls_printList = lw_1.Tag as List<xdic>;
            ls_styles = "," + lw_1.StyleList + ",";
            // Stores the comma-wrapped style list so that the next dialog for this class starts
            // with the same selection.
            QueryInfo[ClassName + "SelectItem"] = ls_styles;
            // Each chosen row's id becomes one bill to print, processed in the dialog's order.
            IEnumerable<string> li_array = ls_printList.Select(row => row.GetString("id"));

            foreach (string li_id in li_array)
            {
                if (li_id == string.Empty)
                    continue;
                bool lb_flag = false;
                int i = 0;
                foreach (str_bill_print ict_row in bill_style)
                {
                    if (i == 0 && ls_styles == ",默认风格,")
                    {
                        i++;
                    }
                    else if (ls_styles.IndexOf("," + ict_row.name + ",") < 0)
                    {
                        continue;
                    }
                    try {
                        lb_pur_ret = ue_print(zg1, li_id, lb_preview, ref lb_flag, ict_row, ict_row.bill_type);
                    }
                    catch { throw; }
                    finally { u_infobox.setinfo(""); }
                    if (!lb_pur_ret && !lb_flag)
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Prints or previews one bill in one style, and returns true only when the output step
        /// ended in OK. ab_contiue is set to true only when a permission check refuses, which tells
        /// the caller's loop to carry on. sPrint may be a string code or path, or a str_bill_print.
        /// </summary>
        public virtual bool ue_print(IForestConnection zg1, string as_billid, bool ab_preview, ref bool ab_contiue, object sPrint = null, string as_print_type = "", string as_cxfs = "")
        {
            string ls_filter = string.Empty;
            int li_print_times = 0, li_row = 1;
            string ls_datasource = "datawindow", ls_corpid = string.Empty;
            xdic li_json = null;
            string ls_result = string.Empty, ls_checksum = string.Empty;
            string ls_print_value = string.Empty, ls_print_file = string.Empty, ls_psr_file = string.Empty;
            str_bill_print l_print = null;

            // For a str_bill_print, the code is used unless tmpFile names an existing file, in
            // which case that file becomes the template path.
            if (sPrint is string)
            {
                ls_print_value = sPrint as string;
            }
            else if (sPrint is str_bill_print)
            {
                l_print = sPrint as str_bill_print;
                ls_print_value = l_print.code;
                if (l_print.tmpFile != null && l_print.tmpFile != string.Empty && File.Exists(l_print.tmpFile))
                    ls_print_value = l_print.tmpFile;
            }
            // A current master row is required before anything else is done.
            if (dw_main.il_CurrentRow < 1) return false;
            bool lb_pur_ret = false;
            if (dw_query.LibraryList != string.Empty && dw_query.DataWindowObject != string.Empty && dw_query.DataWindowColumnExists("corpid") && dw_query.RowCount > 0)
                ls_corpid = dw_query.IsItemNull(1, "corpid") ? string.Empty : dw_query.GetItemString(1, "corpid");

            if (is_ShopWindow == "yes" && ls_corpid == string.Empty)
                return false;

            if (ls_print_value != string.Empty)
            {
                // A value with a colon after its first character, such as C:\t\a.frx, is taken as
                // a full path. Otherwise the path is
                // ApplicationPath\bill_print\<organ_code>\<value> plus the extension for
                // as_print_type, so code A1 with type TXT gives ...\A1.txt. Unknown types leave
                // ls_print_file empty.
                if (ls_print_value.IndexOf(":") > 0)
                {
                    ls_print_file = ls_print_value;
                }
                else
                {
                    switch (as_print_type.ToUpper())
                    {
                        case "EXCEL":
                        case "XLS":
                            ls_print_file = Jalmevik.NoName.ApplicationPath + @"\bill_print\" + SYS.organ_code + @"\" + ls_print_value + ".xls";
                            break;
                        case "TEXT":
                        case "TXT":
                            ls_print_file = Jalmevik.NoName.ApplicationPath + @"\bill_print\" + SYS.organ_code + @"\" + ls_print_value + ".txt";
                            break;
                        case "FASTREPORT":
                            ls_print_file = Jalmevik.NoName.ApplicationPath + @"\bill_print\" + SYS.organ_code + @"\" + ls_print_value + ".frx";
                            break;
                    }
                }
            }

            string ls_id = as_billid;
            if (ls_id == string.Empty)
                return false;

            // If dw_printnum already holds a positive degree for this bill, reprinting needs right
            // RP. A refusal shows a message, sets ab_contiue and returns false.
            dw_printnum.SetRedrawOff();
            ls_filter = string.Format("id='{0}'", as_billid);
            dw_printnum.SetFilter(ls_filter);
            dw_printnum.Filter();
            if (dw_printnum.RowCount > 0)
            {
                li_print_times = dw_printnum.IsItemNull(li_row, "degree") ? 0 : (int)dw_printnum.GetItemDouble(li_row, "degree");
                if (li_print_times > 0)
                {
                    if (!uf_pur("RP"))
                    {
                        MsgBox.ShowError("无票据重打权限!");
                        ab_contiue = true;
                        return false;
                    }
                }
            }
            dw_printnum.SetRedrawOn();

            // A bill whose verifier is null or empty can be printed only with right PV; a refusal
            // also sets ab_contiue.
            li_row = dw_1.FindRow(string.Format("id='{0}'", ls_id), 1, dw_1.RowCount);
            string ls_verifier = dw_1.IsItemNull(li_row, "verifier") ? string.Empty : dw_1.GetItemString(li_row, "verifier");
            if (ls_verifier == string.Empty)
            {
                if (!uf_pur("PV"))
                {
                    MsgBox.ShowError("无票据未审核打印权限!");
                    ab_contiue = true;
                    return false;
                }
            }

            // li_print_times starts at 1. The Excel and FastReport preview windows may replace it
            // with the number of times the user printed from them.
            li_print_times = 1;
            u_infobox.setinfo("正在生成打印格式,请稍候......");
            DialogResult ls_ret = DialogResult.OK;
            // An existing local template picks the route by its extension. Without one, the server
            // renders the bill through PrintBill into RepoPrint\<id>.psr, and the datawindow case
            // below prints that file.
            if (File.Exists(ls_print_file))
            {
                if (ls_print_file.EndsWith(".xls"))
                {
                    ls_datasource = "excel";
                    lb_pur_ret = false;
                    li_row = dw_1.FindRow(string.Format("id='{0}'", ls_id), 1, dw_1.RowCount);
                    if (li_row > 0)
                    {
                        dw_1.ScrollToRow(li_row);
                        string ls_sort = string.Empty;
                        // dw_2 is sorted by tick, then nd (both ascending), only when it has no
                        // sort of its own and at least one of those columns exists.
                        if (dw_2.DataWindowColumnExists("tick"))
                            ls_sort += "tick A";
                        if (dw_2.DataWindowColumnExists("nd"))
                            ls_sort += (ls_sort == string.Empty ? "" : ",") + "nd A";
                        if (ls_sort != string.Empty && dw_2.iSort == string.Empty)
                        {
                            dw_2.SetSort(ls_sort);
                            dw_2.Sort();
                        }
                        // FormatBillToExcel fills spc, and the excel case below previews or prints
                        // that same spc.
                        lb_pur_ret = FormatBillToExcel(spc, dw_1, dw_2, ls_id, ls_print_file);
                        if (!lb_pur_ret)
                        {
                            MessageBox.Show("生成打印文件失败1!" + Errmsg);
                            return false;
                        }
                    }
                }
                else if (ls_print_file.EndsWith(".txt"))
                {
                    ls_datasource = "text";
                    li_row = dw_1.FindRow(string.Format("id='{0}'", ls_id), 1, dw_1.RowCount);
                    if (li_row > 0)
                    {
                        dw_1.ScrollToRow(li_row);
                        li_json = FormatBillToText(dw_1, dw_2, li_row, ls_print_file) as xdic;
                        if (li_json == null)
                        {
                            MessageBox.Show("生成打印文件失败2!" + Errmsg);
                            return false;
                        }
                    }
                }
                else if (ls_print_file.EndsWith(".frx"))
                {
                    ls_datasource = "FastReport";
                    lb_pur_ret = false;
                    li_row = dw_1.FindRow(string.Format("id='{0}'", ls_id), 1, dw_1.RowCount);
                    if (li_row > 0)
                    {
                        dw_1.ScrollToRow(li_row);
                        // dw_2 is filtered to this bill first, so only its detail rows are
                        // exported into the report data.
                        dw_2.SetFilter("id='" + ls_id + "'");
                        dw_2.Filter();
                        xdic li_frxdata = FormatToFastReportJson(l_print, li_row, li_row);
                        // A style that carries inline FRX XML (over 100 characters, starting with
                        // <?xml version) is written to temp\<ticks>.frx, and that file replaces
                        // the template path.
                        if (l_print != null && l_print.syntax != string.Empty && l_print.syntax.Length > 100 && l_print.syntax.StartsWith("<?xml version"))
                        {
                            ls_print_file = Jalmevik.NoName.ApplicationPath + @"\temp\" + DateTime.Now.Ticks.ToString() + ".frx";
                            File.WriteAllText(ls_print_file, l_print.syntax, Encoding.Default);
                        }
                        object ret1 = CreateFastReportFromJson(li_frxdata, ls_print_file, false, false);
                        if (ret1 == null)
                        {
                            MessageBox.Show("生成打印文件失败1!" + Errmsg);
                            return false;
                        }
                    }
                }
            }
            else
            {
                // The connection is opened here only when the caller passed none, as ue_printview
                // does.
                if (zg1 == null && !ConnectToServer(ref zg1, ls_corpid))
                    return false;
                if (is_ShopWindow == "yes")
                    lb_pur_ret = zg1.PrintBill(WindowName, DSTable, is_print_id, ls_id);
                else
                    lb_pur_ret = zg1.PrintBill(is_print_id == string.Empty ? WindowName : is_print_id, DSTable, "", SYS.corpid, ls_id);
                if (!lb_pur_ret)
                {
                    u_infobox.setinfo("");
                    MessageBox.Show("数据查询失败:" + zg1.ErrorMessage);
                    return false;
                }
                // A successful PrintBill must leave ApplicationPath\RepoPrint\<id>.psr behind; if
                // that file is missing, the print fails with message 3.
                ls_psr_file = Jalmevik.NoName.ApplicationPath + @"\RepoPrint\" + ls_id + ".psr";
                if (!File.Exists(ls_psr_file))
                {
                    MessageBox.Show("生成打印文件失败3!");
                    return false;
                }
            }

            u_infobox.setinfo("");
            ls_ret = DialogResult.OK;
            // In every case a preview window opens when ab_preview is set, and the real print
            // happens only when not previewing and the result is OK. For excel and FastReport, one
            // or more prints from the preview turns the result into OK, so those prints are
            // logged.
            switch (ls_datasource)
            {
                case "datawindow":
                    if (ab_preview)
                    {
                        w_basic_print lw_2 = new w_basic_print();
                        lw_2.PrintingSettings = PrintingSettings;
                        lw_2.dw_preview.SetRedrawOff();
                        lw_2.Tag = ls_psr_file;
                        if (ls_psr_file.ToLower().EndsWith(".psr"))
                            lw_2.dw_preview.DataWindowObject = @"RepoPrint\" + ls_id + ".psr";
                        lw_2.dw_preview.SetRedrawOn();
                        ls_ret = lw_2.ShowDialog();
                    }
                    if (ls_ret == DialogResult.OK && ls_psr_file.EndsWith(".psr") && !ab_preview)
                    {
                        dw_print.DataWindowObject = ls_psr_file;
                        try
                        {
                            // Copies orientation, paper name and printer from PrintingSettings
                            // into the DataWindow. Any exception here turns the result into
                            // Cancel, so no print is logged.
                            if (PrintingSettings.PrinterSettings.DefaultPageSettings.Landscape)
                                dw_print.Modify("DataWindow.Print.Orientation=1");
                            else
                                dw_print.Modify("DataWindow.Print.Orientation=0");
                            dw_print.Modify(string.Format("DataWindow.Print.Paper.Size='{0}'", PrintingSettings.PrinterSettings.DefaultPageSettings.PaperSize.PaperName));
                            dw_print.Modify(string.Format("DataWindow.Printer='{0}'", PrintingSettings.PrinterSettings.PrinterName));
                            dw_print.Print();
                        }
                        catch { ls_ret = DialogResult.Cancel; }
                    }
                    break;
                case "text":
                    if (ab_preview)
                    {
                        w_basic_textprint lw_2b = new w_basic_textprint();
                        lw_2b.PrintingSettings = PrintingSettings;
                        lw_2b.Tag = li_json;
                        ls_ret = lw_2b.ShowDialog();
                    }
                    if (ls_ret == DialogResult.OK && !ab_preview)
                    {
                        ls_result = string.Empty;
                        // The text route prints the result entry of the JSON returned by
                        // FormatBillToText, sending it through WinPrint to the chosen printer.
                        ls_result = ForestJson.GetItem(li_json, "result");
                        WinPrint(ls_result, PrintingSettings.PrinterSettings.PrinterName);
                    }
                    break;
                case "excel":
                    if (ab_preview)
                    {
                        w_basic_xlsprint lw_2c = new w_basic_xlsprint();
                        lw_2c.spc = spc;
                        Program.PrintingSettings.CreateDocument(spc);
                        ls_ret = lw_2c.ShowDialog();
                        li_print_times = lw_2c.PrintedTimes;
                        if (li_print_times > 0)
                            ls_ret = DialogResult.OK;
                    }
                    if (ls_ret == DialogResult.OK && !ab_preview)
                    {
                        Program.PrintingSettings.Print(spc);
                    }
                    break;
                case "FastReport":
                    // The FastReport printer is set from PrintingSettings before both the preview
                    // and the direct print.
                    FastReportConfig.report.PrintSettings.Printer = PrintingSettings.PrinterSettings.PrinterName;
                    if (ab_preview)
                    {
                        w_basic_frxprint lw_2d = new w_basic_frxprint();
                        lw_2d.Tag = Program.PrintingSettings;
                        lw_2d.iw_parent = WindowName;
                        lw_2d.is_corpid = SYS.corpid;
                        lw_2d.cxfs = as_cxfs;
                        lw_2d.zg = this.zg;
                        lw_2d.FrxFile = ls_print_file;
                        ls_ret = lw_2d.ShowDialog();
                        li_print_times = lw_2d.PrintedTimes;
                        if (li_print_times > 0)
                            ls_ret = DialogResult.OK;
                    }
                    if (ls_ret == DialogResult.OK && !ab_preview)
                    {
                        new FastReport.EnvironmentSettings().ReportSettings.ShowProgress = false;
                        // The print dialog is shown only when the window config ShowPrintDialog
                        // for w_<module> equals YES.
                        FastReportConfig.report.PrintSettings.ShowDialog = GetWindowConfig("w_" + Jalmevik.NoName.ModuleFileName, "ShowPrintDialog", "message", "") == "YES";
                        FastReportConfig.report.Print();
                    }
                    break;
            }
            if (ls_ret == DialogResult.OK)
            {
                // Only an OK result is logged. RecordPrintLog adds li_print_times to the count,
                // and the same amount is then added to prncount in dw_main.
                if (zg1 == null && !ConnectToServer(ref zg1, ls_corpid))
                    return false;
                if (RecordPrintLog(ref zg1, ls_id, "", li_print_times))
                {
                    if (dw_main.DataWindowColumnExists("prncount") && (li_row = dw_main.FindRow(string.Format("id='{0}'", ls_id), 1, dw_main.RowCount)) > 0)
                    {
                        // The row status is saved before SetItemDouble and restored after it, so
                        // the prncount change does not mark the bill as modified.
                        RowStatus pvr_status = dw_main.GetRowStatus(li_row, DataBuffer.Primary);
                        int pvr_printing_count = dw_main.IsItemNull(li_row, "prncount") ? 0 : (int)dw_main.GetItemDouble(li_row, "prncount");
                        dw_main.SetRedrawOff();
                        dw_main.SetItemDouble(li_row, "prncount", pvr_printing_count + li_print_times);
                        dw_main.SetRowStatus(li_row, DataBuffer.Primary, pvr_status);
                        dw_main.SetRedrawOn();
                    }
                }
            }
            return ls_ret == DialogResult.OK;
        }

        /// <summary>
        /// Builds the FastReport data for one bill: the master row's fields, dw_2 summary values,
        /// operator and print-count fields, and a Detail list of child rows.
        /// </summary>
        public override xdic FormatToFastReportJson(object obj1, int li_startrow, int li_endrow)
        {
            string ls_band = string.Empty;
            string ls_format = string.Empty;
            string ls_value = string.Empty;
            // Exports the master rows with dropdown display values and nulls included, and keeps
            // only the first row.
            xdic li_ret = dw_1.ExportJson(li_startrow, li_endrow, "dddw=yes&exportnull=yes", "")[0];
            string[] li_row = dw_2.ObjectList.Split(new char[] { ',' });
            foreach (string li_item in li_row)
            {
                // ObjectList entries are wrapped in commas, so splitting it yields empty pieces;
                // those are skipped.
                if (li_item.Length < 2)
                    continue;
                try
                {
                    ls_band = dw_2.Describe(li_item + ".Band");
                    // Only objects in the summary band are copied into the report data.
                    if (ls_band != "summary")
                        continue;
                    try
                    {
                        ls_format = dw_2.Describe(li_item + ".format");
                    }
                    catch { }
                    // A format starting with ? or containing general is dropped, so the number is
                    // formatted with ToString's default.
                    if (ls_format.StartsWith("?") || ls_format.ToLower().IndexOf("general") >= 0)
                        ls_format = "";
                    try
                    {
                        // The value is read as a formatted number first, then as a string, then as
                        // the object's text. Each failed attempt is ignored.
                        ls_value = dw_2.GetItemDouble(1, li_item).ToString(ls_format);
                    }
                    catch
                    {
                        try
                        {
                            ls_value = dw_2.GetItemString(1, li_item);
                        }
                        catch
                        {
                            try { ls_value = dw_2.Describe(li_item + ".text"); }
                            catch { }
                        }
                    }
                    if (li_item == "jjjedx" || li_item == "thjedx" || li_item == "ssjedx")
                    {
                        // decimal.Parse on a non-numeric value throws, and the outer catch then
                        // leaves that total out of the data.
                        li_ret[li_item] = CNSpell.CmycurD(decimal.Parse(ls_value));//大写
                    }
                    else
                    {
                        // Other values are stored with backslashes and double quotes removed.
                        li_ret[li_item] = ls_value.Replace("\\", "").Replace("\"", "");
                    }
                }
                catch
                {
                }
            }
            li_ret["op_name"] = this.op_name;
            li_ret["op_code"] = this.op_code;
            // verifier is forced to a non-null string, and billid falls back to id when the export
            // has no billid.
            li_ret["verifier"] = li_ret["verifier"] ?? "";
            if (!li_ret.ContainsKey("billid"))
                li_ret["billid"] = li_ret["id"];
            // The fath pass adds company, organ name and print-count fields to the master data.
            SetFasetReportJson(li_ret, "fath");
            string ls_sort = string.Empty;
            if (dw_2.DataWindowColumnExists("tick"))
                ls_sort += "tick A";
            if (dw_2.DataWindowColumnExists("nd"))
                ls_sort += (ls_sort == string.Empty ? "" : ",") + "nd A";
            if (ls_sort != string.Empty && dw_2.iSort == string.Empty)
            {
                dw_2.SetSort(ls_sort);
                dw_2.Sort();
            }
            List<xdic> li_array = null;
            string ls_value1 = string.Empty;
            // When the style supplies syntax text, that text goes to zg.GetProcJson together with
            // the master fields. If nothing comes back, the child rows are exported from dw_2
            // instead.
            if (obj1 is xdic)
            {
                ls_value1 = (obj1 as xdic).GetString("Syntax");
                if (ls_value1 != string.Empty)
                    li_array = zg.GetProcJson(ls_value1, li_ret);
            }
            else if (obj1 is str_bill_print)
            {
                ls_value1 = (obj1 as str_bill_print).syntax;
                if (ls_value1 != string.Empty)
                    li_array = zg.GetProcJson(ls_value1, li_ret);
            }
            if (li_array == null)
                li_array = dw_2.ExportJson(1, dw_2.RowCount, "dddw=yes&exportnull=yes", "");
            //判断是否要按照固定明细进行输出
            if (li_array.FirstOrDefault() != null && li_array.FirstOrDefault().ContainsKey("id") && li_ret.ContainsKey("id"))
                li_array = li_array.FindAll(row => row.GetString("id") == li_ret.GetString("id"));
            // SetFasetReportJson has no chi branch in this class, so the detail list passes
            // through unchanged here.
            SetFasetReportJson(li_array, "chi");
            li_ret["Detail"] = li_array;
            return li_ret;
        }
        public override void SetFasetReportJson(object obj1, string as_type)
        {
            string ls_organ_code = string.Empty;
            if (as_type == "fath")
            {
                xdic li_json = obj1 as xdic;
                if (dw_1.DataWindowObjectExists("t_company"))
                {
                    li_json["company"] = dw_1.Describe("t_company.text");
                    li_json["t_company"] = dw_1.Describe("t_company.text");
                }
                if (dw_1.DataWindowColumnExists("organ_code"))
                {
                    // organ_name is looked up by code in OrganInfo[OrganDic]. A missing list gives
                    // null through ?., which leaves organ_name unset.
                    ls_organ_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
                    List<xdic> li_json1 = (OrganInfo["OrganDic"] as List<xdic>)?.FindAll(
                        row => row.GetString("code") == ls_organ_code);
                    if (li_json1 != null && li_json1.Count > 0)
                    {
                        li_json["organ_name"] = li_json1[0].GetString("name");
                    }
                }
                //获取当前打印次数
                int pvr_rii = 0;
                string ls_t_printinfo = string.Empty;
                if (dw_printnum != null && dw_printnum.LibraryList != string.Empty && dw_printnum.DataWindowObject != string.Empty && dw_printnum.RowCount > 0)
                    pvr_rii = dw_printnum.IsItemNull(1, "degree") ? 0 : (int)dw_printnum.GetItemDouble(1, "degree");
                // The count is one more than the stored degree, because this data is for the print
                // about to happen: a stored 2 produces 共打印 3 次 and printnum 3.
                pvr_rii++;
                ls_t_printinfo = "共打印 " + pvr_rii.ToString() + " 次";
                li_json["t_printinfo"] = ls_t_printinfo;
                li_json["printnum"] = pvr_rii;
            }
        }
        public override bool ue_printview()
        {
            bool lb_pur_ret = false;
            string ls_purview_warning = string.Empty;
            bool lb_flag = false;
            string ls_print_value = string.Empty;
            string ls_cxfs = string.Empty;
            str_bill_print l_print = null;
            // Preview uses the same P right and the same save-first rule as printing.
            lb_pur_ret = uf_pur("P", ref ls_purview_warning);
            if (!lb_pur_ret)
            {
                if (ls_purview_warning != string.Empty)
                    MessageBox.Show(ls_purview_warning, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (dw_main == null)
                return false;
            if (dw_main.LibraryList == string.Empty || dw_main.DataWindowObject == string.Empty)
                return false;
            if (is_billid == string.Empty)
                return false;
            if (!this.ue_save())
                return false;

            // With exactly one style, the preview goes straight to the per-bill routine, with
            // bill_type as the print type that picks the file extension. With several styles it
            // goes through the style dialog. With none, the empty code leaves ls_print_file empty,
            // so the server psr route is used.
            if (bill_style.Count == 1)
            {
                ls_print_value = bill_style[0].code;
                ls_cxfs = bill_style[0].bill_type;
                l_print = bill_style[0];
            }
            else if (bill_style.Count > 1)
            {
                return ue_print(true);
            }

            if(l_print==null)
                return ue_print(null, is_billid, true, ref lb_flag, ls_print_value, ls_cxfs, "");
            else
                return ue_print(null, is_billid, true, ref lb_flag, l_print, ls_cxfs, "");
        }
        public override void ue_sharedata()
        {
            // dw_tree and dw_3 share dw_1's rows. They are flagged IsShardData, which makes the
            // row-focus handler keep them on the same row instead of resetting them.
            if (!dw_1.IsValid) return;
            if (dw_tree != null && dw_tree.LibraryList != string.Empty && dw_tree.DataWindowObject != string.Empty)
            {
                dw_1.ShareData(dw_tree);
                dw_tree.IsShardData = true;
            }
            if (dw_3 != null && dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)
            {
                dw_1.ShareData(dw_3);
                dw_3.IsShardData = true;
            }
        }

        public override void dw_tree_RowFocusChanging(object sender, RowFocusChangingEventArgs e)
        {
            decimal amount, costprice, sum_cost;
            amount = costprice = sum_cost = 0;
            int li_row = 0, li_start = 1;
            if (e.NewRowNumber <= 0) return;

            // Before the row changes, every other visible and valid DataWindow must accept its
            // pending edit; a rejection cancels the move.
            foreach (n_dwobject dw in dwctrls)
            {
                if (dw == null)
                    continue;
                if (!dw.Visible)
                    continue;
                if (!dw.IsValid)
                    continue;
                if (sender is n_dwobject && (sender as n_dwobject).Name == dw.Name)
                    continue;
                if (!dw.AcceptText())
                {
                    e.Cancel = true;
                    return;
                }
            }
            if (!ib_verify && dw_2 != null && dw_2.IsValid && dw_2.DataWindowColumnExists("sum_cost") && dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("costprice"))
            {
                // Outside verification, finds dw_2 rows where sum_cost differs from
                // amount*costprice by more than 0.02 and rewrites them. With amount 3, costprice
                // 1.235 and sum_cost 3.60 the gap is 0.105, so sum_cost becomes Math.Round(3.705,
                // 2) = 3.70 under its default midpoint-to-even rounding.
                li_row = dw_2.FindRow("abs(sum_cost - amount*costprice)>0.02", li_start, dw_2.RowCount);
                while (li_row > 0)
                {
                    amount = dw_2.IsItemNull(li_row, "amount") ? 0 : dw_2.GetItemDecimal(li_row, "amount");
                    costprice = dw_2.IsItemNull(li_row, "costprice") ? 0 : dw_2.GetItemDecimal(li_row, "costprice");
                    sum_cost = dw_2.IsItemNull(li_row, "sum_cost") ? 0 : dw_2.GetItemDecimal(li_row, "sum_cost");
                    if (Math.Abs(sum_cost - amount * costprice) > 0.02M)
                        dw_2.SetItemDecimal(li_row, "sum_cost", Math.Round(amount * costprice, 2));
                    // The search restarts just after the last match, so each row is checked once.
                    li_start = li_row + 1;
                    li_row = dw_2.FindRow("abs(sum_cost - amount*costprice)>0.02", li_start, dw_2.RowCount);
                }
            }
        }
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            // IsAppEvent blocks re-entry, so focus events raised by the handler's own ScrollToRow
            // calls return at once. The finally always clears the flag.
            if (IsAppEvent) return;
            try
            {
                IsAppEvent = true;
                dw_tree_RowNumberFocusChanged(sender, e);
            }
            finally
            {
                IsAppEvent = false;
            }
        }
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_col = string.Empty;
            string ls_filter = string.Empty;
            int li_changed = 0;
            string ls_sql = string.Empty;
            string ls_ret = string.Empty;
            string ls_DataSourceTable = string.Empty, ls_DataSourceColumn = string.Empty, ls_IFilterCondition = string.Empty;
            int li_zx = 0;
            string ls_t_printinfo = string.Empty;
            if (IsFormLoading) return;
            if (e.RowNumber <= 0) return;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            // Stops for an empty sender and for focus changes inside a child DataWindow, so only
            // master-level rows drive the detail reload.
            if ((sender as n_dwobject).RowCount == 0) return;
            if (dw_chi.Contains(sender as n_dwobject)) return;

            try
            {
                if ((sender as n_dwobject).Name != dw_main.Name)
                {
                    // When another DataWindow moved, dw_main is scrolled to the same row number,
                    // with up to 5 tries until ScrollToRow reports that row.
                    while (li_changed != e.RowNumber && e.RowNumber > 0 && li_zx < 5)
                    {
                        li_changed = dw_main.ScrollToRow(e.RowNumber);
                        li_zx++;
                    }
                    dw_main.il_CurrentRow = e.RowNumber;
                }
                //同步两个dw的currentrow
                foreach (n_dwobject dw in dwctrls)
                {
                    if (dw == null)
                        continue;
                    if (!dw.Visible)
                        continue;
                    if (!dw.IsValid)
                        continue;
                    // DataWindows that do not share data are not scrolled. Children among them are
                    // reset only while BillRetrieved is still null, before any bill has been
                    // fetched.
                    if (!dw.IsShardData)
                    {
                        if (BillRetrieved == null && dw_chi.Contains(dw))
                            dw.Reset();
                        continue;
                    }
                    if (sender is n_dwobject && (sender as n_dwobject).Name == dw.Name)
                        continue;
                    // DataWindows that share data hold the master's rows, so they are scrolled to
                    // the same row number when they have that many rows.
                    if (dw.RowCount >= e.RowNumber)
                    {
                        dw.SetRedrawOff();
                        try
                        {
                            dw.ScrollToRow(e.RowNumber);
                            dw.il_CurrentRow = e.RowNumber;
                        }
                        catch { }
                        dw.SetRedrawOn();
                    }
                }
                // is_billid becomes the key column (is_keycolumn, or id) of the new master row, or
                // empty when the row is out of range.
                ls_col = is_keycolumn == string.Empty ? "id" : is_keycolumn;
                if (e.RowNumber > 0 && dw_main.RowCount >= e.RowNumber && dw_main.DataWindowColumnExists(ls_col))
                    is_billid = dw_main.IsItemNull(e.RowNumber, ls_col) ? string.Empty : dw_main.GetItemString(e.RowNumber, ls_col);
                else
                    is_billid = string.Empty;

                if (BillRetrieved == null)
                    BillRetrieved = new List<string>();

                // GetCorrelationData is computed once and used for both the child filter and the
                // retrieve condition.
                var li_CorrelationData = GetCorrelationData(e.RowNumber);

                foreach (n_dwobject dw in dw_chi)
                {
                    // Without an is_keycolumn, no child is filtered or fetched.
                    if (is_keycolumn == string.Empty)
                        break;
                    if (dw == null)
                        continue;
                    if (!dw.IsValid)
                        continue;
                    if (ab_redraw)
                        dw.SetRedrawOff();
                    ls_filter = GetDetailDataWindowFilter(dw, li_CorrelationData);
                    if (ls_filter != string.Empty)
                    {
                        dw.SetFilter(ls_filter);
                        dw.Filter();
                    }
                    // Each bill id is queried only once: BillRetrieved records the ids already
                    // loaded, so returning to a row only re-filters the rows already held by the
                    // child.
                    if (!BillRetrieved.Contains(is_billid) && is_billid != string.Empty)
                    {
                        // The table comes from GetDataSourceTable, or is parsed from dw.is_sql;
                        // the column comes from GetDetailDataColumn, or is the key column. Table
                        // goods_detail, column id and bill B7 give and goods_detail.id='B7'. A
                        // table name that contains a dot is used alone as the left-hand side.
                        ls_DataSourceTable = GetDataSourceTable(dw.Name);
                        if (ls_DataSourceTable == string.Empty)
                            ls_DataSourceTable = base_function.gf_get_sqltable(dw.is_sql);
                        ls_DataSourceColumn = GetDetailDataColumn(dw);
                        if (ls_DataSourceColumn == string.Empty)
                            ls_DataSourceColumn = ls_col;
                        //格式: and 数据库.表.字段='object值'
                        if (ls_DataSourceTable.IndexOf(".") > 0)
                            ls_filter = string.Format(" and {0}='{2}' ", ls_DataSourceTable, ls_DataSourceColumn, uf_sqlquote(is_billid));
                        else
                            ls_filter = string.Format(" and {0}.{1}='{2}' ", ls_DataSourceTable, ls_DataSourceColumn, uf_sqlquote(is_billid));
                        // A non-empty condition from GetDetailRetrieveCondition replaces that
                        // clause. A full select is run as it is, text starting with { goes to
                        // zg.GetProcResult with dw.proc, and a plain clause is added to dw.is_sql
                        // by gf_add_where for select-type windows.
                        ls_IFilterCondition = GetDetailRetrieveCondition(dw, li_CorrelationData);
                        if (ls_IFilterCondition != string.Empty)
                            ls_filter = ls_IFilterCondition;
                        if (ls_filter.ToLower().StartsWith("select"))
                            ls_sql = ls_filter;
                        else if (dw.is_QueryType == "select")
                            ls_sql = base_function.gf_add_where(dw.is_sql, ls_filter);
                        if (Jalmevik.NoName.ModuleFileName.ToLower() == "shopex")
                        {
                            Console.WriteLine("start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            Console.WriteLine("end:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            if (ls_filter.StartsWith("{"))
                            {
                                ls_ret = zg.GetProcResult(dw.proc, g.xjson.to_object(ls_filter) as xdic);
                                if (zg.IsCompleted != 1)
                                    throw new WarningException(zg.ErrorMessage);
                            }
                            else
                            {
                                ls_ret = zg.GetSQLResult(ls_sql);
                                if (zg.IsCompleted != 1)
                                    throw new WarningException(zg.ErrorMessage);
                            }
                        }
                        // Results of 5 characters or fewer are treated as empty. Each imported row
                        // is set first to DataModified, then to NotModified, so it is not taken
                        // for an unsaved edit. dw_printnum rows are left with the status the
                        // import gave them.
                        if (ls_ret.Length > 5)
                        {
                            // With sys_config Debug set to YES, the raw result is also written to
                            // temp\<window>_<object>_<id>.txt.
                            if (sys_config["Debug"] == "YES")
                                File.WriteAllText(Jalmevik.NoName.ApplicationPath + @"\temp\" + WindowName + "_" + dw.DataWindowObject + "_" + is_billid + ".txt", ls_ret, Encoding.Default);
                            dw.ImportString(ls_ret, FileSaveAsType.Text);
                            for (int i = 1; i <= dw.RowCount; i++)
                            {
                                if (dw.Name == "dw_printnum")
                                    continue;
                                dw.SetRowStatus(i, DataBuffer.Primary, RowStatus.DataModified);
                                dw.SetRowStatus(i, DataBuffer.Primary, RowStatus.NotModified);
                            }
                        }
                    }
                    // For dw_printnum, the degree in its first row drives the t_printinfo caption
                    // in dw_1. A positive value reads 共打印 N 次.
                    if (dw.Name == "dw_printnum" && dw_main != null && dw_main.Name == "dw_1" && dw_main.DataWindowObjectExists("t_printinfo"))
                    {
                        if (dw.RowCount > 0)
                        {
                            li_zx = dw.IsItemNull(1, "degree") ? 0 : (int)dw.GetItemDouble(1, "degree");
                            if (li_zx > 0)
                                ls_t_printinfo = "共打印 " + li_zx.ToString() + " 次";
                        }
                        dw_main.SetRedrawOff();
                        dw_main.Modify("t_printinfo.text=\"" + ls_t_printinfo + "\"");
                        dw_main.SetRedrawOn();
                    }
                    // dw_balanceinfo and dw_sendmail rewrite the image named by t_balanceinfo,
                    // which p_verify_flag displays. It is check.bmp by default, and becomes
                    // balance.bmp or sendmail.png when the first row's degree is positive; the
                    // balance case also depends on SYS.corpid.
                    if (dw.Name == "dw_balanceinfo" && dw_main != null && dw_main.Name == "dw_1" && dw_main.DataWindowObjectExists("t_balanceinfo"))
                    {
                        ls_t_printinfo = "check.bmp";
                        if (dw.RowCount > 0)
                        {
                            li_zx = dw.IsItemNull(1, "degree") ? 0 : (int)dw.GetItemDouble(1, "degree");
                            if (SYS.corpid != "501595" && li_zx > 0)
                                ls_t_printinfo = "balance.bmp";
                        }
                        dw_main.SetRedrawOff();
                        dw_main.Modify("t_balanceinfo.expression=\"'" + ls_t_printinfo + "'\"");
                        dw_main.SetRedrawOn();
                    }
                    if (dw.Name == "dw_sendmail" && dw_main != null && dw_main.Name == "dw_1" && dw_main.DataWindowObjectExists("t_balanceinfo"))
                    {
                        ls_t_printinfo = "check.bmp";
                        if (dw.RowCount > 0)
                        {
                            li_zx = dw.IsItemNull(1, "degree") ? 0 : (int)dw.GetItemDouble(1, "degree");
                            if (li_zx > 0)
                                ls_t_printinfo = "sendmail.png";
                        }
                        dw_main.SetRedrawOff();
                        dw_main.Modify("t_balanceinfo.expression=\"'" + ls_t_printinfo + "'\"");
                        dw_main.SetRedrawOn();
                    }

                    // An empty child ends up showing one blank row. It is first filtered to rows
                    // with an empty key (id, code, provider or card_id, checked in that order),
                    // and a row is inserted only if none remain.
                    if (dw.RowCount == 0)
                    {
                        string ls_drcondi = string.Empty;
                        if (dw.DataWindowColumnExists("id"))
                        {
                            ls_drcondi = "id='' or isnull(id) ";
                        }
                        else if (dw.DataWindowColumnExists("code"))
                        {
                            ls_drcondi = "code='' or isnull(code) ";
                        }
                        else if (dw.DataWindowColumnExists("provider"))
                        {
                            ls_drcondi = "provider='' or isnull(provider) ";
                        }
                        else if (dw.DataWindowColumnExists("card_id"))
                        {
                            ls_drcondi = "card_id='' or isnull(card_id) ";
                        }
                        if (ls_drcondi != string.Empty)
                        {
                            dw.SetFilter(ls_drcondi);
                            dw.Filter();
                        }
                        if (dw.RowCount == 0)
                            dw.InsertRow(0);

                    }
                    else
                    {
                        ue_retrieveend(zg, dw.Name, "NO");
                    }
                    if (ab_redraw)
                        dw.SetRedrawOn();
                }
                // The id is recorded even when it is empty or the query returned nothing, so that
                // bill is not queried again. A thrown error skips this line, so the bill is
                // queried again next time.
                BillRetrieved.Add(is_billid);
                if (ab_redraw)
                    ue_refresh();
            }
            catch (Exception ex) { MsgBox.ShowError(ex.Message + "\r\n" + ex.StackTrace); }
        }
        public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            if (IsAppEvent) return;
            try
            {
                IsAppEvent = true;
                // Uses the same re-entry guard as dw_tree_RowFocusChanged, with redraw enabled.
                dw_tree_RowNumberFocusChanged(sender, e, true);
            }
            finally
            {
                IsAppEvent = false;
            }
        }
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_name = string.Empty, ls_organ_code = string.Empty;
            string ls_filter = string.Empty;
            base.dw_1_ItemFocusChanged(sender, e);
            if (e.ColumnName == "organ")
            {
                DataWindowChild dwc1 = dw_1.GetChild("organ");
                if (dwc1 != null)
                {
                    if (Jalmevik.NoName.ModuleFileName.ToLower() != "elvatix")
                    {
                        // Limits the organ dropdown to codes in SYS.__sys_organ by checking
                        // whether the list contains the trimmed code wrapped in commas. The list
                        // ,01,02, keeps 01 but not 010. The filter is not applied under the
                        // elvatix module.
                        string organs = "," + string.Join(",", SYS.__sys_organ.Select(row => row.GetString("code"))) + ",";
                        ls_filter = "('" + organs + "' like '%,' + trim(code) + ',%') ";
                        dwc1.SetFilter(ls_filter);
                        dwc1.Filter();
                    }
                }
            }
        }
        public virtual string GetDwdetailUnionColname(string dwname)
        {
            // Default hooks: the key column is returned as the union column, and the union
            // condition is empty.
            return is_keycolumn;
        }

        public virtual string GetDwdetailUnionCondition(string dwname, string as_currentid)
        {
            return string.Empty;
        }
        public virtual string GetDataSourceTable(string dwname)
        {
            // The three special children read from their own tables; every other child reads from
            // DetailTable.
            string dataSource = string.Empty;
            switch (dwname)
            {
                case "dw_printnum":
                    dataSource = "bill_print";
                    break;
                case "dw_balanceinfo":
                    dataSource = "account_prov";
                    break;
                case "dw_sendmail":
                    dataSource = "provider_send";
                    break;
                default:
                    dataSource = DetailTable;
                    break;
            }
            return dataSource;
        }
        public virtual string GetDetailDataColumn(n_dwobject dwDetail)
        {
            string ls_DataSourceColumn = string.Empty;
            // dw_balanceinfo is matched on voucher. Other children use is_keycolumn only if they
            // have that column; otherwise an empty string is returned, which the caller replaces
            // with the key column name.
            if (dwDetail.Name == "dw_balanceinfo")
            {
                ls_DataSourceColumn = "voucher";
            }
            else
            {
                if (dwDetail.DataWindowColumnExists(is_keycolumn))
                    ls_DataSourceColumn = is_keycolumn;
            }
            return ls_DataSourceColumn;
        }
        public virtual string GetDetailRetrieveColumn(n_dwobject dwDetail)
        {
            string ls_DataSourceColumn = string.Empty;
            if (dwDetail.DataWindowColumnExists(is_keycolumn))
                ls_DataSourceColumn = is_keycolumn;
            return ls_DataSourceColumn;
        }
        public virtual string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
        {
            string ls_IFilterCondition = string.Empty;
            // For producer-type children, the whole current master row, passed through
            // g.xjson.to_string, becomes the retrieve argument. Other types return empty, so the
            // where-clause route is used.
            if (dwDetail.is_QueryType == "producer")
            {
                var li_row = dw_main.ExportJson(dw_main.il_CurrentRow, dw_main.il_CurrentRow, "", "").FirstOrDefault();
                if (li_row != null)
                {
                    ls_IFilterCondition = g.xjson.to_string(li_row);
                }
            }
            return ls_IFilterCondition;
        }
        public virtual string AddDetailQueryString(string as_dwname, string as_operator)
        { return string.Empty; }
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            // Default hook: the SQL is returned unchanged, and AddDetailQueryString above adds no
            // text.
            return as_sql;
        }
        public virtual bool DataWindowButtonClickedEnabled()
        {
            // While verifying, data-window buttons are disabled except in w_bill_make.
            if (ib_verify && WindowName != "w_bill_make")
                return false;
            return true;
        }
        /// <summary>
        /// Opens a chooser for a multi-value field of the current row and writes the chosen value
        /// into it. A string sender supplies the button name directly and skips the row, verify and
        /// organ checks.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            string organ_code = string.Empty;
            string ls_tag = string.Empty;
            string ls_returnstyle = "CCCCC";
            string ls_datawindowobject = "dw_organ_choose";
            string ls_ret = string.Empty;
            string ls_chooseitem = string.Empty;
            decimal nd;
            nd = 0;
            IEnumerable li_json = null;

            if (!dw_1.IsValid) return;

            if (sender is string)
            {
                ls_returnstyle = sender as string;
            }
            else
            {
                ls_returnstyle = dw_1.ObjectUnderMouse.Gob.Name;
                if (dw_1.il_CurrentRow < 1) return;
                if (!(dw_1.RowCount > 0)) return;
                if (dw_1.il_CurrentRow > dw_1.RowCount) return;
                if (is_billid == string.Empty) return;
                if (ib_verify) return;//审核时不可修改

                if (dw_1.DataWindowColumnExists("organ_code"))
                {
                    organ_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
                    // Only bills of the operator's own organ can be changed through these buttons.
                    if (organ_code != SYS.organ_code) return;
                }
            }

            // Removing b_ turns the button name into the column name, so b_organ gives organ.
            ls_chooseitem = ls_returnstyle.Replace("b_", "");
            // GetButtonClickValue picks the column that actually exists (the named one, else
            // moreitem, else moreorgan) and reads its current text. No match ends the click.
            xdic li_btnret = GetButtonClickValue(ls_chooseitem);
            if (li_btnret == null) return;
            ls_chooseitem = li_btnret.GetString("item");
            ls_returnstyle = GetButtonClickType(ls_chooseitem);
            ls_tag = li_btnret.GetString("data");
            ls_datawindowobject = GetButtonDataObject(ls_chooseitem);

            var li_json11 = new xdic(
                new object[] { 
                "chooseitem", ls_returnstyle, 
                "Result", ls_tag, 
                "OrganCode", SYS.organ_code, 
                "Centerid",CenterID,
                "LibraryList",is_LibraryList,
                "DataWindowObject", ls_datawindowobject, 
                "ReturnType", "string",
                "item",ls_chooseitem});
            // The chooser list comes from vip_type (with type exposed as code), from sys_organ
            // rows with state 正常 for depart items, or otherwise from a copy of SYS.__sys_organ.
            switch (ls_chooseitem)
            {
                case "vip_type":
                    ls_ret = "select *,type as code from vip_type";
                    li_json = zg.GetSQLJSon(ls_ret) as List<xdic>;
                    break;
                case "sys_depart":
                case "depart":
                    ls_ret = "select * from sys_organ where state='正常' order by organ,code";
                    li_json = zg.GetSQLJSon(ls_ret) as List<xdic>;
                    break;
                default:
                    li_json = ForestJson.Clone(SYS.__sys_organ) as object[];
                    break;
            }
            SetChooseWindowParm(zg, li_json, ls_tag, "");
            ls_chooseitem = li_json11.GetString("item");
            w_basic_choose lw_1 = new w_basic_choose();
            lw_1.is_LibraryList = is_LibraryList;
            lw_1.dwobject = ls_datawindowobject;
            lw_1.is_corpid = SYS.corpid;
            lw_1.Tag = li_json;
            lw_1.zg = zg;
            DialogResult ls_ret1 = lw_1.ShowDialog();
            if (ls_ret1 != DialogResult.OK) return;

            if (dw_1.DataWindowColumnExists("nd"))
            {
                nd = dw_1.IsItemNull(dw_1.il_CurrentRow, "nd") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow, "nd");
                // A row that is not NewModified and has an nd of 0 or less gets nd 99999999 before
                // the chosen value is written.
                if (dw_1.GetRowStatus(dw_1.il_CurrentRow, DataBuffer.Primary) != RowStatus.NewModified && nd <= 0)
                    dw_1.SetItemDecimal(dw_1.il_CurrentRow, "nd", 99999999);
            }
            dw_1.SetItemString(dw_1.il_CurrentRow, ls_chooseitem, lw_1.Tag.ToString());
            // m_save is enabled so the change can be saved, and AcceptText then commits the value
            // to the buffer.
            ue_setMenu("m_save", "enabled", "true");
            dw_1.AcceptText();
        }
        public virtual xdic GetButtonClickValue(string as_name)
        {
            xdic li_ret = null;
            string ls_data = string.Empty;
            string ls_chooseitem = string.Empty;
            if (dw_1.DataWindowColumnExists(as_name))
            {
                ls_chooseitem = as_name;
                ls_data = dw_1.IsItemNull(dw_1.il_CurrentRow, as_name) ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, as_name);
            }
            else if (dw_1.DataWindowColumnExists("moreitem"))
            {
                ls_chooseitem = "moreitem";
                ls_data = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
            }
            else if (dw_1.DataWindowColumnExists("moreorgan"))
            {
                ls_chooseitem = "moreorgan";
                ls_data = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreorgan") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreorgan");
            }
            // Returns null when none of the three candidate columns exists.
            if (ls_chooseitem != string.Empty)
                li_ret = new xdic(new object[] { "item", ls_chooseitem, "data", ls_data });
            return li_ret;
        }
        public virtual string GetButtonClickType(string as_name)
        {
            string ls_chooseitem = as_name;
            switch (ls_chooseitem)
            {
                // moreitem is chosen from organs, so its click type becomes organ; other names
                // pass through unchanged.
                case "moreitem": ls_chooseitem = "organ"; break;
            }
            return ls_chooseitem;
        }
        public virtual string GetButtonDataObject(string as_name)
        {
            return "dw_organ_choose";
        }
        public override bool ue_batch_verify()
        {
            return ue_batch_verify("审核");
        }
        public override bool ue_batch_verify(string as_type)
        {
            string ls_ret = string.Empty;
            int li_row = 0;
            int li_from_row = 0;
            string ls_filter = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            string ls_op_name = string.Empty;
            string ls_proc = string.Empty;
            string ls_type = string.Empty;
            List<xdic> ls_data = new List<xdic>();
            // 审核 checks right V, selects unverified rows and writes the operator into verifier.
            // 取消审核 checks right Q, selects verified rows and clears verifier.
            if (as_type == "审核")
            {
                ls_type = "V";
                ls_filter = " (isnull(verifier) or verifier='')";
                ls_op_name = op_name;
                ls_proc = is_verify_proc;
            }
            else if (as_type == "取消审核")
            {
                ls_type = "Q";
                ls_filter = "((not isnull(verifier)) and verifier<>'')";
                ls_op_name = string.Empty;
                ls_proc = is_cancel_proc;
            }
            if (!uf_pur(ls_type, ref ls_ret))
            {
                MsgBox.ShowError(ls_ret);
                return false;
            }
            // Any other as_type leaves ls_proc empty, so if the right check passes, the method
            // stops here with a message.
            if (ls_proc == string.Empty)
            {
                MsgBox.ShowError("此模块无" + as_type + "功能!");
                return false;
            }
            try
            {
                li_from_row = dw_1.il_CurrentRow;
                li_row = dw_1.FindRow(ls_filter, li_from_row, dw_1.RowCount);
                // The search starts at the current row and restarts just after each handled row,
                // so rows above the current row are never visited. Rows with an empty id are
                // stepped over.
                while (li_row > 0)
                {
                    ls_id = dw_1.IsItemNull(li_row, "id") ? string.Empty : dw_1.GetItemString(li_row, "id");
                    if (ls_id == string.Empty)
                    {
                        li_from_row = li_row + 1;
                        li_row = dw_1.FindRow(ls_filter, li_from_row, dw_1.RowCount);
                        continue;
                    }
                    // The procedure receives corpid, id and operator, each passed through
                    // uf_sqlquote, e.g. execute <proc> 'C1','B7','op1'.
                    ls_sql = string.Format(@"execute {0} '{1}','{2}','{3}'", ls_proc, uf_sqlquote(SYS.corpid), uf_sqlquote(ls_id), uf_sqlquote(op_name));
                    u_infobox.setinfo("正在" + as_type + ls_id + "...");
                    if (!zg.ExecuteProc(ls_sql))
                    {
                        dw_1.ScrollToRow(li_row);
                        // A failing procedure scrolls to its row and throws. Rows already handled
                        // keep their new verifier, and SendByEmail is not reached.
                        throw new Exception(zg.ErrorMessage);
                    }
                    var ls_data1 = dw_1.ExportJson(li_row, li_row, "dddw=yes", "");
                    ls_data.AddRange(ls_data1);
                    dw_1.SetItemString(li_row, "verifier", ls_op_name);
                    // The row is set to NotModified so the locally written verifier is not taken
                    // for an unsaved edit.
                    dw_1.SetRowStatus(li_row, DataBuffer.Primary, RowStatus.NotModified);
                    li_from_row = li_row + 1;
                    li_row = dw_1.FindRow(ls_filter, li_from_row, dw_1.RowCount);
                }
                // The exported rows of every handled bill, with dropdown values included, go out
                // in one SendByEmail call.
                SendByEmail(ls_data);//发送邮件
            }
            catch { throw; }
            finally
            {
                u_infobox.setinfo("");
            }
            return true;
        }
        public override bool ue_batch_cancel()
        {
            return ue_batch_verify("取消审核");
        }
        public override bool ue_sort()
        {
            if (GotFocusControl == null) return false;
            if (!(GotFocusControl is n_dwobject)) return false;
            n_dwobject ls_dw = GotFocusControl as n_dwobject;
            if (ls_dw == null) return false;
            if (ls_dw.is_Style != "1") return false;//只有列种风格才能排序
            if (ls_dw.LibraryList == string.Empty || ls_dw.DataWindowObject == string.Empty)
                return false;
            // The focused DataWindow's column list is passed to w_basic_sort in Tag.
            List<DataWindowColumn> ls_data = ls_dw.dwColumn;
            ObjectHandle ordering = null;
            Form aform = null;
            // w_basic_sort is created by type name through Activator and returns the sort string
            // in Tag. An invalid string is reported, and the method returns false.
            ordering = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_sort");
            aform = (Form)ordering.Unwrap();
            aform.Tag = ls_data;
            DialogResult ret = aform.ShowDialog();
            if (ret != DialogResult.OK)
                return false;
            if (aform.Tag == null)
                return false;
            string ls_str = aform.Tag.ToString();
            if (ls_str != string.Empty)
            {
                try
                {
                    ls_dw.SetSort(aform.Tag.ToString());
                    ls_dw.Sort();
                }
                catch (Exception ex)
                {
                    MsgBox.Show(ex.Message);
                    return false;
                }
            }
            return true;
        }
    }
}
