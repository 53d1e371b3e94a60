/*
 * Holds a chart type and a list of result dictionaries for a report window. Choosing a type stores
 * it and redraws the chart only when results exist. The type can come from a radio button's tag or
 * from a string passed as the sender. A query stores its conditions, shows a status line while the
 * base query runs, and rethrows failures prefixed with the window name.
 */
using System;
using System.Collections.Generic;

namespace Jalmevik.Forest.Tiger
{
    public class w_basic_graph : w_basic_report
    {
        public string ls_type = "";
        public List<g.xdic> Lsdic_result = null;
        public System.Data.DataTable mydt = new System.Data.DataTable();

        public w_basic_graph()
        {
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string stype = String.Empty;
            // A string sender selects a type without a control. An unchecked radio button returns
            // early, so the event raised when a button is cleared changes nothing.
            if (sender as string != null)
            {
                stype = sender as string;
            }
            else
            {
                if (!(sender as System.Windows.Forms.RadioButton).Checked) return;

                stype = (sender as System.Windows.Forms.RadioButton).Tag.ToString();
            }
            ls_type = stype;

            // While results are null or empty, the type is only stored and the chart is not
            // rebound.
            if (Lsdic_result != null && Lsdic_result.Count > 0)
            {
                uf_Bind_Chart();
            }
        }

        /// <summary>
        /// 绑定图表
        /// </summary>
        public virtual void uf_Bind_Chart() { }

        protected override void SetOperatorMenu()
        {
        }

        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            bool lb_return = false;
            IsSysEvent = true;
            jquery = qs as g.xdic; // the query window opens with the last conditions, as in the base
            if (iShowtips) u_infobox.setinfo("正在连接服务器查询数据，请稍候......");

            try
            {
                IsAppEvent = true;
                lb_return = GetQueryResult(zg1, qs, "");
            }
            catch (Exception ex)
            {
                // The status line below is cleared only when no exception escapes.
                throw new Exception(this.WindowName + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            u_infobox.setinfo("");
            return lb_return;
        }
    }
}
