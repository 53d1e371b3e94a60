/*
 * Looks up a typed commodity code or barcode, fills dw_1 with one row for each department listed
 * in txtDepart, and on confirm copies the chosen rows into dw_2 of the owning w_bill_moveapply.
 * OnLoad reads the xdic in Tag into bf. Its "moreorgan" value seeds txtDepart, and the department
 * picker rewrites it. bc collects every row sent over successive confirms, so a commodity already
 * sent is rejected on a later lookup. Queries go through zg, and hc adds per-department stock when
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public partial class w_commodity_fh : wpfc_w_response
	{
		private Panel panel1;
		private n_dwobject dw_1;
		private Label label1;
		private TextBox txtCode;
		private Button cmbCancel;
		private Button cmbEnter;
		private TextBox txtDepart;
		private Label label2;
		/// <summary>
		/// Rows confirmed so far: null until the first confirm, after which it only grows.
		/// </summary>
		public List<g.xdic> bc = null;
		public xdic bf = null;
        /// <summary>
        /// When null, the per-department stock query in the key handler is skipped.
        /// </summary>
        public HttpConnection hc = null;
		public w_commodity_fh()
		{
			InitializeComponent();
			this.txtCode.KeyDown += new System.Windows.Forms.KeyEventHandler(txtCode_TextChanged);
			this.txtDepart.DoubleClick += new System.EventHandler(this.txtDepart_DoubleClick);
			this.cmbEnter.Click += new System.EventHandler(this.cmbEnter_Click);
			this.cmbCancel.Click += new System.EventHandler(this.cmbCancel_Click);
		}

		/// <summary>
		/// Doubles backslashes and single quotes so the value can sit inside a quoted SQL literal,
		/// so O'Neil becomes O''Neil; null becomes an empty string.
		/// </summary>
		private static string SqlText(string value)
		{
			if (value == null)
				return string.Empty;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Tag must hold an xdic before the form loads, because bf is read below and in every
			// handler.
			bf = Tag as xdic;
			dw_1.LibraryList = is_LibraryList;
			dw_1.DataWindowObject = "dw_commodity_fh";
			dw_1.is_FirstColumn = "amount";
			dw_1.is_LastColumn = "amount";
			txtDepart.Text = bf.GetString("moreorgan");
			DataWindowChildLoadInfo(null, dw_1, "", "local", "NO", "no");
			
		}
		public virtual void txtCode_TextChanged(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			string sql = string.Empty;
			string ls_code = string.Empty;
			string code = string.Empty;
			string bm = string.Empty;
			List<g.xdic> list = null;
			// Only Enter or Tab starts a lookup; any other key is ignored.
			if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Tab)
				return;
			// With no departments chosen, the picker opens instead, and the user must press Enter
			// again.
			if (txtDepart.Text == string.Empty)
			{
				txtDepart_DoubleClick(null, null);
				return;
			}
			code = txtCode.Text.Trim();
			sql = string.Format("select 1 from commodity where code='{0}'", SqlText(code));
			bm = zg.GetString(sql);
			if (bm != string.Empty)
			{
				ls_code = code;
			}
			else
			{
				sql = string.Format("select code from comm_barcode where barcode='{0}'", SqlText(code));
				ls_code = zg.GetString(sql);
				// Fallback order: exact commodity code, exact barcode, PLU number, then barcode
				// suffix.
				if (ls_code == string.Empty)
				{
					// A code of up to five digits is tried as a PLU, so "123" queries plu=123; it
					// is left unquoted because it is numeric.
					if (code.Length <= 5 && base_function.IsNumber(code))
					{
						sql = string.Format("select code from sh_tld where plu={0}", code);
						ls_code = zg.GetString(sql);
					}
				}
				if (ls_code == string.Empty)
				{
					// Six or more digits are matched as a barcode suffix, accepted only when
					// exactly one barcode ends with them.
					if (code.Length >= 6 && base_function.IsNumber(code))
					{
						sql = string.Format("select code from comm_barcode where barcode like '%{0}'", SqlText(code));
						list = zg.GetSQLJSon(sql) as List<g.xdic>;
						if (list != null && list.Count == 1)
							ls_code = list[0].GetString("code");
					}
				}
				if(ls_code==string.Empty)
				{
					System.MsgBox.ShowError("无效的商品资料!");
					txtCode.Focus();
					return;
				}
			}
			List<g.xdic> aa = bc == null ? null : bc.FindAll(row => row.GetString("code") == ls_code);
			if(aa!=null && aa.Count>0)
			{
				System.MsgBox.ShowError("该商品本单已进行过分货!");
				txtCode.Focus();
				return;
			}
			dw_1.SetRedrawOff();
			dw_1.Reset();
			// Wrapping both the list and each code in commas matches whole codes only: ",01,02,"
			// matches code 02 but not 0. Each row gets the bill id, a fresh uuid as kd, and tick
			// 100.
			sql = string.Format(@"select
				1 as ifchoosed,
				'{2}' as id,
				sys_depart.code as depart,
				commodity.code,
				commodity.main_barcode as barcode,
				commodity.name,
				commodity.unit,
				commodity.spec,
				commodity.sort,
				commodity.costprice,
				commodity.price,
				uuid() as kd,
				100 as tick
			from sys_depart,commodity
			where commodity.code='{0}' and ',{1},' like concat('%,',sys_depart.code,',%')
			order by sys_depart.code", SqlText(ls_code), SqlText(txtDepart.Text), bf.GetString("id"));
			list = zg.GetSQLJSon(sql) as List<g.xdic>;
			dw_1.ImportJson(list);
			// Stock of the department in bf's "export" is shown as header text on dw_1.
			sql = string.Format("select sum(amount) from cur_stock where code='{0}' and depart='{1}'", SqlText(ls_code), bf.GetString("export"));
			bm = zg.GetString(sql);
			dw_1.Modify("t_amount.text='配送库存:" + bm + "'");
            if (hc != null) {
                sql = string.Format("select depart,sum(amount) as stock_amou from cur_stock where code='{0}' and ',{1},' like concat('%,',cur_stock.depart,',%') ", SqlText(ls_code), SqlText(txtDepart.Text));
                list = hc.GetSQLJSon(sql) as List<g.xdic>;
                dw_1.UpdateFromJson(list, "depart", "stock_amou", "", 0, 0);
            }
			// Moves focus to the amount column of the first row so entry can start at once.
			if(dw_1.RowCount>0)
			{
				this.ActiveControl = dw_1;
				dw_1.ScrollToRow(1);
				dw_1.SetColumn("amount");
			}
			dw_1.SetRedrawOn();
		}

		private void txtDepart_DoubleClick(object sender, EventArgs e)
		{
			List<g.xdic> ls_arr = null;
			string sql = string.Empty;
			string depart = string.Empty;
			sql = string.Format(@"select (case when ',{1},' like concat('%,',code,',%') then 1 else 0 end) as ifchoosed,code,concat('[',code,']', name) as name from sys_depart 
				where state='正常' and grade='是' and organ_code<>'{0}' order by code", bf.GetString("organ_code"), SqlText(txtDepart.Text));
			ls_arr = zg.GetSQLJSon(sql) as List<g.xdic>;
			w_basic_choose f_c = new w_basic_choose();
			f_c.is_corpid = SYS.corpid;
			f_c.is_LibraryList = is_LibraryList;
			f_c.dwobject = "dw_depart_choose";
			f_c.ReturnType = "json";
			f_c.Tag = ls_arr;
			f_c.zg = zg;
			var result = f_c.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
				return;
			ls_arr = f_c.Tag as List<g.xdic>;
			// The picker returns the chosen rows in its Tag, and their codes are joined with
			// commas, as in "01,02".
			depart = string.Join(",", ls_arr.Select(row => row.GetString("code")));
			txtDepart.Text = depart;
			bf["moreorgan"] = depart;
		}

		private void cmbEnter_Click(object sender, EventArgs e)
		{
			if (!dw_1.AcceptText())
				return;
			// If AcceptText fails, nothing is sent. Only rows with amount above zero that are
			// still chosen are exported.
			List<g.xdic> ls_arr = dw_1.ExportJson(1, dw_1.RowCount, "amount>0 and ifchoosed=1", "");
			w_bill_moveapply frm = Owner as w_bill_moveapply;
			// Empty rows in the owner's dw_2 are dropped before the new rows are appended.
			frm.dw_2.DeleteEmptyRow("");
			frm.dw_2.ImportJson(ls_arr);
			if(bc==null)
				bc = new List<g.xdic>();
			// Recording the sent rows here is what makes the duplicate check reject this commodity
			// next time.
			bc.AddRange(ls_arr);
			dw_1.Reset();
			// Copies the current department list onto the owner's current dw_1 row.
			frm.dw_1.SetItemString(frm.dw_1.il_CurrentRow, "moreorgan", bf.GetString("moreorgan"));
			txtCode.Text = string.Empty;
			this.ActiveControl = txtCode;
		}

		private void cmbCancel_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal dialog with Cancel.
			base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}
	}
}
