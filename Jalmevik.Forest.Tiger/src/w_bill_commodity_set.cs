using g;
using Sybase.DataWindow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Bill screen for the flavour and topping option lists. Detail rows key on "barcode", whose
	/// editor changes with the header's "provider" value.
	/// </summary>
	internal class w_bill_commodity_set : w_basic_zgbill
	{
		public w_bill_commodity_set()
		{
			this.dw_2.is_FirstColumn = "barcode";
			this.is_MenuItems += ",m_savexls,m_import";
		}

		public override void ue_initializtion()
		{
			// A non-empty CenterID hides the new, save, delete, verify and cancel menu items, so
			// this screen can only view.
			bool flag = this.CenterID != string.Empty;
			if (flag)
			{
				this.RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
			}
			this.is_bill_code = "bill_097";
			this.is_bill_type = "食品口味设置表";
			// Substring throws if organ_code is shorter than 2 characters; a shorter configured
			// message gives a shorter prefix.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_commodity_set_verify";
			this.is_cancel_proc = "up_commodity_set_rollback";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			// The base initialisation runs after the table and procedure names are set, so it can
			// read them. The DataWindow objects are assigned after it.
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_commodity_set_fath";
			this.dw_2.DataWindowObject = "dw_bill_commodity_set_chi";
			this.dw_3.DataWindowObject = "dw_bill_commodity_set_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_commodity_set_fath_tree";
			this.dw_2.is_FindStr = "isnull(code) or code=''";
			// dw_tree and dw_3 share dw_1's rows, so the single InsertRow below shows up in all
			// three.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}

		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> list = null;
			list = base.CreateMenuList(as_menu);
			xdic item = new xdic(new object[]
			{
				"name",
				"m_commodity_acc_set",
				"title",
				"食品口味设置"
			});
			list.Add(item);
			return list;
		}

		public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			base.dw_1_ItemChanged(sender, e);
			bool flag = e.Action == ItemChangedAction.Reject;
			if (!flag)
			{
				string columnName = e.ColumnName;
				string a = columnName;
				// Only a change to "provider" refreshes the detail style. AcceptText commits the
				// edit first, so the style code reads the new value.
				bool flag2 = a == "provider";
				if (flag2)
				{
					bool flag3 = !this.dw_1.AcceptText();
					if (!flag3)
					{
						RowFocusChangedEventArgs e2 = new RowFocusChangedEventArgs(e.RowNumber);
						this.dw_tree_RowFocusChanged(sender, e2);
					}
				}
			}
		}

		public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
		{
			string text = string.Empty;
			base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
			bool flag = this.dw_1.il_CurrentRow > 0 && this.dw_1.RowCount > 0;
			if (flag)
			{
				// A null provider is treated as empty, and ModifyChildStyle ignores the empty
				// value.
				text = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider"));
				this.ModifyChildStyle(text);
			}
		}

		/// <summary>
		/// Switches the detail "barcode" column between a drop-down and a plain edit, based on the
		/// header type. Nothing happens when the type is unchanged or empty.
		/// </summary>
		public void ModifyChildStyle(string ls_type)
		{
			string left = string.Empty;
			string text = string.Empty;
			string text2 = string.Empty;
			DataWindowChild dataWindowChild = null;
			bool flag = ls_type == this.is_type;
			if (!flag)
			{
				bool flag2 = ls_type == string.Empty;
				if (!flag2)
				{
					// is_type is cached before the type is checked, so an unknown type gets the
					// plain-edit style only once.
					this.is_type = ls_type;
					string text3 = ls_type;
					string a = text3;
					if (!(a == "供应商"))
					{
						if (a == "类别")
						{
							left = "d_dddw_comm_sort";
						}
					}
					else
					{
						left = "d_dddw_provider";
					}
					// Redraw stays off across the series of Modify calls, and SetRedrawOn below
					// always runs on both branches.
					this.dw_2.SetRedrawOff();
					bool flag3 = left != string.Empty;
					if (flag3)
					{
						this.dw_2.Modify(string.Format("barcode.dddw.name='{0}'", left));
						this.dw_2.Modify("barcode.dddw.displaycolumn=name");
						this.dw_2.Modify("barcode.dddw.datacolumn=code");
						this.dw_2.Modify("barcode.dddw.allowedit=yes");
						this.dw_2.Modify("barcode.dddw.AutoRetrieve=yes");
						this.dw_2.Modify("barcode.width='896'");
						dataWindowChild = this.dw_2.GetChild("barcode");
						// The drop-down is filled from a cached CSV file under
						// temp\<corpid>_d_dddw_data\<name>.txt. If that file is missing, the list
						// is left empty even though AutoRetrieve is set.
						dataWindowChild.Reset();
						text2 = NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + left + ".txt";
						bool flag4 = File.Exists(text2);
						if (flag4)
						{
							dataWindowChild.ImportFile(text2, FileSaveAsType.Csv);
						}
					}
					else
					{
						// Any type other than the two named ones turns the drop-down back into a
						// free-text edit and narrows the column from 896 to 380.
						string[] array = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(new char[]
						{
							' '
						});
						string[] array2 = array;
						for (int i = 0; i < array2.Length; i++)
						{
							string text4 = array2[i];
							bool flag5 = text4 == string.Empty;
							if (!flag5)
							{
								this.dw_2.Modify("barcode." + text4);
							}
						}
						this.dw_2.Modify("barcode.width='380'");
					}
					this.dw_2.SetRedrawOn();
				}
			}
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string left = string.Empty;
			string text = string.Empty;
			List<xdic> list = null;
			xdic xdic = new xdic();
			StringBuilder stringBuilder = new StringBuilder();
			string str = string.Empty;
			string dirPath = string.Empty;
			bool flag = sender is ToolStripMenuItem;
			if (flag)
			{
				left = (sender as ToolStripMenuItem).Text;
			}
			string a = left;
			string a2 = a;
			if (a2 == "食品口味设置")
			{
				// Only these two code classes can be edited in the dialog. The same list is also
				// written to the drop-down cache file.
				List<xdic> list2 = new List<xdic>
				{
					new xdic(new object[]
					{
						"code",
						"CT",
						"name",
						"[CT]食品口味项目"
					}),
					new xdic(new object[]
					{
						"code",
						"CU",
						"name",
						"[CU]食品小料项目"
					})
				};
				List<xdic> list3 = list2;
				str = ForestJson.to_result(list3, "ALL", "\t");
				dirPath = NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\";
				bool flag2 = !Directory.Exists(dirPath);
				if (flag2)
				{
					Directory.CreateDirectory(dirPath);
				}
				dirPath += "d_dddw_payment_class.txt";
				File.WriteAllText(dirPath, str);
				// Builds the IN list from the codes, for example "'CT','CU'". The same string is
				// reused by the disable statement below.
				str = "'" + string.Join("','", from row in list3
				select row.GetString("code") into s
				select s) + "'";
				text = "select * from code_list where class in (" + str + ") and state='正常'";
				list = (this.zg.GetSQLJSon(text) as List<xdic>);
				w_basic_edition w_basic_edition = new w_basic_edition();
				w_basic_edition.is_corpid = SYS.corpid;
				w_basic_edition.is_LibraryList = this.is_LibraryList;
				w_basic_edition.DataWindowObject = "dw_code_list_edition1";
				w_basic_edition.FormTitle = "修改前,请了解修改规则";
				w_basic_edition.Width = 800;
				w_basic_edition.Tag = list;
				bool flag3 = w_basic_edition.ShowDialog() == DialogResult.OK;
				if (flag3)
				{
					// Rows with an empty class, code or name are dropped before saving, so
					// clearing any one of them removes that row.
					List<xdic> list4 = (w_basic_edition.Tag as List<xdic>).FindAll((xdic row) => row.GetString("class") != string.Empty && row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);
					bool flag4 = list4 == null;
					if (!flag4)
					{
						// Every code in both classes is disabled first. The replace statement then
						// reactivates only the rows still in the edited list. Both statements run
						// in one transaction, so a failure leaves the old list as it was.
						text = "update code_list set state='禁用' where class in (" + str + ");";
						stringBuilder.AppendLine(text);
						bool flag5 = list4 != null && list4.Count > 0;
						if (flag5)
						{
							// Only the length is checked here, even though the message asks for
							// digits as well. On failure, nothing has been executed yet.
							List<xdic> list5 = list4.FindAll((xdic row) => row.GetString("code").Length != 4);
							bool flag6 = list5 != null && list5.Count > 0;
							if (flag6)
							{
								MsgBox.ShowError("代码必须为数字且长度为4!", new object[0]);
								return;
							}
							foreach (xdic dic in list4)
							{
								dic["corpid"] = SYS.corpid;
							}
							text = ForestJson.to_sql(list4, "code_list", "replace", "corpid,class,code,name,option1_c,state,notes", "", ";", 0);
							stringBuilder.AppendLine(text);
						}
						bool flag7 = this.zg.ExecuteSQLTransaction(stringBuilder.ToString());
						if (flag7)
						{
							MsgBox.Show("数据保存成功!");
						}
						else
						{
							MsgBox.ShowError("数据保存失败:" + this.zg.ErrorMessage, new object[0]);
						}
					}
				}
			}
			else
			{
				base.RightMenuClicked(sender, e);
			}
		}

		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			List<xdic> list = null;
			object commodityList = null;
			xdic xdic = null;
			string text = string.Empty;
			string text2 = string.Empty;
			int num = e.RowNumber;
			bool flag = false;
			string str = string.Empty;
			string left = string.Empty;
			string text3 = string.Empty;
			int num2 = 0;
			double num3 = 0.0;
			string text4 = string.Empty;
			string text5 = string.Empty;
			// Detail edits are rejected until the header row has an id and a type ("provider").
			string text6 = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			bool flag2 = text6 == string.Empty;
			if (flag2)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
			}
			else
			{
				text3 = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider"));
				bool flag3 = text3 == string.Empty;
				if (flag3)
				{
					MessageBox.Show("请先设置折扣类型！");
					e.Action = ItemChangedAction.Reject;
				}
				else
				{
					string columnName = e.ColumnName;
					string a = columnName;
					bool flag4 = a == "barcode";
					if (flag4)
					{
						bool flag5 = text3 == "商品";
						if (flag5)
						{
							bool flag6 = !this.IsAppEvent;
							if (flag6)
							{
								// GetCommodityList may return a cancel marker, a list of matches,
								// or something else. Anything other than a list leaves list null,
								// which is reported as an invalid code.
								commodityList = this.GetCommodityList(e.Data, xdic, true);
								bool flag7 = (commodityList is xdic) && (commodityList as xdic).GetString("code") == "cancel";
								if (flag7)
								{
									e.Action = ItemChangedAction.Reject;
									return;
								}
								bool flag8 = commodityList is List<xdic>;
								if (flag8)
								{
									list = (commodityList as List<xdic>);
								}
							}
							else
							{
								bool flag9 = this.dw_commodity_list.RowCount > 0;
								if (flag9)
								{
									list = this.dw_commodity_list.ExportJson(1, 1, "", "");
								}
							}
							bool flag10 = list == null;
							if (flag10)
							{
								// xdic is still null at this point, so the message falls back to
								// the fixed text.
								text = xdic?.GetString("Errmsg");
								bool flag11 = string.IsNullOrEmpty(text);
								if (flag11)
								{
									text = "无效的商品编号";
								}
								e.Action = ItemChangedAction.Reject;
								throw new WarningException(text);
							}
							xdic = this.NewRequestJson("", xdic);
							foreach (xdic xdic2 in list)
							{
								xdic["code"] = xdic2["code"];
								xdic["barcode"] = xdic2["main_barcode"];
								xdic["nature"] = xdic2["nature"];
								xdic2["comm_costprice"] = xdic2["costprice"];
								xdic2["comm_rate"] = xdic2["rate"];
								string commodityInfo = this.zg.GetCommodityInfo(xdic);
								bool flag12 = this.zg.IsCompleted != 1;
								if (flag12)
								{
									bool isShowAlert = this.zg.IsShowAlert;
									if (!isShowAlert)
									{
										throw new Exception(this.zg.ErrorMessage);
									}
									e.Action = ItemChangedAction.Reject;
									return;
								}
								else
								{
									xdic xdic3 = xjson.to_object(commodityInfo) as xdic;
									xdic3.Remove("barcode");
									foreach (KeyValuePair<string, object> keyValuePair in xdic3)
									{
										xdic2[keyValuePair.Key] = keyValuePair.Value;
									}
									// When no special price is set, it is derived from a discount
									// between 0 and 100. For example, price 12.50 with agio 80
									// gives spec_price 10.00.
									bool flag13 = xdic2.GetDecimal("spec_price") <= 0m && xdic2.GetDecimal("agio") > 0m && xdic2.GetDecimal("agio") < 100m;
									if (flag13)
									{
										xdic2["spec_price"] = Math.Round(xdic2.GetDecimal("price") * xdic2.GetDecimal("agio") * 0.01m, 2);
									}
									// Status flags are set only when they are absent, so values
									// that came back from the lookup are kept.
									bool flag14 = xdic2.ContainsKey("spec_price") && xdic2.GetDecimal("spec_price") > 0m && !xdic2.ContainsKey("price_statu");
									if (flag14)
									{
										xdic2["price_statu"] = 1;
									}
									bool flag15 = xdic2.ContainsKey("spec_costprice") && xdic2.GetDecimal("spec_costprice") > 0m && !xdic2.ContainsKey("cost_statu");
									if (flag15)
									{
										xdic2["cost_statu"] = 1;
									}
									bool flag16 = !this.VerifyCommodityInfo(xdic2, null, null);
									if (flag16)
									{
										e.Action = ItemChangedAction.Reject;
										return;
									}
									text2 = xdic2.GetString("code");
									bool flag17 = text2 == string.Empty;
									if (!flag17)
									{
										object commodityInfoEx = this.GetCommodityInfoEx(this.zg, xdic2);
										bool flag18 = commodityInfoEx != null;
										if (flag18)
										{
											object[] array = null;
											if (commodityInfoEx is xdic)
											{
												array = new object[]
												{
													commodityInfoEx as xdic
												};
											}
											else if (commodityInfoEx is object[])
											{
												array = (commodityInfoEx as object[]);
											}
											else if (commodityInfoEx is IList<object>)
											{
												array = (commodityInfoEx as IList<object>).ToArray<object>();
											}
											bool flag19 = array != null && array.Length != 0;
											if (flag19)
											{
												foreach (KeyValuePair<string, object> keyValuePair2 in (array[0] as xdic))
												{
													xdic2[keyValuePair2.Key] = keyValuePair2.Value;
												}
											}
										}
										// The first match fills the edited row. Each later match
										// gets a new row appended, because num has been advanced
										// past e.RowNumber.
										bool flag20 = num > e.RowNumber;
										if (flag20)
										{
											num = this.dw_2.InsertRow(0);
										}
										flag = this.DataWindowCheckBeforeChanged(this.dw_2, num, e.ColumnName, text2, ref text);
										bool flag21 = !flag;
										if (flag21)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										left = text2;
										xdic2["barcode"] = text2;
										// The line code is the row number times 100, padded to 4
										// digits. Row 3 gives "0300", and row 100 gives "10000",
										// which is not padded.
										text2 = (num * 100).ToString().PadLeft(4, '0');
										this.dw_2.SetItemString(num, "code", text2);
										this.dw_2.SetItemString(num, "barcode", left);
										// The values were already written directly, so the typed
										// text is rejected while focus can still move.
										e.Action = ItemChangedAction.RejectAndAllowFocusChange;
										str += ",code,barcode";
										flag = this.SetDataWindowCommodityInfo(this.dw_2, num, xdic2, false, str);
										bool flag22 = !flag;
										if (flag22)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										flag = this.SetDataWindowCommodityExInfo(this.dw_2, num, xdic2);
										bool flag23 = !flag;
										if (flag23)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										foreach (object obj in this.dw_chi)
										{
											n_dwobject n_dwobject = (n_dwobject)obj;
											bool flag24 = n_dwobject.Name == "dw_2";
											if (flag24)
											{
												bool flag25 = n_dwobject.DataWindowObjectExists("corpid");
												if (flag25)
												{
													n_dwobject.SetItemString(num, "corpid", SYS.corpid);
												}
												bool flag26 = this.is_keycolumn != string.Empty && this.dw_main.DataWindowObjectExists(this.is_keycolumn);
												if (flag26)
												{
													text6 = (this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, this.is_keycolumn) ? string.Empty : this.dw_main.GetItemString(this.dw_main.il_CurrentRow, this.is_keycolumn));
													n_dwobject.SetItemString(num, this.is_keycolumn, text6);
												}
												break;
											}
										}
										// The row count advances only for matches with a non-empty
										// code, so matches without a code get no row.
										num++;
									}
								}
							}
							// Scrolls to the last row that was filled.
							bool flag27 = num >= e.RowNumber + 1;
							if (flag27)
							{
								this.dw_2.ScrollToRow(num - 1);
							}
						}
						else
						{
							num2 = e.RowNumber;
							bool flag28 = this.dw_2.DataWindowColumnExists("nd");
							if (flag28)
							{
								num3 = (this.dw_2.IsItemNull(num2, "nd") ? 0.0 : this.dw_2.GetItemDouble(num2, "nd"));
								bool flag29 = num3 <= 0.0;
								if (flag29)
								{
									// For non-commodity types, "nd" and "TICK" default to the row
									// number times 100, and "kd" defaults to a new lowercase GUID.
									// Existing positive or non-empty values are kept.
									num3 = (double)(num2 * 100);
									this.dw_2.SetItemDouble(num2, "nd", num3);
								}
							}
							bool flag30 = this.dw_2.DataWindowColumnExists("kd");
							if (flag30)
							{
								text4 = (this.dw_2.IsItemNull(num2, "kd") ? string.Empty : this.dw_2.GetItemString(num2, "kd"));
								bool flag31 = text4 == string.Empty;
								if (flag31)
								{
									this.dw_2.SetItemString(num2, "kd", Guid.NewGuid().ToString().ToLower());
								}
							}
							bool flag32 = this.dw_2.DataWindowColumnExists("TICK");
							if (flag32)
							{
								num3 = (this.dw_2.IsItemNull(num2, "TICK") ? 0.0 : this.dw_2.GetItemDouble(num2, "TICK"));
								bool flag33 = num3 <= 0.0;
								if (flag33)
								{
									num3 = (double)(num2 * 100);
									this.dw_2.SetItemDouble(num2, "TICK", num3);
								}
							}
							DataWindowChild child = this.dw_2.GetChild("barcode");
							bool flag34 = child == null;
							if (flag34)
							{
								return;
							}
							text5 = "code='" + e.Data + "'";
							// The entered value must exist in the current drop-down list. An empty
							// list rejects every entry.
							num = child.FindRow(text5, 1, child.RowCount);
							bool flag35 = num <= 0;
							if (flag35)
							{
								MessageBox.Show("无效的数据输入");
								e.Action = ItemChangedAction.Reject;
								return;
							}
							num = e.RowNumber;
							text2 = (num * 100).ToString().PadLeft(4, '0');
							this.dw_2.SetItemString(num, "code", text2);
						}
						this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
						this.dw_2.SetItemString(e.RowNumber, "id", text6);
					}
					else
					{
						base.dw_2_ItemChanged(sender, e);
					}
				}
			}
		}

		public override void dw_2_DoubleClick(object sender, EventArgs e)
		{
			bool flag = this.dw_2.CurrentBand != BandType.Detail;
			if (flag)
			{
				base.dw_2_DoubleClick(sender, e);
			}
			else
			{
				// The base double-click handler is skipped only for a valid detail row on
				// "item_target".
				bool flag2 = this.dw_2.il_CurrentRow <= 0 || this.dw_2.il_CurrentRow > this.dw_2.RowCount;
				if (flag2)
				{
					base.dw_2_DoubleClick(sender, e);
				}
				else
				{
					bool flag3 = this.dw_2.CurrentObject != "item_target";
					if (flag3)
					{
						base.dw_2_DoubleClick(sender, e);
					}
				}
			}
		}

		public string is_type = string.Empty;
	}
}
