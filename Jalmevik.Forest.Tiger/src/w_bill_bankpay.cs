/*
 * Runs a supplier payment registration bill on top of w_basic_bill. Header rows live in dw_1,
 * which shares its data with the tree and footer views, and payment detail rows live in dw_2.
 * Detail rows are filled either by picking a code or fee item from a dropdown, or in bulk from the
 * "检索数据" button. That button needs a saved, unverified bill. It opens a batch dialog whose sFunc
 * lists verified settlement bills with an unpaid balance, and the chosen bills become detail rows
 * carrying the supplier's bank account.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using g;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_bankpay : w_basic_bill
	{
		public w_bill_bankpay()
		{
			// is_bill_code also serves as the system-config key from which the title's message
			// text is read.
			this.is_bill_code = "bill_325";
			this.is_bill_type = "厂商付款确认登记单";
			// The title is the organ code without its first two characters plus the first two
			// characters of the configured message; for example, organ "0312" and message "ABcd"
			// give "12AB".
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.dw_2.is_LastColumn = "remark";
			this.dw_2.is_FirstColumn = "voucher";
			// This expression marks detail rows that have no voucher yet.
			this.dw_2.is_FindStr = "(isnull(voucher) or voucher='')";
			this.dw_2.is_Primary = "voucher";
			// These are the stored procedure names the base bill uses to verify the bill and to
			// roll a verification back.
			this.is_verify_proc = "up_bankpay_verify";
			this.is_cancel_proc = "up_bankpay_rollback";
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// RightMenuClicked handles a Button whose Tag is "检索数据", the same text passed here.
			Panel panel = this.CreateHButtonPanel("检索数据", 3, 0);
			base.splitContainer1.Panel2.Controls.Add(panel);
			panel.BringToFront();
			panel.Location = new System.Drawing.Point(20, 10);
		}

		public override void ue_initializtion()
		{
			// The table names are set before base.ue_initializtion runs, so the base setup sees
			// this bill's tables.
			base.DSTable = "balance_fath";
			base.FathTable = "balance_fath";
			base.DetailTable = "balance_chi";
			base.is_query_window = "dw_bill_bankpay_query";
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_bankpay_fath";
			this.dw_2.DataWindowObject = "dw_bill_bankpay_chi";
			this.dw_3.DataWindowObject = "dw_bill_bankpay_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_bankpay_fath_tree";
			// The tree and footer share dw_1's rows, so they show the same header data without a
			// separate retrieve.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			// One blank header row is inserted so the form opens with a row to edit.
			this.dw_1.InsertRow(0);
			this.dw_tree.RightMoreMenu = "SQL高级检索&-&导出为网银转帐文件";
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DataWindowChild dataWindowChild = null;
			int row = 0;
			string ls_code = string.Empty;
			string ls_item = string.Empty;
			string ls_check = string.Empty;
			double ld_tick = 0.0;
			string ls_value = string.Empty;
			double ld_amount = 0.0;
			double ld_paid = 0.0;
			bool lb_fill = false;
			// Detail edits are rejected when there is no current header row, because each detail
			// row must copy the header's id.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string ls_id = (!this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id")) ? this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id") : string.Empty;
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
			case "code":
				dataWindowChild = this.dw_2.GetChild(e.ColumnName);
				// The new value in e.Data is looked up in the dropdown's rows; if no row matches,
				// the edit is rejected.
				row = dataWindowChild.FindRow(string.Format("code='{0}'", e.Data), 1, dataWindowChild.RowCount);
				if (row <= 0)
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				ls_item = ((!dataWindowChild.IsItemNull(row, "item")) ? dataWindowChild.GetItemString(row, "item") : string.Empty);
				if (ls_item == string.Empty)
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				// Choosing a code writes the matching fee item, and choosing a fee item writes the
				// matching code, so the two columns stay paired.
				this.dw_2.SetItemString(e.RowNumber, "feecode", ls_item);
				lb_fill = true;
				break;
			case "feecode":
				dataWindowChild = this.dw_2.GetChild(e.ColumnName);
				row = dataWindowChild.FindRow(string.Format("item='{0}'", e.Data), 1, dataWindowChild.RowCount);
				if (row <= 0)
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				ls_code = ((!dataWindowChild.IsItemNull(row, "code")) ? dataWindowChild.GetItemString(row, "code") : string.Empty);
				if (ls_code == string.Empty)
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				this.dw_2.SetItemString(e.RowNumber, "code", ls_code);
				lb_fill = true;
				break;
			case "aaaaaaa":
				lb_fill = true;
				break;
			}
			if (lb_fill)
			{
				// The remaining fields come from the dropdown row found above; its sum_pay goes
				// into sum_paid, and traffic_fee is reset to 0.
				ls_value = ((!dataWindowChild.IsItemNull(row, "unit")) ? dataWindowChild.GetItemString(row, "unit") : string.Empty);
				this.dw_2.SetItemString(e.RowNumber, "unit", ls_value);
				ls_value = ((!dataWindowChild.IsItemNull(row, "contract_kd")) ? dataWindowChild.GetItemString(row, "contract_kd") : string.Empty);
				this.dw_2.SetItemString(e.RowNumber, "contract_kd", ls_value);
				ls_value = ((!dataWindowChild.IsItemNull(row, "mark")) ? dataWindowChild.GetItemString(row, "mark") : string.Empty);
				this.dw_2.SetItemString(e.RowNumber, "mark", ls_value);
				ls_value = ((!dataWindowChild.IsItemNull(row, "no")) ? dataWindowChild.GetItemString(row, "no") : string.Empty);
				this.dw_2.SetItemString(e.RowNumber, "no", ls_value);
				ls_value = ((!dataWindowChild.IsItemNull(row, "counttarget")) ? dataWindowChild.GetItemString(row, "counttarget") : string.Empty);
				this.dw_2.SetItemString(e.RowNumber, "counttarget", ls_value);
				ld_amount = (dataWindowChild.IsItemNull(row, "amount") ? 0.0 : dataWindowChild.GetItemDouble(row, "amount"));
				this.dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);
				ld_paid = (dataWindowChild.IsItemNull(row, "sum_pay") ? 0.0 : dataWindowChild.GetItemDouble(row, "sum_pay"));
				this.dw_2.SetItemDouble(e.RowNumber, "sum_paid", ld_paid);
				this.dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0.0);
			}
			if (this.dw_2.DataWindowColumnExists("kd"))
			{
				// kd receives a lowercase GUID only when it is still empty, so a row keeps its key
				// across later edits.
				ls_check = (this.dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "kd"));
				if (ls_check == string.Empty)
				{
					this.dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
				}
			}
			if (this.dw_2.DataWindowColumnExists("TICK"))
			{
				ld_tick = (this.dw_2.IsItemNull(e.RowNumber, "TICK") ? 0.0 : this.dw_2.GetItemDouble(e.RowNumber, "TICK"));
				// An unset or non-positive TICK defaults to the row number times 100; for example,
				// row 3 gets 300.
				if (ld_tick <= 0.0)
				{
					ld_tick = e.RowNumber * 100.0;
					this.dw_2.SetItemDouble(e.RowNumber, "TICK", ld_tick);
				}
			}
			if (this.dw_2.DataWindowColumnExists("id"))
			{
				// An empty detail id is linked to the current header's id.
				ls_check = (this.dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "id"));
				if (ls_check == string.Empty)
				{
					this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
				}
			}
			// The pending edit is committed before the base refresh, so the refresh sees the new
			// values.
			this.dw_2.AcceptText();
			base.ue_refresh();
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_tag = string.Empty;
			string strSQL = string.Empty;
			xdic current = null;
			xdic account = null;
			DialogResult dialogResult = DialogResult.Cancel;
			List<xdic> list = null;
			// These are set for each bill from its supplier's account row; a bill whose supplier has
			// none gets an empty bank, account and payee.
			string ls_bank = string.Empty;
			string ls_account = string.Empty;
			string ls_provider = string.Empty;
			string ls_organ = string.Empty;
			string ls_payee = string.Empty;
			int row = 0;
			if (sender is Button)
			{
				Button button = sender as Button;
				// Clicks from anything other than a Button leave ls_tag empty and fall through to
				// the base handler.
				ls_tag = button.Tag.ToString();
			}
			if (ls_tag == "检索数据")
			{
				// Fetching needs a bill id and an unverified bill, and the bill must save
				// successfully first; sFunc excludes bills already stored as vouchers on this
				// bill.
				if (this.is_billid == string.Empty || this.ib_verify)
				{
					return;
				}
				if (!base.ue_save())
				{
					return;
				}
				// The current header row is handed to the dialog through its Tag.
				current = this.dw_1.ExportJson(this.dw_1.il_CurrentRow, this.dw_1.il_CurrentRow, "", "").FirstOrDefault<xdic>();
				w_basic_batch batch = new w_basic_batch();
				batch.zg = this.zg;
				batch.is_corpid = SYS.corpid;
				batch.OrganCode = SYS.organ_code;
				batch.is_QueryWindow = "dw_batch_specicost_query";
				batch.is_LibraryList = this.is_LibraryList;
				batch.is_ListWindow = "dw_bill_balance_fath_tree";
				batch.SelectColumn = "ifchoosed";
				batch.oFunc = new Func<object, object, object>(this.oFunc);
				batch.sFunc = new Func<object, object>(this.sFunc);
				batch.Tag = current;
				dialogResult = batch.ShowDialog();
				if (dialogResult != DialogResult.OK)
				{
					return;
				}
				// After OK, the dialog's Tag holds the listed rows, and only those with ifchoosed
				// equal to 1 are kept.
				list = (batch.Tag as List<xdic>).FindAll((xdic rowx) => rowx.GetInt32("ifchoosed") == 1);
				if (list == null || list.Count <= 0)
				{
					return;
				}
				// Each provider's default account (organ '') is combined with its active
				// supplier-account items, which are organ-specific.
				strSQL = "select code,'' as organ,bank,account,bp from provider\r\n\t\t\t\t\t\t\t\tunion all\r\n\t\t\t\t\t\t\t\tselect provider as code,organ,bank,account,bp from provider_item where state='正常' and bill_type='供应商帐户'";
				List<xdic> accounts = this.zg.GetSQLJSon(strSQL) as List<xdic>;
				foreach (xdic item in list)
				{
					// New detail fields are filled in only for a selected bill that dw_2 does not
					// already hold as a voucher.
					row = this.dw_2.FindRow("voucher='" + item.GetString("id") + "'", 1, this.dw_2.RowCount);
					if (row <= 0)
					{
						item["billid"] = item.GetString("id");
						item["id"] = this.is_billid;
						item["accountdate"] = item["busdate"];
						item["voucher"] = item["billid"];
						item["paydate"] = item["busdate"];
						item["occur_sum"] = item["sum_bala"];
						item["paid"] = item["sum_pay"];
						item["sum_paid"] = item["sum_pay"];
						// The amount still owed is the settlement minus fees minus what is already
						// paid; for example, 1000 − 50 − 300 = 650.
						item["reced_sum"] = item.GetDecimal("sum_bala") - item.GetDecimal("sum_fee") - item.GetDecimal("sum_pay");
						item["resu"] = 1;
						item["state"] = 1;
						item["tick"] = 100;
						item["kd"] = base_function.GenerateGUID();
						ls_provider = item.GetString("provider");
						ls_organ = item.GetString("organ");
						// Among the provider's accounts, one for the bill's organ comes first,
						// then the default with an empty organ. For example, with accounts for
						// organs A and B plus a default, a bill from B takes B's account and a
						// bill from C takes the default.
						account = accounts.FindAll((xdic x) => x.GetString("code") == ls_provider)
							.OrderBy((xdic x) => (x.GetString("organ") == ls_organ) ? 0 : 1)
							.ThenBy((xdic x) => (x.GetString("organ") == "") ? 0 : 1)
							.FirstOrDefault<xdic>();
						if (account != null)
						{
							ls_bank = account.GetString("bank");
							ls_account = account.GetString("account");
							ls_payee = account.GetString("bp");
						}
						else
						{
							ls_bank = string.Empty;
							ls_account = string.Empty;
							ls_payee = string.Empty;
						}
						item["bank"] = ls_bank;
						item["account"] = ls_account;
						item["payee"] = ls_payee;
					}
				}
				this.dw_2.SetRedrawOff();
				// Empty rows are removed before import, so the blank starter row does not remain
				// among the imported bills.
				this.dw_2.DeleteEmptyRow("");
				this.dw_2.ImportJson(list);
				this.dw_2.SetRedrawOn();
				// Importing changes dw_2 without going through ItemChanged, so saving is enabled
				// explicitly.
				base.ue_setMenu("m_save", "enabled", "true");
				return;
			}
			base.RightMenuClicked(sender, e);
		}

		private object oFunc(object sender, object obj)
		{
			// dwobjects[0] is the query panel and dwobjects[1] is the list; the selection column is shown
			// at the left of the list.
			object[] dwobjects = sender as object[];
			n_dwobject dwobject = dwobjects[1] as n_dwobject;
			if (dwobject != null)
			{
				dwobject.SetRedrawOff();
				dwobject.Modify("ifchoosed.visible=1");
				dwobject.Modify("ifchoosed.x=12");
				dwobject.SetRedrawOn();
			}
			dwobject = (dwobjects[0] as n_dwobject);
			if (dwobject != null)
			{
				dwobject.SetRedrawOff();
				// This relabels the query panel's date caption.
				dwobject.Modify("t_1.text='结算日期:'");
				dwobject.SetRedrawOn();
			}
			return null;
		}

		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			string ls_organ = string.Empty;
			string strCompare = string.Empty;
			base.dw_1_ItemFocusChanged(sender, e);
			// The zgcode dropdown is limited to organs that begin with the row's organ; an empty
			// organ gives "like '%'", which shows every non-null organ.
			if (e.ColumnName == "zgcode")
			{
				ls_organ = ((!this.dw_1.IsItemNull(e.RowNumber, "organ")) ? this.dw_1.GetItemString(e.RowNumber, "organ") : string.Empty);
				DataWindowChild child = this.dw_1.GetChild("zgcode");
				strCompare = string.Format("organ like '{0}%'", ls_organ);
				child.SetFilter(strCompare);
				child.Filter();
			}
		}

		private object sFunc(object obj)
		{
			xdic args = obj as xdic;
			if (args == null)
			{
				return null;
			}
			string ls_sql = args.GetString("sql");
			StringBuilder stringBuilder = new StringBuilder();
			string strSQL = string.Empty;
			string ls_value = string.Empty;
			// Request holds the query panel's values. Each non-empty value is trimmed and its
			// single quotes are doubled before it goes into the SQL text.
			xdic request = args["Request"] as xdic;
			foreach (KeyValuePair<string, object> keyValuePair in request)
			{
				if (keyValuePair.Value == null)
				{
					continue;
				}
				ls_value = keyValuePair.Value.ToString().Trim();
				if (ls_value == string.Empty)
				{
					continue;
				}
				ls_value = ls_value.Replace("'", "''");
				strSQL = string.Empty;
				switch (keyValuePair.Key.ToLower())
				{
				case "provider":
					// The provider filter matches anywhere in the text, while contract and organ
					// match by prefix; the two dates bound busdate from both sides.
					strSQL = string.Format(" and balance_fath.provider like '%{0}%' ", ls_value);
					break;
				case "contractid":
					strSQL = string.Format(" and balance_fath.contractid like '{0}%' ", ls_value);
					break;
				case "organ":
					strSQL = string.Format(" and balance_fath.organ like '{0}%' ", ls_value);
					break;
				case "recdate1":
					strSQL = string.Format(" and balance_fath.busdate>='{0}' ", ls_value);
					break;
				case "recdate2":
					strSQL = string.Format(" and balance_fath.busdate<='{0}' ", ls_value);
					break;
				}
				if (strSQL != string.Empty)
				{
					stringBuilder.AppendLine(strSQL);
				}
			}
			// These conditions are always added: the bill is verified, its balance minus fees
			// minus paid is not zero, and it is not already a voucher on the current bill.
			strSQL = string.Format(" and balance_fath.verifier is not null and balance_fath.verifier<>'' \r\n\t\t\t\t\t\tand (balance_fath.SUM_BALA - balance_fath.SUM_FEE - balance_fath.SUM_PAY)<>0 \r\n\t\t\t\t\t\tand not exists(select 1 from balance_chi where balance_chi.id='{0}' and balance_chi.voucher=balance_fath.id)", this.is_billid);
			stringBuilder.AppendLine(strSQL);
			// The collected conditions are merged into the dialog's base query.
			ls_sql = base_function.gf_add_where_union(ls_sql, stringBuilder.ToString(), 0);
			List<xdic> rows = this.zg.GetSQLJSon(ls_sql) as List<xdic>;
			foreach (xdic item in rows)
			{
				// Every fetched row starts out chosen, so the user unticks the bills they do not
				// want.
				item["ifchoosed"] = 1;
			}
			// The dialog reads ReturnCode and data back from the same args object.
			args["ReturnCode"] = "OK";
			args["data"] = rows;
			return args;
		}
	}
}
