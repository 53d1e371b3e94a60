/*
 * Lists promotion records from pop_info for the current branch, with a configurable day window.
 * The constructor registers two settings, pop_info_day and remark, under this class in appconfig.
 * The layout adds a radio group of query modes, and initialization applies the default mode.
 * LoadDataWindowData builds the where clause and runs ue_query.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 促销列表查询
    /// </summary>
    class w_repo_pop_info : w_repo_tjxx
    {
        public w_repo_pop_info()
        {
            ///范围查询配置信息。
            List<g.xdic> kpairs1 = new List<g.xdic>() 
            {
                new g.xdic{
                    {"code", "pop_info_day"},
                    {"title", "天数"},
                    {"type", "text"},
                    {"value", ""},
                    {"tips","只显示多少天内的特价%!"}
                },
               new g.xdic{
                    {"code", "remark"},
                    {"title", "备注"},
                    {"type", "text"},
                    {"value","" },
                    {"default", "" }
                },
            };

            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = kpairs1;

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            GroupBox ToolHBox = CreateHRedioBox("待处理,正在执行,今日开始,今日结束,明日开始,明日结束,全部特价", "正在执行", 6, "");
            panel1.Controls.Add(ToolHBox);
            // Placed 20 pixels to the right of QuickBox and centred vertically in panel1.
            ToolHBox.Location = new Point(QuickBox.Right + 20, (panel1.Height - ToolHBox.Height)/ 2);
            ToolHBox.Text = "查询方式";

        }
        public override void ue_initializtion() {
            base.ue_initializtion();
            radio_CheckedChanged("正在执行", null);
        }

        public override void LoadDataWindowData(object obj1)
        {
            string ls_where = string.Empty;
            // The day count comes from the window config. Promotions that ended before today are
            // always excluded. If the setting parses as an integer N, the end date must also fall
            // within today plus N days; for example, 7 keeps promotions ending from today through
            // seven days ahead. An empty or non-numeric setting leaves only the lower bound.
            string as_day = GetWindowConfig(this.Name, "pop_info_day", "message", "");
            int li_day;
            if (!int.TryParse(as_day, out li_day))
                ls_where = string.Format(@" and pop_info.enddate>=date_format(now(),'%Y-%m-%d') 
				and commodity.code=pop_info.code
				and exists(select 1 from sys_depart where sys_depart.branch_id='{0}' and sys_depart.code=pop_info.depart) ", SYS.organ_code);
            else
                ls_where = string.Format(@" and pop_info.enddate>=date_format(now(),'%Y-%m-%d') 
				and commodity.code=pop_info.code
				and pop_info.enddate<=date_format(date_add(now(),interval {0} DAY),'%Y-%m-%d')
				and exists(select 1 from sys_depart where sys_depart.branch_id='{1}' and sys_depart.code=pop_info.depart) ", li_day, SYS.organ_code);
            ue_query(ls_where, null, true);
        }
    }
}
