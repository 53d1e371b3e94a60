/*
 * A modal form for designing print layouts from three DataWindows, which it shows read-only.
 * ue_initializtion reads their object names and an optional template path from the dictionary
 * passed in Tag. The "预览效果" button gathers the layout configs of dw_1, dw_2 and dw_3. If needed it
 * asks for a style name to build a temporary .frx path, then writes a FastReport template and
 * prints or previews it for dw_1's current id. The right-menu "删除" action hides the focused object
 * by setting visible=0; it removes nothing from the DataWindow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_basic_designer : w_basic_bill
    {
        /// <summary>
        /// Path of the FastReport template. It is empty until Tag supplies it or the user names a
        /// style, and after that the same file is reused on each preview.
        /// </summary>
        public string tFile = string.Empty;

        public w_basic_designer()
        {
            // A splitter distance of 0 collapses the left panel, leaving the DataWindows on the
            // right in full view.
            splitContainer1.SplitterDistance = 0;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

            dw_1.RightMenu = "复制,删除";
            dw_1.RightMoreMenu = null;
            dw_1.OutOfRightMenu = "%";

            dw_2.RightMenu = "复制,删除";
            dw_2.RightMoreMenu = null;
            dw_2.OutOfRightMenu = "%";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The "预览效果" button panel is laid over the right panel at a fixed spot, 7 pixels
            // shorter than created.
            Panel p = CreateHButtonPanel("预览效果",3,0);

            splitContainer1.Panel2.Controls.Add(p);

            p.BringToFront();
            p.Location = new System.Drawing.Point(10, 28);
            p.Height = p.Height - 7;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Both DataWindows are read-only, so only the right-menu actions act on the layout.
            dw_1.ReadOnly = "yes";
            dw_2.ReadOnly = "yes";

            ue_resize();
        }

        public override void ue_initializtion()
        {
            g.xdic args = null;
            base.ue_initializtion();

            args = this.Tag as g.xdic;

            // Tag must hold the dictionary of DataWindow object names; the "as string" casts yield
            // null for a missing key.
            dw_1.DataWindowObject = args["dw_1.DataWindowObject"] as string;
            dw_2.DataWindowObject = args["dw_2.DataWindowObject"] as string;
            dw_3.DataWindowObject = args["dw_3.DataWindowObject"] as string;
            dw_tree.DataWindowObject = args["dw_tree.DataWindowObject"] as string;

            this.tFile = args.GetString("tFile");
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_act = string.Empty;
            n_dwobject p = null;
            string ls_modify = string.Empty;
            string ls_id = string.Empty;
            bool lb_print = false;

            string as_error = string.Empty;

            // The action name comes from a string sender, a button's text, a menu item's text or
            // an n_dwobject's Tag. A menu item can also carry its DataWindow in Tag, either
            // directly or as the first element of an object array.
            if (sender is string)
            {
                ls_act = sender as string;
            }
            else if (sender is System.Windows.Forms.Button)
            {
                ls_act = (sender as System.Windows.Forms.Button).Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                ls_act = (sender as ToolStripMenuItem).Text;

                if ((sender as ToolStripMenuItem).Tag is object[])
                {
                    p = ((sender as ToolStripMenuItem).Tag as object[])[0] as n_dwobject;
                }
                else if ((sender as ToolStripMenuItem).Tag is n_dwobject)
                {
                    p = (sender as ToolStripMenuItem).Tag as n_dwobject;
                }
            }
            else if (sender is n_dwobject)
            {
                p = (sender as n_dwobject);

                ls_act = p.Tag as string;
            }

            switch (ls_act)
            {
                case "预览效果":
                    {
                        List<g.xdic> configs = dw_1.LoadConfig("ALL");

                        List<g.xdic> configs2 = dw_2.LoadConfig("ALL");

                        // Summary-band columns and computed fields of dw_2 are appended to dw_1's
                        // list, so the template gets totals along with the header fields.
                        foreach (g.xdic p2 in configs2)
                        {
                            if (p2.GetString("band").ToLower() == "summary"
                                && (p2.GetString("type") == "column" || p2.GetString("type") == "compute"))
                                configs.Add(p2);
                        }

                        List<g.xdic> configs3 = dw_3.LoadConfig("ALL");

                        ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");

                        if (ls_id == string.Empty)
                            return;

                        // With no template path yet, the user is asked for a name. The file goes
                        // to temp as name + "_aaaa" + ticks + ".frx", and a cancel or an empty
                        // name ends without printing.
                        if (tFile == string.Empty)
                        {
                            w_basic_quick q = new w_basic_quick();
                            q.Tag = "请自定义输入格式名称:";
                            q.DefaultValue = this.FormTitle;

                            DialogResult dlgr = q.ShowDialog();

                            if (dlgr != DialogResult.OK) return;

                            if (q.Tag == null) return;

                            string PRINT_STYLE_NAME = (q.Tag as string);

                            if (PRINT_STYLE_NAME == string.Empty)
                                return;

                            tFile = Jalmevik.NoName.ApplicationPath + "\\temp\\" + PRINT_STYLE_NAME + "_aaaa" + System.DateTime.Now.Ticks.ToString() + ".frx";
                        }

                        CreateFastReportTemplate(configs, configs2, configs3, tFile);
                        ue_print(zg, ls_id, true, ref lb_print, tFile, "FASTREPORT","");
                    }
                    return;

                case "删除":
                    // "删除" acts only when the focused control is an n_dwobject; it then falls
                    // through to the hiding code below the switch.
                    if (!(GotFocusControl is n_dwobject))
                        return;
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    return;
            }

            p = GotFocusControl as n_dwobject;

            if (p.CurrentObject == string.Empty)
                return;

            // The DataWindow object itself is never hidden, only the objects inside it.
            if (p.CurrentObject.ToLower() == "datawindow")
                return;

            ls_modify = string.Format("{0}.visible=0", p.CurrentObject);

            try
            {
                p.SetRedrawOff();
                p.Modify(ls_modify);

                // config is cleared after the change, and redraw is turned back on even if Modify
                // throws.
                p.config = null;
            }
            finally
            {
                p.SetRedrawOn();
            }
        }
    }
}
