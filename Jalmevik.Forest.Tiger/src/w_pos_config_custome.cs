/*
 * Builds a settings form when the form loads, by rewriting the syntax of a DataWindow so that each
 * active row of sys_config, read in sort order, becomes a new column with a label and an input
 * control stacked down the detail band. OnLoad splits the loaded syntax just after its last column
 * definition, splices the generated columns in there and recreates the DataWindow. It then adds
 * the controls with Modify and inserts one row to hold the values. Dropdown-style rows take their
 * child DataWindow settings from a JSON value. Child data is loaded first with "local" on the
 * calling thread and again with "server" on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;

using g;

namespace Jalmevik.Forest.Tiger
{
    class w_pos_config_custome : w_basic_zgreport
    {
        #region  构造函数和属性

        public w_pos_config_custome()
        {
        }

        #endregion

        #region  事件处理

        /// <summary>
        /// Loads dw_posetup as the base DataWindow; OnLoad later reads and rebuilds its syntax, so
        /// this object supplies the header and the existing columns that surround the generated
        /// ones.
        /// </summary>
        public override void ue_initializtion()
        {
            string syntax = string.Empty;
            string pageName = string.Empty;
            base.ue_initializtion();

            dw_report.DataWindowObject = "dw_posetup";

        }

        protected override void OnLoad(EventArgs e)
        {
            string syntax = string.Empty;
            int syn = 0;
            int col = 0;
            int colpos = 0;

            string syn1 = string.Empty;
            string syn2 = string.Empty;
            // ypos is the y coordinate of the next label and control pair, and ids is the column
            // id and tab order given to the next generated control.
            int ypos = 200;
            string columns = string.Empty;
            string cols = string.Empty;

            int ids = 2;

            String mothead = string.Empty;
            string url = string.Empty;
            g.xdic nobj = new xdic();

            string f = string.Empty;
            string d = string.Empty;

            base.OnLoad(e);
            panel1.Visible = false;
            dw_report.Top = 5;

            //基本语法信息
            syntax = dw_report.Describe("DataWindow.Syntax");
            syn = syntax.IndexOf("column=(");
            syn1 = syntax.Substring(0, syn);
            // The loop leaves col at the start of the last "column=(" in the syntax, because
            // IndexOf returns -1 once no later match exists.
            while (syn > 0)
            {
                col = syn;
                syn = syntax.IndexOf("column=(", syn + 1);
            }

            // Splitting at the line break after the last column definition puts the new columns
            // after all existing ones: syn1 keeps everything through that line and syn2 starts
            // right after its CRLF.
            colpos = syntax.IndexOf("\r\n", col);
            syn1 = syntax.Substring(0, colpos);
            syn2 = syntax.Substring(colpos + 2);

            mothead = string.Format("select code,title,style,message as value,defvalue from sys_config where state='正常' order by sort asc");
            List<xdic> list = zg.GetSQLJSon(mothead) as List<xdic>;

            foreach (xdic item in list)
            {
                // Rows with an empty code are skipped before ids and ypos advance, so they leave
                // no gap in column ids or in the layout.
                if (ForestJson.GetItem(item, "code") == string.Empty) continue;
                // Each column is char(500), with code as both name and dbname and defvalue as its
                // initial value, appended in the same order as the controls so the ids line up.
                columns += string.Format("column=(type=char(500) updatewhereclause=no name={0} dbname=\"{0}\"  initial=\"{1}\"  )\r\n", ForestJson.GetItem(item, "code"), ForestJson.GetItem(item, "defvalue"));
                cols += string.Format("create text(band=detail alignment='1' text='{1}:' border='0' color='33554432' x='100' y='{2}' height='68' width='311' html.valueishtml='0'  name={0}_t visible='1'  font.face='宋体' font.height='-11' font.weight='400'  font.family='0' font.pitch='2' font.charset='134' background.mode='1' background.color='536870912' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )\r\n", ForestJson.GetItem(item, "code"), ForestJson.GetItem(item, "title"), ypos);
                switch (ForestJson.GetItem(item, "style"))
                {
                    // For dropdown styles the value field holds JSON whose dddw.name,
                    // dddw.displaycolumn and dddw.datacolumn configure the child DataWindow; an
                    // empty data or display column falls back to code or name.
                    case "dddw":
                    case "d_dddw":
                        f = ForestJson.GetItem(item, "value");
                        nobj = xjson.to_object(f) as xdic;
                        d = ForestJson.GetItem(nobj, "dddw.datacolumn");
                        string c = ForestJson.GetItem(nobj, "dddw.displaycolumn");
                        if (d == string.Empty) d = "code";
                        if (c == string.Empty) c = "name";

                        cols += string.Format("create column(band=detail id={1} alignment='0' tabsequence={1} border='5' color='33554432' x='444' y='{2}' height='72' width='498' format='[general]' html.valueishtml='0'  name={0} visible='1' dddw.name={3} dddw.displaycolumn={4} dddw.datacolumn={5} dddw.percentwidth=0 dddw.lines=0 dddw.limit=0 dddw.allowedit=yes dddw.useasborder=no dddw.case=any  font.face='宋体' font.height='-11' font.weight='400'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )\r\n", ForestJson.GetItem(item, "code"), ids, ypos, ForestJson.GetItem(nobj, "dddw.name"), c, d);

                        break;
                    default:
                        cols += string.Format("create column(band=detail id={1} alignment='0' tabsequence={1} border='5' color='33554432' x='444' y='{2}' height='72' width='498' format='[general]' html.valueishtml='0'  name={0} visible='1' edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes edit.autohscroll=yes  font.face='宋体' font.height='-11' font.weight='400'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )\r\n", ForestJson.GetItem(item, "code"), ids, ypos);
                        break;
                }
                // For example, the first item gets id 2 at y=200, the second id 3 at y=380 and the
                // third id 4 at y=560; tab order follows the id.
                ids++;
                ypos += 180;
            }

            syntax = syn1 + "\r\n" + columns + syn2;
            // Create must run before Modify, because the controls in cols refer to columns that
            // exist only in the rebuilt syntax; InsertRow then adds the single row that the form
            // edits, starting from the initial values.
            this.dw_report.Create(syntax);
            this.dw_report.Modify(cols);
            dw_report.InsertRow(0);
            dw_report.Modify("DataWindow.Readonly='no'");
            // With three items ypos ends at 740, so the band is 840 tall, leaving room below the
            // last control at y=560.
            dw_report.Modify("DataWindow.Detail.Height=" + (ypos + 100).ToString());

            DataWindowChildLoadInfo("local");
            // The background thread repeats the load with "server" without blocking the form;
            // IsBackground keeps it from holding the process open, and ThList keeps a reference to
            // it.
            Thread thSave = new Thread(DataWindowChildLoadInfo);
            // 设置为后台线程
            thSave.IsBackground = true;
            thSave.Start("server");
            ThList.Add(thSave);
        }

        /// <summary>
        /// Reports success without writing anything.
        /// </summary>
        public override bool ue_save()
        {
            return true;
        }

        public override bool ue_refresh()
        {

            // A false from the base refresh is passed straight through; otherwise the result is
            // true.
            if (!base.ue_refresh()) return false;

            return true;
        }

        #endregion
    }
}
