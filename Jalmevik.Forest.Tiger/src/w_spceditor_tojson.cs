/*
 * Converts the spreadsheet spc into rows of dw_2, a grid built on load in the right pane. Load
 * runs the conversion once, and the page-setup button runs it again. Print asks for a yes, then
 * puts the rows as JSON in Tag and sets DialogResult to OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_spceditor_tojson : w_basic_spceditor
    {
        public n_dwobject dw_2 = null;
        public w_spceditor_tojson()
        {
            
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            splitContainer1.SplitterDistance = 600;
            dw_2 = new n_dwobject();
            dw_2.LibraryList = is_LibraryList;
            dw_2.DataWindowObject = "dw_bill_commodity_chi";
            dw_2.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            dw_2.Parent = splitContainer1.Panel2;
            dw_2.Dock = DockStyle.Fill;
            DataWindowChildLoadInfo(null, dw_2, "", "local", "NO", "no");

            // A null sender makes this first conversion skip the success message.
            Pagesetupbutton_Click(null, null);
            
        }
        protected override void Pagesetupbutton_Click(object sender, EventArgs e)
        {
            g.xdic xd_select = GetExcelImportConfig(null);
            var lst = ConvertExcelToJson(spc, "", xd_select,
                "商品名称,商品条码,条码,条形码,名称,规格,单位,产地,进价,零售价,售价,商品编号");
            // An empty or null result is reported as a bad file format, and dw_2 is left
            // unchanged.
            if (lst == null || lst.Count < 1)
            {
                System.MsgBox.ShowError("文件格式似乎不正确！");
                return;
            }

            // Reset before import makes new rows replace old ones rather than add to them.
            dw_2.SetRedrawOff();
            dw_2.Reset();
            dw_2.ImportJson(lst);
            dw_2.SetRedrawOn();
            if( sender != null)
                System.MsgBox.Show("数据转换成功，请检查是否正确");
        }

        protected override void Printbutton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确认数据正确并导入？", "提示", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                return;
            // Exports rows 1 to RowCount, so every row goes to the caller.
            Tag = dw_2.ExportJson(1, dw_2.RowCount, "", "");
            DialogResult = DialogResult.OK;
        }
    }
}
