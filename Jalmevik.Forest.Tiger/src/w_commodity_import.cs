/*
 * Dialog that converts a spreadsheet into rows of a second DataWindow for review and returns them
 * as JSON. On load it builds dw_2 in the right panel from the object name given to the
 * constructor, or from a default. Unless the corporation id is 502341, the provider column is
 * hidden. The conversion runs at once, the page-setup button reruns it, and the print button
 * confirms, puts the exported rows in Tag and closes with OK.
 */
using Jalmevik;
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	class w_commodity_import : w_basic_spceditor
	{
		public n_dwobject dw_2 = null;
		/// <summary>
		/// An empty object name selects dw_bill_commodity_costume_chi on load.
		/// </summary>
		string dwobject = string.Empty;
		public w_commodity_import(string dwo)
		{
			dwobject = dwo;
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			splitContainer1.SplitterDistance = 600;
			dw_2 = new n_dwobject();
			dw_2.LibraryList = is_LibraryList;
			dw_2.DataWindowObject = dwobject == string.Empty ? "dw_bill_commodity_costume_chi" : dwobject;
			dw_2.ScrollBars = DataWindowScrollBars.Vertical | DataWindowScrollBars.Horizontal;
			dw_2.Parent = splitContainer1.Panel2;
			dw_2.Dock = DockStyle.Fill;
			if(SYS.corpid != "502341")
			{
				try
				{
					dw_2.Modify("provider.visible=0");
				}
				catch
				{
					
				}
			}
			DataWindowChildLoadInfo(null, dw_2, "", "local", "NO", "no");

			// A null sender suppresses the success message during this automatic first conversion.
			Pagesetupbutton_Click(null, null);
		}
		protected override void Pagesetupbutton_Click(object sender, EventArgs e)
		{
			List<g.xdic> ls = null;
			g.xdic xcfg = GetExcelImportConfig(null);
			// dw_pay_record_list uses its own import config and payment headers. Other objects use
			// the commodity headers, which include several alternative titles for name, barcode
			// and price.
			switch(dw_2.DataWindowObject)
			{
				case "dw_pay_record_list":
					xcfg = GetPayRecordImportConfig();
					ls = ConvertExcelToJson(spc, "",xcfg,
						"供应商,结算单,银行帐号,开户行,扣预付款,付款帐户,付款方式");
					break;
				default:
					ls = ConvertExcelToJson(spc, "",xcfg, 
						"商品名称,商品条码,条码,条形码,名称,规格,单位,产地,进价,零售价,售价,商品编号");
					break;
			}
			if(ls == null || ls.Count < 1)
			{
				MsgBox.ShowError("文件格式似乎不正确！");
				return;
			}
			// Redraw stays off while the old rows are cleared and the new ones loaded.
			dw_2.SetRedrawOff();
			dw_2.Reset();
			dw_2.ImportJson(ls);
			dw_2.SetRedrawOn();
			if(sender != null) MsgBox.Show("数据转换成功，请检查是否正确");
		}
		protected override void Printbutton_Click(object sender, EventArgs e)
		{
			if(MessageBox.Show("确认数据正确并导入？","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
			// All rows are exported, and the caller reads them from Tag after DialogResult OK.
			Tag = dw_2.ExportJson(1, dw_2.RowCount, "", "");
			DialogResult = DialogResult.OK;
		}
	}
}
