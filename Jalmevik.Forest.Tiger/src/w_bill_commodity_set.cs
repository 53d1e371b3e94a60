/*
 * Sets up a bill window in which the header's provider value decides how the detail barcode column
 * behaves and how detail rows are filled. When tree row focus changes, the current header row's
 * provider is passed to ModifyChildStyle. That method turns barcode into a dropdown loaded from a
 * cached CSV file, or gives it plain edit attributes, and is_type remembers the last style applied
 * so that repeat calls do nothing. dw_2_ItemChanged accepts a barcode only after the header has an
 * id and a provider. With provider 商品 it writes one row per matched commodity; with any other
 * provider the value must match a dropdown code. A context menu entry opens an editor for the CT
 * and CU code lists and saves the result in one batch.
 */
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
	internal class w_bill_commodity_set : w_basic_zgbill
	{
		/// <summary>
		/// barcode becomes dw_2's first column, and the m_savexls and m_import entries are appended
		/// to the comma-separated menu list.
		/// </summary>
		public w_bill_commodity_set()
		{
			this.dw_2.is_FirstColumn = "barcode";
			this.is_MenuItems += ",m_savexls,m_import";
		}

		public override void ue_initializtion()
		{
			// When CenterID is set, the entries for new, save, delete, verify and cancel are
			// removed from the menu.
			if (this.CenterID != string.Empty)
			{
				this.RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
			}
			// Bill identity, procedures and table names are set before base.ue_initializtion runs;
			// the DataWindow objects are assigned after it.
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
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_commodity_set_fath";
			this.dw_2.DataWindowObject = "dw_bill_commodity_set_chi";
			this.dw_3.DataWindowObject = "dw_bill_commodity_set_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_commodity_set_fath_tree";
			// dw_2's find expression matches detail rows whose code is null or empty.
			this.dw_2.is_FindStr = "isnull(code) or code=''";
			// dw_tree and dw_3 share dw_1's rows, so the blank header row inserted next shows in
			// all three.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}

		/// <summary>
		/// The added item's title is the same text that RightMenuClicked compares with the clicked
		/// menu item.
		/// </summary>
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
			// Only provider edits that the base handler has not rejected are handled here.
			// AcceptText commits the new value first, so later GetItemString calls on provider see
			// it and not the old one.
			if (e.Action != ItemChangedAction.Reject)
			{
				string columnName = e.ColumnName;
				if (columnName == "provider")
				{
					if (this.dw_1.AcceptText())
					{
						RowFocusChangedEventArgs e2 = new RowFocusChangedEventArgs(e.RowNumber);
						this.dw_tree_RowFocusChanged(sender, e2);
					}
				}
			}
		}

		/// <summary>
		/// After the base handling, the current header row's provider is passed to
		/// ModifyChildStyle, with an empty string used when it is null. Nothing happens when dw_1
		/// has no current row.
		/// </summary>
		public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
		{
			string ls_provider = string.Empty;
			base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
			if (this.dw_1.il_CurrentRow > 0 && this.dw_1.RowCount > 0)
			{
				ls_provider = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider"));
				this.ModifyChildStyle(ls_provider);
			}
		}

		/// <summary>
		/// Restyles dw_2's barcode column according to ls_type. An empty value, or the value
		/// already held in is_type, leaves the column untouched. 供应商 selects d_dddw_provider and 类别
		/// selects d_dddw_comm_sort; any other value applies plain edit attributes and a 380 width.
		/// Example: a call with 类别 after 供应商 switches the column to d_dddw_comm_sort and stores 类别,
		/// and a second call with 类别 returns at once.
		/// </summary>
		public void ModifyChildStyle(string ls_type)
		{
			string ls_dddw = string.Empty;
			string ls_file = string.Empty;
			DataWindowChild dataWindowChild = null;
			if (ls_type != this.is_type)
			{
				if (ls_type != string.Empty)
				{
					// is_type is updated before the column is restyled, so the next call with the
					// same type is skipped.
					this.is_type = ls_type;
					if (ls_type != "供应商")
					{
						if (ls_type == "类别")
						{
							ls_dddw = "d_dddw_comm_sort";
						}
					}
					else
					{
						ls_dddw = "d_dddw_provider";
					}
					// Redraw stays off while the column's attributes change and is turned back on
					// at the end.
					this.dw_2.SetRedrawOff();
					if (ls_dddw != string.Empty)
					{
						// The dropdown stores the child's code column in barcode and displays its
						// name column.
						this.dw_2.Modify(string.Format("barcode.dddw.name='{0}'", ls_dddw));
						this.dw_2.Modify("barcode.dddw.displaycolumn=name");
						this.dw_2.Modify("barcode.dddw.datacolumn=code");
						this.dw_2.Modify("barcode.dddw.allowedit=yes");
						this.dw_2.Modify("barcode.dddw.AutoRetrieve=yes");
						this.dw_2.Modify("barcode.width='896'");
						dataWindowChild = this.dw_2.GetChild("barcode");
						// The child is emptied and then refilled from a CSV file named after the
						// dropdown object, kept in the temp folder's per-corpid d_dddw_data
						// directory. When that file is missing, no import is done.
						dataWindowChild.Reset();
						ls_file = NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_dddw + ".txt";
						if (File.Exists(ls_file))
						{
							dataWindowChild.ImportFile(ls_file, FileSaveAsType.Csv);
						}
					}
					else
					{
						// Each space-separated setting becomes its own Modify call on barcode, and
						// empty entries are skipped.
						string[] ls_settings = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(new char[]
						{
							' '
						});
						for (int i = 0; i < ls_settings.Length; i++)
						{
							string ls_setting = ls_settings[i];
							if (ls_setting != string.Empty)
							{
								this.dw_2.Modify("barcode." + ls_setting);
							}
						}
						this.dw_2.Modify("barcode.width='380'");
					}
					this.dw_2.SetRedrawOn();
				}
			}
		}

		/// <summary>
		/// Handles the menu item whose text matches the title added in CreateMenuList; every other
		/// item goes to the base handler.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_text = string.Empty;
			string ls_sql = string.Empty;
			List<xdic> list = null;
			StringBuilder sqlBatch = new StringBuilder();
			string ls_classes = string.Empty;
			string dirPath = string.Empty;
			if (sender is ToolStripMenuItem)
			{
				ls_text = (sender as ToolStripMenuItem).Text;
			}
			if (ls_text == "食品口味设置")
			{
				// These are the two code-list classes edited here. Their codes feed both the
				// cached dropdown file and the SQL IN list.
				List<xdic> classes = new List<xdic>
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
				// The classes are written tab-separated into the per-corpid dropdown cache
				// directory, and the directory is created first if it does not exist.
				ls_classes = ForestJson.to_result(classes, "ALL", "\t");
				dirPath = NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\";
				if (!Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}
				dirPath += "d_dddw_payment_class.txt";
				File.WriteAllText(dirPath, ls_classes);
				// Builds the quoted IN list from the class codes, which gives 'CT','CU'.
				ls_classes = "'" + string.Join("','", from row in classes
				select row.GetString("code")) + "'";
				ls_sql = "select * from code_list where class in (" + ls_classes + ") and state='正常'";
				// Only rows with state 正常 are loaded into the editor. The rows reach the dialog
				// and come back through its Tag.
				list = (this.zg.GetSQLJSon(ls_sql) as List<xdic>);
				w_basic_edition lw_edition = new w_basic_edition();
				lw_edition.is_corpid = SYS.corpid;
				lw_edition.is_LibraryList = this.is_LibraryList;
				lw_edition.DataWindowObject = "dw_code_list_edition1";
				lw_edition.FormTitle = "修改前,请了解修改规则";
				lw_edition.Width = 800;
				lw_edition.Tag = list;
				if (lw_edition.ShowDialog() == DialogResult.OK)
				{
					// A row returned from the dialog is kept only when its class, code and name
					// are all non-empty.
					List<xdic> rows = (lw_edition.Tag as List<xdic>).FindAll((xdic row) => row.GetString("class") != string.Empty && row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);
					if (rows != null)
					{
						// The batch first sets every row of both classes to 禁用 and then replaces
						// the kept rows. A row removed in the dialog therefore stays disabled,
						// while each kept row is written with the state it carries.
						ls_sql = "update code_list set state='禁用' where class in (" + ls_classes + ");";
						sqlBatch.AppendLine(ls_sql);
						if (rows != null && rows.Count > 0)
						{
							// If any kept row's code is not exactly 4 characters long, for example
							// "12", the whole save stops before any SQL is sent.
							List<xdic> badRows = rows.FindAll((xdic row) => row.GetString("code").Length != 4);
							if (badRows != null && badRows.Count > 0)
							{
								MsgBox.ShowError("代码必须为数字且长度为4!", new object[0]);
								return;
							}
							foreach (xdic dic in rows)
							{
								// corpid is stamped on each row because it is one of the columns
								// the replace statement writes.
								dic["corpid"] = SYS.corpid;
							}
							ls_sql = ForestJson.to_sql(rows, "code_list", "replace", "corpid,class,code,name,option1_c,state,notes", "", ";", 0);
							sqlBatch.AppendLine(ls_sql);
						}
						// The disable and replace statements are sent together in one
						// ExecuteSQLTransaction call, and its result decides which message is
						// shown.
						if (this.zg.ExecuteSQLTransaction(sqlBatch.ToString()))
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

		/// <summary>
		/// Validates and fills a detail row when barcode is edited, and sends other columns to the
		/// base handler. A header id and a provider must exist first; otherwise the edit is
		/// rejected with a message. With provider 商品, the entry is resolved to commodities, and
		/// each one is enriched from the server and written to its own row. With any other
		/// provider, the entry must match a code in barcode's dropdown child.
		/// </summary>
		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			List<xdic> list = null;
			object commodityList = null;
			xdic request = null;
			string ls_msg = string.Empty;
			string ls_code = string.Empty;
			int li_row = e.RowNumber;
			bool lb_ok = false;
			string ls_dropcolumn = string.Empty;
			string ls_barcode = string.Empty;
			string ls_provider = string.Empty;
			int li_edit_row = 0;
			double ld_value = 0.0;
			string ls_kd = string.Empty;
			string ls_find = string.Empty;
			string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
			}
			else
			{
				ls_provider = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider"));
				if (ls_provider == string.Empty)
				{
					MessageBox.Show("请先设置折扣类型！");
					e.Action = ItemChangedAction.Reject;
				}
				else
				{
					string columnName = e.ColumnName;
					if (columnName == "barcode")
					{
						if (ls_provider == "商品")
						{
							// Typed input is resolved through GetCommodityList. During an
							// application-raised event, the candidates are exported from
							// dw_commodity_list instead, provided it has rows.
							if (!this.IsAppEvent)
							{
								commodityList = this.GetCommodityList(e.Data, request, true);
								// A returned xdic whose code is cancel rejects the edit without a
								// message.
								if ((commodityList is xdic) && (commodityList as xdic).GetString("code") == "cancel")
								{
									e.Action = ItemChangedAction.Reject;
									return;
								}
								if (commodityList is List<xdic>)
								{
									list = (commodityList as List<xdic>);
								}
							}
							else
							{
								if (this.dw_commodity_list.RowCount > 0)
								{
									list = this.dw_commodity_list.ExportJson(1, 1, "", "");
								}
							}
							// With no candidates, the edit is rejected and a WarningException
							// carries the message.
							if (list == null)
							{
								// request is still null at this point, so the message falls back to
								// the fixed text.
								ls_msg = request?.GetString("Errmsg");
								if (string.IsNullOrEmpty(ls_msg))
								{
									ls_msg = "无效的商品编号";
								}
								e.Action = ItemChangedAction.Reject;
								throw new WarningException(ls_msg);
							}
							request = this.NewRequestJson("", request);
							foreach (xdic commodity in list)
							{
								// Each commodity's code, main barcode and nature go into the
								// request. Its costprice and rate are copied to the comm_ fields
								// before the server values are merged.
								request["code"] = commodity["code"];
								request["barcode"] = commodity["main_barcode"];
								request["nature"] = commodity["nature"];
								commodity["comm_costprice"] = commodity["costprice"];
								commodity["comm_rate"] = commodity["rate"];
								string commodityInfo = this.zg.GetCommodityInfo(request);
								// When the lookup is incomplete, the error is thrown unless
								// IsShowAlert is set; in that case the edit is only rejected.
								if (this.zg.IsCompleted != 1)
								{
									if (!this.zg.IsShowAlert)
									{
										throw new Exception(this.zg.ErrorMessage);
									}
									e.Action = ItemChangedAction.Reject;
									return;
								}
								else
								{
									xdic info = xjson.to_object(commodityInfo) as xdic;
									// barcode is removed from the server reply so the merge leaves
									// the commodity's barcode alone; every other key overwrites
									// the commodity's entry.
									info.Remove("barcode");
									foreach (KeyValuePair<string, object> entry in info)
									{
										commodity[entry.Key] = entry.Value;
									}
									// A missing special price is derived from an agio strictly
									// between 0 and 100. For example, price 20 with agio 85 gives
									// 20 × 85 × 0.01 = 17.00, rounded to two decimals.
									if (commodity.GetDecimal("spec_price") <= 0m && commodity.GetDecimal("agio") > 0m && commodity.GetDecimal("agio") < 100m)
									{
										commodity["spec_price"] = Math.Round(commodity.GetDecimal("price") * commodity.GetDecimal("agio") * 0.01m, 2);
									}
									// Each status flag is set to 1 only when its positive value
									// exists and the flag is not already present.
									if (commodity.ContainsKey("spec_price") && commodity.GetDecimal("spec_price") > 0m && !commodity.ContainsKey("price_statu"))
									{
										commodity["price_statu"] = 1;
									}
									if (commodity.ContainsKey("spec_costprice") && commodity.GetDecimal("spec_costprice") > 0m && !commodity.ContainsKey("cost_statu"))
									{
										commodity["cost_statu"] = 1;
									}
									if (!this.VerifyCommodityInfo(commodity, null, null))
									{
										e.Action = ItemChangedAction.Reject;
										return;
									}
									ls_code = commodity.GetString("code");
									if (ls_code != string.Empty)
									{
										// Extended info may arrive as one xdic, an object array or
										// a list, and only its first element is merged into the
										// commodity.
										object commodityInfoEx = this.GetCommodityInfoEx(this.zg, commodity);
										if (commodityInfoEx != null)
										{
											object[] exRows = null;
											if (commodityInfoEx is xdic)
											{
												exRows = new object[]
												{
													commodityInfoEx as xdic
												};
											}
											else if (commodityInfoEx is object[])
											{
												exRows = (commodityInfoEx as object[]);
											}
											else if (commodityInfoEx is IList<object>)
											{
												exRows = (commodityInfoEx as IList<object>).ToArray<object>();
											}
											if (exRows != null && exRows.Length != 0)
											{
												foreach (KeyValuePair<string, object> exEntry in (exRows[0] as xdic))
												{
													commodity[exEntry.Key] = exEntry.Value;
												}
											}
										}
										// The first match fills the edited row. Each later match
										// gets a new row appended, because li_row has been advanced
										// past e.RowNumber.
										if (li_row > e.RowNumber)
										{
											li_row = this.dw_2.InsertRow(0);
										}
										// A false result from DataWindowCheckBeforeChanged for
										// this row and commodity code rejects the edit.
										lb_ok = this.DataWindowCheckBeforeChanged(this.dw_2, li_row, e.ColumnName, ls_code, ref ls_msg);
										if (!lb_ok)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										ls_barcode = ls_code;
										commodity["barcode"] = ls_code;
										// The row's code is its row number times 100, padded with
										// zeros to four characters. Row 3 gives 0300 and row 12
										// gives 1200, while row 100 gives 10000 because PadLeft
										// never shortens a string.
										ls_code = (li_row * 100).ToString().PadLeft(4, '0');
										this.dw_2.SetItemString(li_row, "code", ls_code);
										this.dw_2.SetItemString(li_row, "barcode", ls_barcode);
										// The values are set directly, so the typed text itself is
										// rejected while focus may still move on.
										e.Action = ItemChangedAction.RejectAndAllowFocusChange;
										ls_dropcolumn += ",code,barcode";
										lb_ok = this.SetDataWindowCommodityInfo(this.dw_2, li_row, commodity, false, ls_dropcolumn);
										if (!lb_ok)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										lb_ok = this.SetDataWindowCommodityExInfo(this.dw_2, li_row, commodity);
										if (!lb_ok)
										{
											e.Action = ItemChangedAction.Reject;
											return;
										}
										// The dw_chi member named dw_2 also gets corpid when it
										// has that column, and the key column value taken from
										// dw_main's current row.
										foreach (n_dwobject ldw_child in this.dw_chi)
										{
											if (ldw_child.Name == "dw_2")
											{
												if (ldw_child.DataWindowObjectExists("corpid"))
												{
													ldw_child.SetItemString(li_row, "corpid", SYS.corpid);
												}
												if (this.is_keycolumn != string.Empty && this.dw_main.DataWindowObjectExists(this.is_keycolumn))
												{
													ls_id = (this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, this.is_keycolumn) ? string.Empty : this.dw_main.GetItemString(this.dw_main.il_CurrentRow, this.is_keycolumn));
													ldw_child.SetItemString(li_row, this.is_keycolumn, ls_id);
												}
												break;
											}
										}
										li_row++;
									}
								}
							}
							// Scrolls to the last row filled. After a single match, li_row is
							// e.RowNumber + 1, so the view stays on the edited row.
							if (li_row >= e.RowNumber + 1)
							{
								this.dw_2.ScrollToRow(li_row - 1);
							}
						}
						else
						{
							// nd and TICK default to row × 100 when they are missing or not
							// positive, so row 4 gets 400. kd gets a new lowercase GUID when it is
							// empty. Each of these applies only if the column exists.
							li_edit_row = e.RowNumber;
							if (this.dw_2.DataWindowColumnExists("nd"))
							{
								ld_value = (this.dw_2.IsItemNull(li_edit_row, "nd") ? 0.0 : this.dw_2.GetItemDouble(li_edit_row, "nd"));
								if (ld_value <= 0.0)
								{
									ld_value = li_edit_row * 100;
									this.dw_2.SetItemDouble(li_edit_row, "nd", ld_value);
								}
							}
							if (this.dw_2.DataWindowColumnExists("kd"))
							{
								ls_kd = (this.dw_2.IsItemNull(li_edit_row, "kd") ? string.Empty : this.dw_2.GetItemString(li_edit_row, "kd"));
								if (ls_kd == string.Empty)
								{
									this.dw_2.SetItemString(li_edit_row, "kd", Guid.NewGuid().ToString().ToLower());
								}
							}
							if (this.dw_2.DataWindowColumnExists("TICK"))
							{
								ld_value = (this.dw_2.IsItemNull(li_edit_row, "TICK") ? 0.0 : this.dw_2.GetItemDouble(li_edit_row, "TICK"));
								if (ld_value <= 0.0)
								{
									ld_value = li_edit_row * 100;
									this.dw_2.SetItemDouble(li_edit_row, "TICK", ld_value);
								}
							}
							DataWindowChild child = this.dw_2.GetChild("barcode");
							if (child == null)
							{
								return;
							}
							// The typed value must equal a code in the barcode dropdown child.
							// FindRow returns 0 when nothing matches, and that rejects the edit.
							ls_find = "code='" + e.Data + "'";
							li_row = child.FindRow(ls_find, 1, child.RowCount);
							if (li_row <= 0)
							{
								MessageBox.Show("无效的数据输入");
								e.Action = ItemChangedAction.Reject;
								return;
							}
							li_row = e.RowNumber;
							ls_code = (li_row * 100).ToString().PadLeft(4, '0');
							this.dw_2.SetItemString(li_row, "code", ls_code);
						}
						// Reached only when the branch above did not return: corpid and the header
						// id are stamped on the edited row.
						this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
						this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
					}
					else
					{
						base.dw_2_ItemChanged(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// A double-click on item_target in a valid detail row does nothing; any other double-click
		/// goes to the base handler.
		/// </summary>
		public override void dw_2_DoubleClick(object sender, EventArgs e)
		{
			if (this.dw_2.CurrentBand != BandType.Detail)
			{
				base.dw_2_DoubleClick(sender, e);
			}
			else
			{
				if (this.dw_2.il_CurrentRow <= 0 || this.dw_2.il_CurrentRow > this.dw_2.RowCount)
				{
					base.dw_2_DoubleClick(sender, e);
				}
				else
				{
					if (this.dw_2.CurrentObject != "item_target")
					{
						base.dw_2_DoubleClick(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// Holds the last non-empty provider value applied by ModifyChildStyle, and is empty until
		/// the first such call.
		/// </summary>
		public string is_type = string.Empty;
	}
}
