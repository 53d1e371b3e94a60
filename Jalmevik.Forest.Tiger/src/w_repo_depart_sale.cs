/*
 * Builds a department sales report on top of w_acc_sell. It switches between a department summary
 * view and a department-category view, and copies the "sortlen" query value into as_sortlen.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;
using System.Data;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_depart_sale 的摘要说明
    /// </summary>
    public class w_repo_depart_sale : w_acc_sell
    {
        public w_repo_depart_sale()
        {
            // Set in the constructor, before initialisation, so the base starts in department
            // summary mode.
            is_type = "部门汇总";
            DataWindowClearDate = "NO";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // Applies the default mode after base initialisation has loaded the DataWindow.
            radio_CheckedChanged("部门汇总", null);
        }

        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            GroupBox gxbox1;

            gxbox1 = CreateHRedioBox("部门汇总,部门类别", "部门汇总", 10, "");
            this.panel1.Controls.Add(gxbox1);
            gxbox1.Location = new System.Drawing.Point(QuickBox.Right + 10, (this.panel1.Height - gxbox1.Height) / 2);
            gxbox1.Text = "查询方式";
        }

        /// <summary>
        /// 修改查询条件的函数
        /// </summary>
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            bool b = false;

            b = base.ModifyQueryData(obj);
            if (!b) return false;

            // A missing dictionary becomes an empty one, so in that case as_sortlen keeps its
            // previous value.
            if (obj == null) obj = new g.xdic();

            if (obj.ContainsKey("sortlen")) as_sortlen = obj.GetInt32("sortlen");

            return true;
        }

    }
}
