/*
 * Shows a report whose layout depends on a 门店 or 类别 radio choice. Each choice rebuilds the
 * DataWindow, retitles it and is stored in is_type, which ModifyQueryData adds to the query data
 * as style.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    class w_repo_shopml_jb : w_basic_zgreport
    {
        /// <summary>
        /// Holds the label of the chosen radio; it stays empty until a radio is first checked.
        /// </summary>
        string is_type = string.Empty;//查询方式
        public override void SetFormLayout()
        {
            base.SetFormLayout();//绘制界面

            // The text input, the quick box and its label are hidden, and the radio group takes
            // their place.
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;

            GroupBox ly_redio = CreateHRedioBox("门店,类别", "门店", 15);
            this.panel1.Controls.Add(ly_redio);
            ly_redio.Location = new Point(50, (this.panel1.Height - ly_redio.Height) / 2);
            ly_redio.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            is_query_window = "dw_repo_shopml_query";
            dw_report.DataWindowObject = "dw_repo_shopml_jb";
            DataWindowClearDate = "NO";
        }
        //查询方式切换
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            // The radio losing its check also fires this handler and is ignored.
            if (!(sender as RadioButton).Checked) return;
            dw_report.SetRedrawOff();
            // Clearing and reassigning the DataWindow object restores columns hidden by an earlier
            // choice before this one applies.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = "dw_repo_shopml_jb";
            ls_type = (sender as RadioButton).Text;
            switch (ls_type)
            {
                // 门店 hides four columns, while 类别 keeps the full layout.
                case "门店":
                    dw_report.Modify("date_8.visible=0");
                    dw_report.Modify("date_9.visible=0");
                    dw_report.Modify("date_6.visible=0");
                    dw_report.Modify("compute_4.visible=0");
                    break;
            }
            is_type = ls_type;

            SetControlStyle(dw_report);

            DataWindowChildLoadInfo("local");

            // The title becomes the chosen label followed by the report name.
            dw_report.Modify("t_title.text='" + ls_type + "进销存毛利报表'");

            dw_report.SetRedrawOn();
        }
        public override bool ModifyQueryData(xdic obj = null)
        {
            base.ModifyQueryData(obj);
            // A null obj is replaced by a local dictionary, so style reaches the caller only when
            // it passes its own.
            if (obj == null) obj = new xdic();
            obj["style"] = is_type;
            return true;
        }
        //双击
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
        }
    }
}
