/*
 * Extends the contract fee window with a new-product filing fee rate. At load, the rate is read
 * from code_list; a right-side quick menu and some existing commands can then prompt for a new
 * rate and store it. The constructor registers two application settings for this window. Commands
 * that do not set the rate are passed to the base handler.
 */
namespace Jalmevik.Forest.Tiger {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using XmlObject = g;


	internal class w_commodity_fee_make : w_contract_fee_make {
		/// <summary>
		/// Zero means no rate is known yet. The value is loaded in OnLoad and replaced after a
		/// successful prompt.
		/// </summary>
		private decimal as_rate = 0;

		public w_commodity_fee_make():base() {
			List<XmlObject.xdic> applicationconfig = new List<XmlObject.xdic>();
			// Adds a checkbox setting that defaults to YES.
			applicationconfig.Add(new XmlObject.xdic(new object[]{
						"code","ChangeProviderFee","title","商品转档收费","type","checkbox","text","商品转档收费","value","商品转档收费\tYES/商品转档收费\tNO","default","YES","tips","商品转供应商是否收费"}));
			applicationconfig.Add(new XmlObject.xdic(new object[]{
						"code","remark","title","备注","type","text","value","","default",""}));
			(appconfig[ClassName] as XmlObject.xdic)["ApplicationConfig"] = applicationconfig;
		}

		protected override void OnLoad(EventArgs e) {
			string sql = string.Empty;
			string retval = string.Empty;

			base.OnLoad(e);

			sql = "select option1 from code_list where class='55' and name='新品建档费'";
			retval = zg.GetString(sql);
			// Only a numeric result is parsed; otherwise the rate stays at zero.
			if(base_function.IsNumber(retval)) as_rate = decimal.Parse(retval);
		}

		public override void SetFormLayout() {
			// 初始化面板
			base.SetFormLayout();

			Panel menuPanel = CreateQuickMenuPanel("设置新品费用", false, "");
			panel1.Controls.Add(menuPanel);
			menuPanel.BringToFront();
			menuPanel.Dock = DockStyle.Right;
		}

		public override void ue_initializtion() {
			base.ue_initializtion();

			is_query_window = "dw_commodity_fee_make_query";
		}

		public override void RightMenuClicked(object sender,EventArgs e) {
			string lsText = string.Empty;
			DialogResult ret = DialogResult.Cancel;
			string tag = string.Empty;
			string sql = string.Empty;
			StringBuilder string_builder = new StringBuilder();
			bool set_fee = false;

			if(sender is ToolStripMenuItem) {
				ToolStripMenuItem item = sender as ToolStripMenuItem;
				lsText = item.Text;
			}
			else if(sender is Button) {
				Button btn = sender as Button;
				lsText = btn.Tag.ToString();
			}

			switch(lsText) {
				case "货款冲抵":
				case "现金收取":
					// The offset and cash commands prompt for a rate only while none is set.
					// Otherwise they go straight to the base handler.
					set_fee = as_rate <= 0;
					break;
				case "设置新品费用":
					set_fee = true;
					break;
			}

			if(set_fee) {
				Jalmevik.Forest.Maxpos.w_invoice invoice = new Maxpos.w_invoice();
				invoice.Title = "请设置新品费用";
				// The dialog is prefilled with the current rate to two decimals.
				if(as_rate > 0) invoice.DefaultData = as_rate.ToString("0.00");
				ret = invoice.ShowDialog(this);

				if(ret != DialogResult.OK) return;

				// Cancelling, an empty result or a non-numeric result all leave without saving.
				if(invoice.Tag == null) return;

				tag = invoice.Tag.ToString();

				if(!base_function.IsNumber(tag)) return;

				as_rate = decimal.Parse(tag);

				// Inserts the fee code row with a placeholder of -1, but only when no class '55'
				// row has that code or name.
				sql = string.Format("insert into code_list(corpid,class,code,name,unit,option1,option1_c,option3_c,option4_c,state)\r\n" +
										"\t\t\t\t\t\t\tselect '{0}','55','0992','新品建档费','',-1,'元/个','货款冲抵','合同费用','正常'\r\n" +
										"\t\t\t\t\t\t\t\twhere not exists(select 1 from code_list where class='55' and (code='0992' or name='新品建档费') );",SYS.corpid);
				string_builder.AppendLine(sql);
				// Updates only rows that still hold a negative value. On first use, the -1 from
				// the insert becomes the rate; later runs leave an already positive stored value
				// unchanged.
				sql = string.Format("update code_list set option1={1} where class='55' and name='新品建档费' and option1<0 and corpid='{0}'; ",SYS.corpid,as_rate);
				string_builder.AppendLine(sql);

				// Both statements run in one transaction, and a failure shows the error message.
				if(!zg.ExecuteSQLTransaction(string_builder.ToString())) { 
					MsgBox.ShowError(zg.ErrorMessage);
				}
				// Returns without calling the base handler, so the command that triggered the
				// prompt is not carried out.
				return ;
			}

			base.RightMenuClicked(sender,e);
		}
	}
}
