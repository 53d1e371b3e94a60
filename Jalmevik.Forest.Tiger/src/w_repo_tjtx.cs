/*
 * Extends w_repo_tjxx with a radio group of query modes and a check box controlling how far back
 * ended specials are shown. chk1_CheckedChanged sets is_where to keep specials whose end date
 * falls within the last 30 days, or the last 99999 days when the box is checked. Other boxes go to
 * the base handler. SetFormLayout calls it once with the new box, so is_where matches the box's
 * initial state.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_tjtx : w_repo_tjxx
    {
        public w_repo_tjtx() : base() { }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox gb = this.CreateHRedioBox("待处理,正在执行,今日开始,今日结束,明日开始,明日结束,全部特价", "待处理", 6);
            this.panel1.Controls.Add(gb);
            gb.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (panel1.Height - gb.Height) / 2);
            gb.Text = "查询方式";
            GroupBox gbh = this.CreateHCheckBox("显示历史特价", "显示历史特价", 5, "",0,16);
            this.panel1.Controls.Add(gbh);
            gbh.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (panel1.Height - gbh.Height) / 2);
            // Both groups share the same vertical centring; the check box group is then moved 30
            // pixels right of the radio group.
            gbh.Left = gb.Right + 30;
            gbh.Text = "选项";
            this.chk1_CheckedChanged(gbh.Controls[0], null);
        }

        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            bool ll_check = false;
            if (sender is CheckBox)
            {
                ls_text = (sender as CheckBox).Text;
                ll_check = (sender as CheckBox).Checked;
            }
            switch (ls_text)
            {
                case "显示历史特价":
                    // The cutoff counts back from today's date at midnight: unchecked keeps
                    // specials ending on or after the day 30 days ago.
                    this.is_where = string.Format(" and pop_info.enddate>=date_add(date_format(now(),'%Y-%m-%d'),interval -{0} day) ", ll_check ? 99999 : 30);
                    break;
                default:
                    base.chk1_CheckedChanged(sender, e);
                    break;
            }
        }
    }
}
