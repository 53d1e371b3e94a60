/*
 * Builds a report window whose DataWindow layout comes from syntax stored in the database for the
 * module id passed in the window's Tag. A w_report_item instance skips that load and offers
 * layout-editing menu items instead. OnLoad fills is_module_id and as_groupfs. ModifyQueryResult
 * reads as_groupfs to choose the key columns for merging stock and gross-profit figures into
 * dw_temp, then adds a per-day average. RightMenuClicked turns menu items or other senders into
 * actions that edit elements, save or load .dws files, open the custom-report editor or post the
 * report to a remote API, and passes anything unhandled to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;


namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Report window base class. w_basic_custrepo derives from it, and the code tests for the
    /// w_report_item subtype with "is".
    /// </summary>
    public class w_basic_crepo : w_basic_report
    {
        /// <summary>
        /// Module id read from the Tag's "module" entry in OnLoad. It is used in the sys_app and
        /// system_dws lookups and sent as "module" to the custom-report editor. It stays empty in a
        /// w_report_item, because that branch never sets it.
        /// </summary>
        public string is_module_id = string.Empty;
        /// <summary>
        /// Titles of the visible detail columns, joined by commas and wrapped with a leading and
        /// trailing comma. For example, columns titled 门店 and 日期 give ",门店,日期,", so a test such as
        /// IndexOf(",门店,") matches a whole title only. If no column qualifies, the value becomes
        /// ",,"; if building it throws, it stays empty.
        /// </summary>
        public string as_groupfs = string.Empty;

        public w_basic_crepo()
        {
            this.ReplaceFromQueryWindow = "YES";//标记为从查询窗口转换过来,不需要弹出查询窗口
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; O'Neil
        /// becomes O''Neil. A null input yields an empty string. Every module id placed in a query
        /// in this class goes through this method.
        /// </summary>
        private static string SqlText(string as_value)
        {
            return (as_value ?? string.Empty).Replace("'", "''");
        }
        /// <summary>
        /// The order matters: dw_main is set before base.OnLoad so the base load works on
        /// dw_report, and set again afterwards so dw_main ends up pointing at dw_report whatever
        /// the base load did. The syntax, the optional t_organ label, the DSTable and as_groupfs
        /// are then prepared before DataWindowChildLoadInfo runs last.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            string ls_SQL = string.Empty;
            string ls_web_query_window = string.Empty;
            string ls_sql2 = string.Empty;
            g.xdic OpenArgs = null;
            string ls_module = string.Empty;
            int ll_x = 0;
            int ll_y = 0;
            string ls_value = string.Empty;

            dw_main = dw_report;
            base.OnLoad(e);
            dw_main = dw_report;

            // The editor window loads no syntax here. It hides panel1, gets the element-editing
            // menu items that RightMenuClicked handles, and turns off double-click copying.
            if (this is w_report_item)
            {
                panel1.Visible = false;
                dw_report.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出,-,更多操作->删除列/元素&添加新元素&修改元素属性&-&复制所有列名&-&报表另存为文件&从文件加载报表";
                dw_report.OnDoubleClickClipboard = false;//关闭双击剪贴板
            }
            else
            {
                OpenArgs = this.Tag as g.xdic;
                // Without a g.xdic Tag there is no module id, so an error is shown and the window
                // closes, and none of the loading below runs.
                if (OpenArgs == null)
                {
                    MsgBox.ShowError("数据参数不正确!");
                    this.Close();
                }
                else
                {
                    // The two extra menu items, SQL高级检索 and 修改自定义报表, are handled in
                    // RightMenuClicked.
                    dw_report.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出,-,更多操作->SQL高级检索&-&修改自定义报表";
                    ls_module = OpenArgs.GetString("module");
                    is_module_id = ls_module;
                    ls_sql2 = string.Format("select syntax from system_dws where id='{0}'", SqlText(ls_module));
                    //获取定义这份报表的字符串
                    ls_SQL = zg.GetSQLString(ls_sql2);
                    //还找到这个模块在web端所用的查询窗口
                    ls_sql2 = string.Format("select options from sys_app where module='{0}' and type='WINDOW'", SqlText(ls_module));
                    // The sys_app options of the module's WINDOW row are kept in is_query_window
                    // and later forwarded as "query_window" to the custom-report editor.
                    ls_web_query_window = zg.GetSQLString(ls_sql2);
                    this.is_query_window = ls_web_query_window; //web端查询窗口

                    // Redraw stays off while the syntax is applied, t_organ is added and t_date is
                    // relabelled. It is switched back on only after those steps.
                    dw_report.SetRedrawOff();
                    dw_report.CreateDataWindow(ls_SQL);//应用报表字符串

                    // A report with t_date but no t_organ gets a t_organ text object on the same
                    // y, placed 20 units right of t_date's right edge. For example, x=100,
                    // width=400 and y=8 give t_organ x=520 and y=8. A Describe result that is not
                    // numeric leaves its part at 0.
                    if (dw_report.DataWindowObjectExists("t_date") && !dw_report.DataWindowObjectExists("t_organ")) //统计日期显示门店
                    {
                        ls_value = dw_report.Describe("t_date.y");
                        if (base_function.IsNumber(ls_value)) ll_y = int.Parse(ls_value);

                        ls_value = dw_report.Describe("t_date.x");
                        if (base_function.IsNumber(ls_value)) ll_x = int.Parse(ls_value);

                        ls_value = dw_report.Describe("t_date.width");
                        if (base_function.IsNumber(ls_value)) ll_x += int.Parse(ls_value);

                        ll_x += 20;

                        // The text object is created empty in the foreground band with a fixed
                        // height and width. LoadConfig is then called for the new object name.
                        ls_SQL = String.Format("create text(band=foreground alignment='0' text='' border='0' color='128' x='{0}' y='{1}' height='68' width='1426' html.valueishtml='0'  name=t_organ visible='1'  font.face='宋体' font.height='-11' font.weight='400'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", ll_x, ll_y);
                        dw_report.Modify(ls_SQL);//加入
                        dw_report.LoadConfig("t_organ");//加载属性
                    }

                    try
                    {
                        // Any failure while building DSTable from the report SQL is swallowed, and
                        // DSTable keeps its earlier value.
                        DSTable = base_function.gf_get_sqltable(dw_report.is_sql);
                    }
                    catch
                    { }

                    //获取可能需要分组的字段
                    try
                    {
                        // Only detail-band objects of type column with visible='1' count. Their
                        // coltitle, not their name, goes into the list, because ModifyQueryResult
                        // searches it for titles.
                        var vw_v = dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("type") == "column" && row.GetString("visible") == "1");
                        as_groupfs = string.Join(",", vw_v.Select(row => row.GetString("coltitle")));
                        as_groupfs = "," + as_groupfs + ",";
                    }
                    catch
                    { }
                 
                    // The t_date label is overwritten whenever t_date exists, whether or not
                    // t_organ was added above.
                    if (dw_report.DataWindowObjectExists("t_date")) dw_report.Modify("t_date.text='统计日期:'");
                    dw_report.SetRedrawOn();

                    // This runs only after the syntax, t_organ and labels are final, so it sees
                    // the finished report.
                    this.DataWindowChildLoadInfo(null, "dw_report", "", "local", "YES", "no");
                }
            }
        }
        /// <summary>
        /// Walks the control tree recursively from c, or from the form when c is null, and collects
        /// n_dwobject controls into dwctrls without duplicates. An n_dwobject it adds is not
        /// searched further. One that is already in dwctrls falls to the else branch, and its child
        /// controls are walked.
        /// </summary>
        public override void SetDataObject(Control c)
        {
            if (c == null) c = this;
            if (c is n_dwobject && !dwctrls.Contains(c as n_dwobject))
            {
                dwctrls.Add(c as n_dwobject);
            }
            else if (c != null && c.Controls.Count > 0)
            {
                foreach (Control iv_c in c.Controls)
                {
                    SetDataObject(iv_c);
                }
            }
        }
        /// <summary>
        /// Picks the query path from the length of the report's SELECT text. Text longer than 100
        /// characters goes to the base implementation, and shorter text goes to GetQueryJson. If
        /// Describe throws, the text stays empty and GetQueryJson is used.
        /// </summary>
        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            string ls_statment = string.Empty;
            try
            {
                ls_statment = dw_report.Describe("DataWindow.Table.Select");
            }
            catch
            {
            }
            if (ls_statment.Length > 100) //查询语句如果太长
            {
                return base.GetQueryResult(zg1, qs, as_curentid);
            }
            else
            {
                return GetQueryJson(zg1, qs, as_curentid);
            }
        }
        /// <summary>
        /// Every sender is reduced to a menu text in ls_value. A ToolStripMenuItem's Tag may carry
        /// an object[] holding the DataWindow at index 0 and the ObjectAtPointer at index 1, or
        /// just the DataWindow. An ObjectAtPointer sender is accepted only in w_report_item and
        /// means edit element properties. A g.xdic sender supplies ClickedObject and means edit a
        /// computed column. Any other sender returns without reaching the base class.
        /// </summary>
        public override void RightMenuClicked(Object sender, System.EventArgs e)
        {
            string ls_value = string.Empty;
            g.xdic an_arg = new g.xdic();
            Sybase.DataWindow.ObjectAtPointer li_ObjectAt = new Sybase.DataWindow.ObjectAtPointer();
            n_dwobject dw_1 = null;

            string ls_colName = string.Empty;
            string ls_file = string.Empty;
            string ls_SQL = string.Empty;
            string ls_sql = string.Empty;
            string ls_obj = string.Empty;
            string url = string.Empty;
            string ls_restult = string.Empty;
            w_label_set openw = null;
            string ls_colExpr = string.Empty;
            string ls_align = string.Empty;
            string ls_Total = string.Empty;
            string ls_title = string.Empty;
            string ls_coltypes = string.Empty;

            int ll_align = 0;
            int ll_width = 0;
            int ll_x = 0;
            List<string> ls_change_property = new List<string>();
            SaveFileDialog sfd = null;
            OpenFileDialog ofd = null;

            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem ctool = sender as ToolStripMenuItem;
                ls_value = ctool.Text;
                if (ctool.Tag is object[])
                {
                    object[] ojs = ctool.Tag as object[];
                    dw_1 = ojs[0] as n_dwobject;
                    li_ObjectAt = (Sybase.DataWindow.ObjectAtPointer)ojs[1];
                }
                else if (ctool.Tag is n_dwobject)
                {
                    dw_1 = ctool.Tag as n_dwobject;
                }
            }
            else if (sender is string)
            {
                ls_value = sender as string;
            }
            else if (sender is Sybase.DataWindow.ObjectAtPointer)
            {
                if (!(this is w_report_item)) return;
                li_ObjectAt = (Sybase.DataWindow.ObjectAtPointer)sender;
                ls_value = "修改元素属性";
            }
            else if (sender is g.xdic)
            {
                ls_colName = (sender as g.xdic).GetString("ClickedObject");
                ls_value = "修改计算列";
            }
            else
            {
                return;
            }

            switch (ls_value)
            {
                // The w_label_set dialog returns the new element as a g.xdic in its Tag, which is
                // passed to CreateDataWindowColumn. Child info is then reloaded and the report
                // rebuilt. Cancel or an empty Tag leaves the report as it was.
                case "添加新元素":
                    openw = new w_label_set();
                    openw.is_LibraryList = is_LibraryList;
                    openw.OperationType = "添加列";
                    openw.ObjectList = dw_report.ObjectList;
                    if (openw.ShowDialog() != DialogResult.OK) return;
                    an_arg = openw.Tag as g.xdic;
                    if (an_arg == null) return;

                    this.CreateDataWindowColumn(dw_report, new List<g.xdic> { an_arg }, true);
                    DataWindowChildLoadInfo(null, "dw_report", "", "local", "YES", "no");
                    dw_report.CreateDataWindow(null);
                    return;
                case "修改计算列":
                case "修改元素属性":
                    // The name comes from the object under the pointer when editing properties, or
                    // from ClickedObject otherwise. If the click hit the DataWindow itself, dw_1's
                    // current column is used when its name is longer than one character. After
                    // that, dw_1 is always dw_report, whatever the sender carried.
                    ls_colName = ls_value == "修改元素属性" ? li_ObjectAt.Gob.Name : ls_colName;
                    if (ls_colName.ToLower() == "datawindow" && dw_1 != null && dw_1.is_CurrentColumn.Length > 1)
                    {
                        ls_colName = dw_1.is_CurrentColumn;
                    }
                    if (ls_colName == string.Empty) return;
                    dw_1 = dw_report;
                    an_arg = new g.xdic() { { "name", ls_colName } };
                    ls_title = ls_colName;
                    // A column's header is looked up as the text object named <col>_t; column
                    // amount uses amount_t. If that object is missing or its text is empty, the
                    // column name is the title. For a text object, its own text becomes the title
                    // instead.
                    ls_coltypes = ls_colName + "_t";

                    if (dw_1.DataWindowObjectExists(ls_coltypes))
                    {
                        ls_title = dw_1.Describe(ls_coltypes + ".text");
                    }
                    if (ls_title == string.Empty) ls_title = ls_colName;
                    try
                    {
                        // ls_Total holds the object type, or "object" if reading it fails.
                        // ls_coltypes is then reused to hold the column's data type.
                        ls_Total = dw_1.GetProperty(ls_colName, "type");
                    }
                    catch
                    {
                        ls_Total = "object";
                    }
                    try
                    {
                        ls_coltypes = dw_1.Describe(ls_colName + ".coltype");
                    }
                    catch
                    {
                        ls_coltypes = string.Empty;
                    }

                    if (ls_title == ls_colName && ls_Total == "text")//文本
                    {
                        try
                        {
                            ls_title = dw_1.Describe(ls_colName + ".text");
                        }
                        catch
                        {
                        }
                    }

                    // The dialog is prefilled with the current properties. align is copied to
                    // alignment and font to font_face. The minus sign is stripped from
                    // font.height, so "-12" becomes "12". total is set to 1 when a compute_<col>
                    // summary already exists.
                    an_arg["title"] = ls_title;
                    an_arg["coltype"] = dw_1.GetProperty(ls_colName, "type");
                    an_arg["expression"] = ls_Total == "compute" ? dw_1.GetProperty(ls_colName, "expression") : string.Empty;
                    an_arg["datatype"] = ls_coltypes;
                    an_arg["align"] = dw_1.GetProperty(ls_colName, "alignment");
                    an_arg["alignment"] = an_arg["align"];

                    an_arg["format"] = dw_1.GetProperty(ls_colName, "format");
                    an_arg["font"] = dw_1.GetProperty(ls_colName, "font.face");
                    an_arg["font_face"] = an_arg["font"];
                    an_arg["fontsize"] = dw_1.GetProperty(ls_colName, "font.height").Replace("-", "");
                    an_arg["font.weight"] = dw_1.GetProperty(ls_colName, "font.weight");
                    an_arg["dddw"] = dw_1.GetProperty(ls_colName, "");
                    an_arg["remark"] = "";
                    if (dw_1.DataWindowObjectExists("compute_" + ls_colName)) an_arg["total"] = 1;

                    openw = new w_label_set();
                    openw.is_LibraryList = is_LibraryList;
                    openw.OperationType = "修改列";
                    openw.Tag = an_arg;
                    if (openw.ShowDialog() != DialogResult.OK) return;
                    an_arg = openw.Tag as g.xdic;
                    if (an_arg == null) return;

                    dw_1.SetRedrawOff();

                    // For compute and column objects, total 0 destroys an existing compute_<col>.
                    // Total 1 creates a summary-band sum at the column's x and width, but only
                    // when no summary exists and the data type contains number or decimal.
                    if (an_arg.GetString("coltype") == "compute" || an_arg.GetString("coltype") == "column")
                    {
                        if (an_arg.GetInt32("total") == 0 && dw_1.DataWindowObjectExists("compute_" + ls_colName)) //取消统计
                        {
                            ls_SQL = string.Format("destroy compute_{0}", ls_colName, ls_align);
                            dw_1.Modify(ls_SQL);
                        }
                        else if (an_arg.GetInt32("total") == 1 && !dw_1.DataWindowObjectExists("compute_" + ls_colName)) //加入统计
                        {
                            // int.Parse throws on a width or x that is not numeric. No handler is
                            // around it here.
                            ls_align = dw_1.Describe(ls_colName + ".width");
                            ll_width = int.Parse(ls_align);

                            ls_align = dw_1.Describe(ls_colName + ".x");
                            ll_x = int.Parse(ls_align);

                            if (ls_coltypes.IndexOf("number") >= 0 || ls_coltypes.IndexOf("decimal") >= 0)
                            {
                                ls_SQL = string.Format("create compute(band=summary alignment='{1}' expression='sum({4} for all)'enabled='0' border='0' color='33554432' x='{2}' y='4' height='64' width='{3}' format='{10}' html.valueishtml='0'  name=compute_{4} visible='1'  font.face='{6}' font.height='-{7}' font.weight='{8}'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='1073741824' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",
                                        0, 0, ll_x, ll_width, ls_colName, ls_title, an_arg.GetString("fornt"), an_arg.GetInt32("fontsize"), an_arg.GetInt32("jc"), "expression", ls_colExpr);
                                dw_1.Modify(ls_SQL);
                            }
                        }
                        dw_1.CreateDataWindow(null);//注意这里已经重新刷新了报表,下面的修改都应针对这份新的报表进行
                    }

                    // Font face, weight, size, format, visibility and alignment are collected into
                    // ls_change_property so each can later be applied to both the element and its
                    // compute_<col> summary. Title, expression and dddw are applied at once, to
                    // the element only.
                    ls_align = an_arg.GetString("font");
                    if (ls_align != string.Empty)
                    {
                        ls_SQL = string.Format("{0}.font.face='{1}'", ls_colName, ls_align);
                        ls_change_property.Add(ls_SQL);
                    }

                    // A jc of "1" gives weight 700, and anything else, including a missing key,
                    // gives 400. Weight is therefore written on every edit.
                    ls_align = an_arg.GetString("jc");
                    if (ls_align == "1")
                    {
                        ls_SQL = string.Format("{0}.font.weight=700", ls_colName);
                    }
                    else
                    {
                        ls_SQL = string.Format("{0}.font.weight=400", ls_colName);
                    }
                    ls_change_property.Add(ls_SQL);

                    // A numeric size is written back as a negative height: 12 becomes
                    // font.height=-12, the reverse of the sign strip done when prefilling.
                    ls_align = an_arg.GetString("fontsize");
                    if (base_function.IsNumber(ls_align))
                    {
                        ls_SQL = string.Format("{0}.font.height=-{1}", ls_colName, ls_align);
                        ls_change_property.Add(ls_SQL);
                    }

                    ls_align = an_arg.GetString("format");//4
                    if (ls_align != string.Empty)
                    {
                        ls_SQL = string.Format("{0}.format='{1}'", ls_colName, ls_align);
                        ls_change_property.Add(ls_SQL);
                    }

                    // Only "0" or "1" changes visibility. Any other or missing value leaves it
                    // untouched.
                    ls_align = an_arg.GetString("visible");//5
                    if (ls_align == "0" || ls_align == "1")
                    {
                        ls_SQL = string.Format("{0}.visible={1}", ls_colName, ls_align);
                        ls_change_property.Add(ls_SQL);
                    }

                    ls_align = an_arg.GetString("title");//1
                    if (ls_align != string.Empty && dw_1.DataWindowObjectExists(ls_colName + "_t"))
                    {
                        ls_SQL = string.Format("{0}_t.text='{1}'", ls_colName, ls_align);
                        dw_1.Modify(ls_SQL);
                    }

                    // Alignment is applied only when the key is present and its integer value is
                    // not negative.
                    ll_align = an_arg.GetInt32("align");
                    if (ll_align >= 0 && an_arg.ContainsKey("align"))
                    {
                        ls_SQL = string.Format("{0}.alignment='{1}'", ls_colName, ll_align);
                        ls_change_property.Add(ls_SQL);
                    }



                    // A non-empty expression sets a compute's expression or a text object's text.
                    // It is ignored for columns.
                    ls_align = an_arg.GetString("expression");
                    if (an_arg.GetString("coltype") == "compute" && ls_align != string.Empty)
                    {
                        ls_SQL = string.Format("{0}.expression='{1}'", ls_colName, ls_align);
                        dw_1.Modify(ls_SQL);
                    }
                    else if (an_arg.GetString("coltype") == "text" && ls_align != string.Empty)
                    {
                        ls_SQL = string.Format("{0}.text='{1}'", ls_colName, ls_align);
                        dw_1.Modify(ls_SQL);
                    }

                    // A column given a dddw name gets a drop-down that shows "name", stores
                    // "code", retrieves automatically and allows editing.
                    if (an_arg.GetString("coltype") == "column" && an_arg.GetString("dddw") != string.Empty)
                    {//注意数值型的列存储下来就不是文字型的了
                        dw_1.Modify(string.Format("{0}.dddw.name='{1}'", ls_colName, an_arg.GetString("dddw")));
                        dw_1.Modify(string.Format("{0}.dddw.displaycolumn=name", ls_colName));
                        dw_1.Modify(string.Format("{0}.dddw.datacolumn=code", ls_colName));
                        dw_1.Modify(string.Format("{0}.dddw.AutoRetrieve=yes", ls_colName));
                        dw_1.Modify(string.Format("{0}.dddw.allowedit=yes", ls_colName));
                    }
                    //属性一般都不会出错,有错也没关系,所以不用检测了

                    foreach (string as_v in ls_change_property)
                    {
                        dw_1.Modify(as_v);
                        if (dw_1.DataWindowObjectExists("compute_" + ls_colName))
                        {
                            ls_SQL = as_v.Replace(ls_colName + ".", "compute_" + ls_colName + ".");
                            dw_1.Modify(ls_SQL);
                        }
                    }
                    dw_1.SetRedrawOn();

                    return;
                case "删除列/元素":
                    #region 删除
                    // Deleting needs the DataWindow from the menu item's Tag. It destroys dw_1's
                    // current object and refuses the DataWindow itself. Errors from destroy are
                    // ignored, and the report is rebuilt afterwards.
                    if (dw_1 == null) return;//如果是w_report_item

                    ls_colName = dw_1.CurrentObject;
                    if (ls_colName == string.Empty) return;
                    if (ls_colName.ToLower() == "datawindow") return;
                    ls_SQL = "destroy " + ls_colName;

                    dw_1.SetRedrawOff();
                    try
                    {
                        dw_1.Modify(ls_SQL);
                    }
                    catch
                    {
                    }
                    dw_1.SetRedrawOn();
                    dw_1.CreateDataWindow(null);//注意这里已经重新刷新了报表,下面的修改都应针对这份新的报表进行
                    #endregion
                    return;
                case "修改自定义报表":
                    #region 把当前报表通过OpenChildWindow发送到自定义报表上
                    // Only the 超级用户 user type may do this. When the window's Tag is a g.xdic, that
                    // same object receives the module, the current syntax and query_window. It is
                    // then handed to w_report_item, and this window closes.
                    if (UserType != "超级用户")
                    {
                        MsgBox.Show("仅超级用户允许进行本项操作!");
                        return;
                    }
                    an_arg = this.Tag as g.xdic;
                    if (an_arg == null)
                    {
                        an_arg = new g.xdic();
                        an_arg["name"] = this.Text;
                    }
                    an_arg["module"] = is_module_id;
                    an_arg["syntax"] = dw_report.Describe("DataWindow.Syntax");
                    an_arg["query_window"] = this.is_query_window;
                    OpenChildWindow("w_report_item", "M", "自定义报表", "", an_arg);
                    Close();
                    #endregion
                    return;
                case "报表另存为文件":
                    #region 把当前报表另存为到硬盘上
                    sfd = new SaveFileDialog();
                    // Program.CurrentDirectory is the starting folder when it is non-empty and
                    // exists; otherwise the desktop is used.
                    if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                    {
                        sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        sfd.InitialDirectory = Program.CurrentDirectory;
                    }
                    sfd.Filter = "自定义报表格式(*.dws)|*.dws";
                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {
                        ls_file = sfd.FileName;
                        if (ls_file == string.Empty) return;
                    }
                    else
                    {
                        return;
                    }
                    // An existing file is deleted first. If deletion fails, an error is shown and
                    // nothing is written. The syntax is then written with Encoding.Default.
                    if (File.Exists(ls_file))
                    {
                        try
                        {
                            File.Delete(ls_file);//尝试删除文件
                        }
                        catch
                        {
                            MsgBox.ShowError("文件已存在,且正在使用中!");
                            return;
                        }
                    }
                    ls_SQL = dw_report.Describe("DataWindow.Syntax");
                    File.WriteAllText(ls_file, ls_SQL, Encoding.Default);
                    #endregion
                    return;
                case "从文件加载报表":
                    #region 文件中加载报表
                    ofd = new OpenFileDialog();
                    if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                    {
                        // When Program.CurrentDirectory is unusable, the dialog opens in the
                        // dw_price_label folder under the application path.
                        ofd.InitialDirectory = Jalmevik.NoName.ApplicationPath + "\\dw_price_label";
                    }
                    else
                    {
                        ofd.InitialDirectory = Program.CurrentDirectory;
                    }
                    ofd.Filter = "自定义报表格式(*.dws)|*.dws";
                    if (ofd.ShowDialog(this) != DialogResult.OK) return;
                    ls_file = ofd.FileName;
                    if (ls_file == string.Empty) return;
                    if (!File.Exists(ls_file)) return;

                    // The file is read with base_function.ReadAllFormatText. Empty content shows
                    // an error and leaves the report unchanged.
                    ls_SQL = base_function.ReadAllFormatText(ls_file);
                    if (ls_SQL == string.Empty)
                    {
                        MsgBox.ShowError("自定义报表格式无内容!");
                        return;
                    }

                    dw_report.SetRedrawOff();

                    try
                    {
                        // Any exception from assigning DataWindowObject is ignored, so loading
                        // continues to CreateDataWindow with the file's syntax.
                        dw_report.DataWindowObject = "aaaa";
                    }
                    catch
                    {
                    }
                    dw_report.CreateDataWindow(ls_SQL);
                    this.DataWindowChildLoadInfo(null, "dw_report", "", "local", "YES", "no");
                    dw_report.SetRedrawOn();
                    #endregion
                    return;
                case "复制所有列名":
                    // Copies the name of every detail column, hidden ones included, unlike
                    // as_groupfs, which keeps visible coltitles.
                    ls_align = string.Join(",", dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("type") == "column")
                        .Select(row => row.GetString("name")));
                    Clipboard.SetText(ls_align);
                    return;
                case "SQL高级检索":
                    // Runs only when SYS.corpid equals this fixed id and the local computer name
                    // appears, case-insensitively, within DevelopmentComputer. Otherwise break
                    // passes the item to the base handler.
                    if (SYS.corpid == "500936" && (base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower()) >= 0))
                    {
                        #region SQL高级检索
                        w_basic_text openw1 = new w_basic_text();
                        openw1.is_corpid = SYS.corpid;
                        openw1.is_LibraryList = is_LibraryList;
                        openw1.zg = zg;
                        DialogResult naw = openw1.ShowDialog();
                        if (naw != DialogResult.OK) return;
                        ls_sql = openw1.Tag as string;
                        // The dialog's Tag must be a numeric string of exactly six characters,
                        // which is sent as customer_id.
                        if (ls_sql.Length != 6) return;
                        if (!base_function.IsNumber(ls_sql)) return;

                        // The first sys_app row for the module and the first 正常 system_dws row of
                        // type 自定义报表 are both required. If either is missing, the method returns
                        // silently.
                        ls_obj = string.Format("select * from sys_app where module='{0}' limit 1", SqlText(is_module_id));
                        List<g.xdic> sys_apps = zg.GetSQLJSon(ls_obj) as List<g.xdic>;
                        if (sys_apps == null || sys_apps.Count <= 0) return;

                        g.xdic json_arg = new g.xdic() { 
                            {"corpid",SYS.corpid},
                            {"organ_code",        SYS.organ_code},
                            {"customer_id",       ls_sql },
                            {"sys_app",sys_apps },  
                            {"ApplicationName", Jalmevik.NoName.ModuleFileName},
                            {"func", "ModifyCustomerReport"},  
                        };

                        ls_obj = string.Format("select * from system_dws where id='{0}' and bill_type='自定义报表' and state='正常' limit 1", SqlText(is_module_id));
                        sys_apps = zg.GetSQLJSon(ls_obj) as List<g.xdic>;
                        if (sys_apps == null || sys_apps.Count <= 0) return;
                        json_arg["system_dws"] = sys_apps;
 
                        // The request is signed with ForestJson.GenerateSign using the configured
                        // AppSecrect value, then POSTed as JSON to the API host. A thrown error
                        // shows its message and stops.
                        ForestJson.GenerateSign(json_arg, Program.GetSystemConfig("AppSecrect", "message", ""));
                        url = Jalmevik.ServerInfo.ApiHost + "/lion/?Action=ModifyCustomerReport";

                        try
                        {
                            ls_restult = n_httpobject.GetWebMethodResult(url, "POST", null, g.xjson.to_string(json_arg));
                        }
                        catch (Exception ex)
                        {
                            MsgBox.ShowError(ex.Message);
                            return;
                        }
                        // An unparsable reply or a ReturnCode other than "OK" shows the reply's
                        // Message, which is null when parsing failed.
                        json_arg = g.xjson.to_object(ls_restult) as g.xdic;

                        if (json_arg == null || json_arg.GetString("ReturnCode") != "OK")
                        {
                            MsgBox.ShowError(json_arg?.GetString("Message"));
                            return;
                        }
                        MsgBox.Show("用户自定义报表保存成功!");
                        #endregion
                        return;
                    }
                    break;
                default:
                    break;
            }
            // Reached by unhandled items and by SQL高级检索 when its gate fails. Every handled case
            // returns before this line.
            base.RightMenuClicked(sender, e);
        }
        /// <summary>
        /// Builds the match-key list ls_updatecol from as_groupfs. Later checks overwrite
        /// ls_remark, and 商品编号 clears it. For example, ",门店,类别,商品编号," gives "organ,sort,code," with
        /// an empty ls_remark, so the gross-profit step is skipped. The stock lookup uses a plain
        /// substring test for 存货 or 库存, without comma delimiters.
        /// </summary>
        public override string ModifyQueryResult(IForestConnection zg1, Object obj)
        {
            string ls_value = string.Empty;
            string ls_updatecol = string.Empty;
            string ls_remark = string.Empty;
            bool is_change = false;
            List<g.xdic> vw_q = null;
            string ls_var1 = string.Empty;
            string ls_var2 = string.Empty;
            long ll_day = 1;

            if (as_groupfs.IndexOf("存货") >= 0 || as_groupfs.IndexOf("库存") >= 0) vw_q = GetCurStockInfo(jquery, as_groupfs);//取当前库存

            if (as_groupfs.IndexOf(",门店,") >= 0)
            {
                ls_updatecol += "organ,";
                ls_remark = "门店";
            }
            if (as_groupfs.IndexOf(",部门,") >= 0)
            {
                ls_updatecol += "depart,";
                ls_remark = "部门";
            }
            if (as_groupfs.IndexOf(",供应商,") >= 0 || as_groupfs.IndexOf(",厂商,") >= 0)
            {
                ls_updatecol += "provider,";
                ls_remark = "供应商";
            }
            if (as_groupfs.IndexOf(",批次,") >= 0) ls_updatecol += "acceptid,";
            if (as_groupfs.IndexOf(",类别,") >= 0)
            {
                ls_updatecol += "sort,";
                ls_remark = "类别";
            }

            if (as_groupfs.IndexOf(",日期,") >= 0) ls_updatecol += "busdate,";
            if (as_groupfs.IndexOf(",商品编号,") >= 0)
            {
                ls_updatecol += "code,";
                ls_remark = "";
            }

            try
            {
                dw_temp.SetRedrawOff();
                // Stock figures are merged into dw_temp only when rows came back and dw_temp is
                // valid with an object loaded. stock_amou, stock_cost and stock_price are matched
                // on the ls_updatecol keys.
                if (vw_q != null && vw_q.Count > 0 && dw_temp.IsValid && dw_temp.DataWindowObject != string.Empty)
                {
                    dw_temp.UpdateFromJson(vw_q, ls_updatecol, "stock_amou,stock_cost,stock_price", "", 0, 0);
                    is_change = true;
                }

                // Gross profit is merged only when comer or compute_14 is visible and ls_remark
                // names a grouping level. It fills comer and comer_rate.
                if (dw_temp.IsValid && dw_temp.DataWindowObject != string.Empty && (dw_temp.Describe("comer.visible") == "1" || dw_temp.Describe("compute_14.visible") == "1") && ls_remark.Length > 1)
                {
                    int hc = 0;
                    vw_q = GetCommerInfo(jquery, ls_remark, as_groupfs, hc);//取毛利
                    is_change = true;

                    if (as_groupfs.IndexOf(",日期,") > 0) ls_updatecol += "busdate,";
                    if (as_groupfs.IndexOf(",类别,") > 0) ls_updatecol += "sort,";
                    dw_temp.UpdateFromJson(vw_q, ls_updatecol, "comer,comer_rate", "", 0, 0);
                }

                // An unreadable start date falls back to 2000-01-01, and an unreadable end date
                // falls back to today. The day count is the difference plus one, and never less
                // than 1. For example, the 1st to the 10th gives 9+1=10 days, so sum_price 1234.5
                // gives sum_day 123.45, rounded to three decimals.
                if (jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate"))
                {
                    //获取日期份数
                    if (jquery["startdate"] != null && (jquery["startdate"] is DateTime || base_function.IsDateTime(jquery.GetString("startdate")))) ls_var1 = jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"); else ls_var1 = "2000-01-01";
                    if (jquery["enddate"] != null && (jquery["enddate"] is DateTime || base_function.IsDateTime(jquery.GetString("enddate")))) ls_var2 = jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"); else ls_var2 = DateTime.Now.ToString("yyyy-MM-dd");

                    DateTime dt1 = Convert.ToDateTime(ls_var1);
                    DateTime dt2 = Convert.ToDateTime(ls_var2);
                    ll_day = (dt2 - dt1).Days;
                    if (ll_day < 0) ll_day = 0;
                    ll_day++;
                    //按份数求日均销售额
                    for (int i = 1; i <= dw_temp.RowCount; i++)
                    {
                        dw_temp.SetItemDouble(i, "sum_day", Math.Round(dw_temp.GetItemDouble(i, "sum_price") / ll_day, 3));
                    }
                }

                // obj is replaced with dw_temp's data only when a stock or profit merge ran.
                // Otherwise the caller's obj reaches the base unchanged.
                if (is_change)
                {
                    ls_value = dw_temp.Describe("DataWindow.Data");
                    obj = ls_value;
                }

            }
            catch (Exception e1)
            {
                // Errors are only written to the console. Redraw is restored in finally, and the
                // base ModifyQueryResult is still called.
                Console.WriteLine(e1.Message);
            }
            finally
            {
                dw_temp.SetRedrawOn();
            }
            ls_value = base.ModifyQueryResult(zg1, obj);
            return ls_value;
        }
    }
}
