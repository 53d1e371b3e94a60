/*
 * Starts a new shop bill by reusing the first header row in dw_1 whose id is empty, or appending
 * one, then stamping it with corp, organ, bill type, a server-issued bill id, the operator and the
 * record and business dates. The detail grid dw_2 is then filtered to that id, falling back to
 * blank-key rows and inserting a row if none remain, before ue_refresh runs. Redraw stays off
 * throughout and is restored in the finally block. The method returns false early when the bill
 * type, title or code is empty or the server returns no id.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_bill_shop_commodity.
	/// </summary>
	internal class w_bill_shop_commodity:w_bill_commodity
	{
		public w_bill_shop_commodity()
		{
		}
		public override bool ue_addtive()
		{
			string as_billid = string.Empty;
			string as_code = string.Empty;
			string as_date = string.Empty;
			string as_exp = string.Empty;
			int row = 0;
			//检测是否显示订单
			if(is_bill_type==string.Empty || is_bill_title==string.Empty) return false;
			if(is_bill_code==string.Empty) return false;


			try
			{
				dw_1.SetRedrawOff();
				// FindRow returns 0 when no header row has an empty id, and InsertRow(0) then
				// appends a new row at the end.
				row=dw_1.FindRow("(isnull(id) or id='')",1,dw_1.RowCount);
				if(row<=0) row=dw_1.InsertRow(0);
				dw_1.ScrollToRow(row);
				// When dw_3 shares dw_1's data, it is moved to the same row so both views stay in
				// step.
				if(dw_3.IsShardData) dw_3.ScrollToRow(row);
				dw_1.il_CurrentRow=row;
				if(dw_1.DataWindowColumnExists("corpid")) dw_1.SetItemString(row,"corpid",SYS.corpid);
				if(dw_1.DataWindowColumnExists("organ_code")) dw_1.SetItemString(row,"organ_code",SYS.organ_code);
				if(dw_1.DataWindowColumnExists("bill_type")) dw_1.SetItemString(row,"bill_type",is_bill_type);
				string id = string.Empty;
				// The id comes from the server's bill number for the bill code and title, as
				// w_basic_bill's 新增 takes it, so bills started together get their own ids.
				id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
				if(id == string.Empty) 
				{
					MessageBox.Show("获取票据号失败:" + zg.ErrorMessage,"错误");
					return false;
				}
				dw_1.SetItemString(row,"id",id);
				// The operator name is cut to at most 10 characters, so a 14-character name keeps
				// only its first 10.
				if(dw_1.DataWindowColumnExists("operator")) dw_1.SetItemString(dw_1.il_CurrentRow,"operator",op_name.Substring(0,op_name.Length>10?10:op_name.Length));
				if(dw_1.DataWindowColumnExists("recdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow,"recdate",DateTime.Now);
				if(dw_1.DataWindowColumnExists("busdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow,"busdate",GetDefaultBusdate());
				if(DefaultControl != null) 
				{
					DefaultControl.Focus();
				}
				else 
				{
					dw_1.Focus();
				}
				is_billid = id;
				ib_verify = false; // a new bill is not verified: it takes typing and 审核, as w_basic_bill's 新增 has it
				SetControlStyle(null);
				ue_setMenu("m_verify", "enabled", "true");
				ue_setMenu("m_cancel", "enabled", "false");
				try 
				{
					// The filter matches the id as stored or in upper case, so bill id "ab12"
					// matches rows holding 'ab12' or 'AB12'.
					dw_2.SetFilter("(id='" + is_billid + "' or id=upper('" + is_billid + "'))");
					dw_2.Filter();
					if(dw_2.RowCount==0)
					{
						// With no detail rows for this bill, blank-key rows are shown instead,
						// using the first of id, code or card_id that exists; if none exists, the
						// bill-id filter stays.
						if(dw_2.DataWindowColumnExists("id")) 
						{
							as_exp = "id='' or isnull(id) ";
						}
						else if(dw_2.DataWindowColumnExists("code"))
							as_exp = "code='' or isnull(code) ";
						else if(dw_2.DataWindowColumnExists("card_id")) 
							as_exp = "card_id='' or isnull(card_id) ";

						if(as_exp != string.Empty) 
						{
							dw_2.SetFilter(as_exp);
							dw_2.Filter();
						}
					}
				}
				catch (Exception e)
				{
					throw new Exception(WindowName+"\r\n" + e.Message + "\r\n" + e.StackTrace);
				}

				// Ensures there is at least one detail row to type into.
				if(dw_2.RowCount==0) dw_2.InsertRow(0);
				BillRetrieved.Add(id);
				ue_refresh();
			}
			catch (Exception e)
			{
				// Any failure is rethrown with an empty message and the original exception kept as
				// the inner exception.
				throw new Exception("",e);
			}
			finally
			{
				dw_1.SetRedrawOn();
			}
			return true;
		}
	}
}
