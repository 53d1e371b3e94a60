/*
 * Runs a stock-movement report that adds query-mode and cost-basis radio groups, swaps the
 * report's data window object when the mode changes, and fills stock quantities from a second
 * server connection. The connection `hc` is shared state. It is created on a background worker
 * during initialization, or inside `ModifyQueryResult` if it is still null, and is then reused.
 * When query results arrive, the codes in `dw_temp` are gathered and `cur_stock` amounts for
 * `store_organ` are summed per code over `hc`. Those sums are written into `dw_temp`, and the
 * serialized rows go on to the base `ModifyQueryResult`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalmevik;
using g;
using System.Threading;

namespace Jalmevik.Forest.Tiger
{
    class w_acc_commjxc_yjf : w_acc_commjxc
    {
        //*************************************运交费库存进销存****************************************
        HttpConnection hc = null;
        public w_acc_commjxc_yjf()
        { 
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;
            // These labels must match the case labels in `radio_CheckedChanged`, which maps "标准"
            // and "全部" to data window objects.
            GroupBox A = CreateHRedioBox("标准,全部", "标准", 10, "");
            panel1.Controls.Add(A);
            A.Location = new Point(50, (panel1.Height - A.Height) / 2);
            A.Text = "查询方式";

            GroupBox A1 = CreateHRedioBox("含税进价,无税进价", "含税进价", 10, "");
            panel1.Controls.Add(A1);
            // The vertical offset uses `A.Height`, not `A1.Height`, so both groups sit at the
            // first group's vertical position.
            A1.Location = new Point(A.Right + 20, (panel1.Height - A.Height) / 2);
            A1.Text = "成本核算";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_acc_commjxc_query";
            dw_report.DataWindowObject = "dw_repo_commodity_jxc_yjf";
            DataWindowClearDate = "NO";
            // The connection is set up on a thread-pool worker so initialization does not wait on
            // the network; any exception is swallowed, and `ModifyQueryResult` retries if `hc` is
            // still null.
            ThreadPool.QueueUserWorkItem(t =>
            {
                string s_organ = string.Empty,s_port = string.Empty,s_sql = string.Empty,ret = string.Empty,ip = string.Empty;
                try
                {
                    if (hc == null)
                    {
                        // An empty `CenterID` clones `zg`; otherwise the address is the center's
                        // Server plus Port (default 7295), or the ZBSERVER system setting with no
                        // port appended.
                        if (CenterID == string.Empty)
                        {
                            hc = zg.Clone() as HttpConnection;
                            hc.Open(); 
                        }
                        else
                        {
                            s_organ = opt.GetString(CenterID, "Server");
                            if (s_organ == string.Empty)
                                s_organ = Program.GetSystemConfig("ZBSERVER", "message", "");
                            else
                            {
                                s_port = opt.GetString(CenterID, "Port", "7295");
                                s_organ = s_organ + ":" + s_port;
                            }
                            // With no server configured, the worker returns and `hc` stays null.
                            if (s_organ == string.Empty) return;
                            hc = new HttpConnection();
                            hc.Database = "db" + SYS.corpid;
                            hc.Connect(s_organ);
                        }
                        // A trivial query to exercise the new connection; its result is not used.
                        s_sql = "select 1 from sys_organ";
                        ret = hc.GetString(s_sql);
                    } 
                }
                catch
                {
                } 
            }, null);
             
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ttText = string.Empty;
            // The event also fires for the button being unchecked, so only the newly selected
            // button is handled.
            if ((sender as RadioButton).Checked == false)
                return;
            dw_report.SetRedrawOff(); 
            ttText = (sender as RadioButton).Text;
            switch (ttText)
            {
                case "标准":
                    dw_report.DataWindowObject = "dw_repo_commodity_jxc_yjf";
                    break;
                case "全部":
                    dw_report.DataWindowObject = "dw_acc_commjxc";
                    break;
                // The cost-basis options only record `as_type`; the report object is left
                // unchanged.
                case "含税进价":
                case "无税进价":
                    as_type = ttText;
                    break;
            }
            // Only query-mode changes restyle the report and reload its child data.
            if (ttText != "含税进价" && ttText != "无税进价")
            {
                SetControlStyle(dw_report, "NO");
                DataWindowChildLoadInfo("local");
            }
            // The cost caption is refreshed on every change, e.g. "(含税进价)".
            dw_report.Modify("t_cost_fs.text='(" + as_type + ")'");
            dw_report.SetRedrawOn(); 
        }

        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string ret = string.Empty, s_ret = string.Empty, s_organ, s_port, s_sql, s_code, tmpCode; ;
            bool isok = false;
            List<xdic> arr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                dw_temp.SetRedrawOff();
                try
                {
                    // Same connection logic as `ue_initializtion`, but a missing server leaves
                    // `hc` null and the query continues without stock figures.
                    if (hc == null)
                    {
                        if (CenterID == string.Empty)
                        {
                            hc = zg.Clone() as HttpConnection;
                            hc.Open();
                        }
                        else
                        {
                            s_organ = opt.GetString(CenterID, "Server");
                            if (s_organ == string.Empty)
                                s_organ = Program.GetSystemConfig("ZBSERVER", "message", "");
                            else
                            {
                                s_port = opt.GetString(CenterID, "Port", "7295");
                                s_organ = s_organ + ":" + s_port;
                            }

                            if (s_organ != string.Empty)
                            {
                                hc = new HttpConnection();
                                hc.Database = "db" + SYS.corpid;
                                hc.Connect(s_organ);
                            }
                        }
                    }

                    if (hc != null && hc.IsConnected)
                    {
                        for (int i = 1; i <= dw_temp.RowCount; i++)
                        {
                            // Rows are numbered from 1; null or empty codes are skipped, and
                            // single quotes are doubled before quoting.
                            tmpCode = dw_temp.IsItemNull(i, "code") ? string.Empty : dw_temp.GetItemString(i, "code");
                            if (tmpCode == string.Empty)
                                continue;
                            else
                                sb.Append("'").Append(tmpCode.Replace("'", "''")).Append("',");
                        }

                        // For example, one code AB gives `'AB',` (length 5); appending `''` closes
                        // the trailing comma as `'AB',''`.
                        if (sb.Length >= 5)
                        {
                            sb.Append("''");
                            s_sql = string.Format("select code,sum(amount) as store_amou from cur_stock where code in ({0}) and organ='{1}' group by code", sb.ToString(), (store_organ + string.Empty).Replace("'", "''"));
                            arr = hc.GetSQLJSon(s_sql) as List<xdic>;
                        }
                    }
                }
                catch
                {
                }

                s_code = "code";
                if (arr != null && arr.Count > 0)
                {
                    dw_temp.UpdateFromJson(arr, s_code, "store_amou", "", 1, 999999);
                    isok = true;
                }

                if (isok)
                {
                    // Only after a successful merge is `obj` replaced with `dw_temp`'s serialized
                    // data; otherwise the original `obj` reaches the base method.
                    ret = dw_temp.Describe("DataWindow.Data");
                    obj = ret;
                }
                ret = base.ModifyQueryResult(zg1, obj);
            }
            finally
            {
                // Redraw is restored even if the base call throws.
                dw_temp.SetRedrawOn();
            }
            return ret;
        }
    }
}
