/*
 * Builds a cashier reconciliation report on top of w_basic_zgreport. The constructor registers two
 * window settings and a catalogue of payment types, SetFormLayout adds a query-mode radio group,
 * an options group and a refresh button, and ue_initializtion picks the DataWindow object and
 * narrows the payment list from window config. Changing the mode reloads the DataWindow, hides or
 * shows columns for that mode and stores the resulting syntax in iSyntax, which
 * chk1_CheckedChanged uses to restore the layout when the "only columns with data" option is
 * cleared. ue_query and the refresh button both call up_receive_repo_genarate, ue_query on a
 * background thread and the button synchronously. Double-clicking a detail cell turns the saved
 * query, the row and the clicked column into SQL filters and shows the matching receipt lines from
 * the day and all-time tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using System.Data;
using System.Text.RegularExpressions;

// 新的DataWindow调用，必须引用以下文件
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger {
	/// <summary>
	/// Report window whose mode, payment list and cached syntax are set by its UI handlers and read
	/// back when query data is built, when columns are hidden, and when a drill-down query is
	/// assembled.
	/// </summary>
	class w_repo_receiver:w_basic_zgreport {
		/// <summary>
		/// Current query mode, one of the six radio labels; the default matches the radio checked
		/// first in SetFormLayout, and GetQueryData, ModifyQueryData, SetColumnVisible and
		/// dw_report_DoubleClick all branch on it.
		/// </summary>
		public string is_type = "按收银员统计";	// 查询时的方式
		public string Items = string.Empty;	// 查询时的方式
		/// <summary>
		/// Payment catalogue in which each entry pairs a short "name" code with a "payment" label;
		/// it is typed as object, so ue_initializtion checks that it is a List&lt;g.xdic&gt; before
		/// filtering it.
		/// </summary>
		private object dist = null;	//支付方式
		/// <summary>
		/// Comma-separated payment labels; ue_initializtion may replace it from window config, and
		/// ModifyQueryData sends it with '#' in place of each comma.
		/// </summary>
		private string is_payment = String.Empty;	//支付方式
		/// <summary>
		/// DataWindow syntax captured after the last layout change by radio_CheckedChanged or
		/// CreateDataWindowColumn; chk1_CheckedChanged recreates the report from it.
		/// </summary>
		private string iSyntax = string.Empty;
		/// <summary>
		/// Options group created in SetFormLayout; GetQueryData and ModifyQueryData walk its
		/// controls, so SetFormLayout must run before either of them.
		/// </summary>
		private GroupBox gbox2 = null;
		// 构造函数
		public w_repo_receiver() {
			// Two settings for this window: a checkbox "Rec_OutKX" whose value string holds
			// label/value pairs split by '/' and a tab, defaulting to NO, and a free-text remark.
			// The list is stored under this class's entry in appconfig, and that entry must
			// already be a g.xdic, or the cast yields null and the assignment throws.
			List<g.xdic> ls = new List<g.xdic>() { 
				new g.xdic { { "code", "Rec_OutKX" }, { "title", "不显示批发销售" }, { "type", "checkbox" }, { "text","不显示批发销售" }, { "value", "不显示批发销售\tYES/显示批发销售\tNO" }, { "default", "NO" },{ "tips","" } },
				new g.xdic { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } },
			};
			(this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = ls;
			// Twenty-four payment entries. The "name" code is what CreateDataWindowColumn puts
			// into column names (sum_cash, cash_act), and the "payment" label is what the filter
			// in ue_initializtion matches against is_payment.
			dist = new List<g.xdic>() {
				new g.xdic { {"name","cash" }, { "payment", "现金" } } ,
				new g.xdic { {"name","xyk" }, { "payment", "信用卡" } } ,
				new g.xdic { {"name","zfb" }, { "payment", "支付宝" } } ,
				new g.xdic { {"name","wx" }, { "payment", "微支付" } },
				new g.xdic { {"name","yzf" }, { "payment", "翼支付" } },
				new g.xdic { {"name","ysf" }, { "payment", "云闪付" } },
				new g.xdic { {"name","jd" }, { "payment", "京东" } },
				new g.xdic { {"name","qq" }, { "payment", "QQ" } },
				new g.xdic { {"name","thk" }, { "payment", "提货卡" } } ,
				new g.xdic { {"name","jf" }, { "payment", "积分" } } ,
				new g.xdic { {"name","sx" }, { "payment", "赊销" } } ,
				new g.xdic { {"name","zp" }, { "payment", "支票" } } ,
				new g.xdic { {"name","xyt" }, { "payment", "校园卡" } } ,
				new g.xdic { {"name","djq" }, { "payment", "代金券" } } ,
				new g.xdic { {"name","zkq" }, { "payment", "折扣券" } } ,
				new g.xdic { {"name","wkq" }, { "payment", "微卡券" } } ,
				new g.xdic { {"name","mt" }, { "payment", "美团" } } ,
				new g.xdic { {"name","elm" }, { "payment", "饿了么" } } ,
				new g.xdic { {"name","dy" }, { "payment", "抖音" } } ,
				new g.xdic { {"name","ks" }, { "payment", "快手" } } ,
				new g.xdic { {"name","groupby" }, { "payment", "团购" } } ,
				new g.xdic { {"name","ffzf" }, { "payment", "飞凡支付" } } ,
				new g.xdic { { "name","other" }, { "payment", "其它" } },
				new g.xdic { { "name","fkxj" }, { "payment", "款小计" } }
			};
			// Default set of twelve labels, used unless the PaymentList config entry supplies a
			// longer list.
			is_payment = "现金,信用卡,支付宝,微支付,翼支付,云闪付,提货卡,积分,代金券,折扣券,其它,款小计";
		}

		/// <summary>
		/// Base layout runs first; the new group boxes are then placed to the right of
		/// QuickBox.Right and centred vertically in panel1.
		/// </summary>
		public override void SetFormLayout() {
			base.SetFormLayout();
			// Six query modes, with the first checked; radio_CheckedChanged reads each button's
			// Tag and switches on these same labels, so a renamed label must also be renamed
			// there.
			GroupBox gbox1 = this.CreateHRedioBox("按收银员统计,按日期统计,按机构统计,日期+机构,收银员明细,收银员业绩统计", "按收银员统计", 10, "");
			panel1.Controls.Add(gbox1);
			// Vertical centring: for a panel 60 high and a box 40 high, y = (60 - 40) / 2 = 10.
			gbox1.Location = new Point(QuickBox.Right + 20, (panel1.Height - gbox1.Height) / 2);
			gbox1.Text = "查询方式";

			// Single option "仅显示有数据列" (show only columns with data); SetColumnVisible reads
			// Controls[0] of the group titled "选项", so this checkbox has to stay first in the
			// group.
			gbox2 = this.CreateHCheckBox("仅显示有数据列", "", 5, "", 0, 16);
			panel1.Controls.Add(gbox2);
			gbox2.Location = new Point(QuickBox.Right + 20, (panel1.Height - gbox2.Height) / 2);
			// Setting Left after Location moves the box to 30 pixels past gbox1's right edge,
			// replacing the X computed on the line before.
			gbox2.Left = gbox1.Right + 30;
			gbox2.Text = "选项";

			// Quick-menu panel holding the refresh action; RightMenuClicked matches the clicked
			// button's Text against this same label.
			Panel p1 = this.CreateQuickMenuPanel("刷新收银员对帐表", false, "");
			panel1.Controls.Add(p1);
			p1.BringToFront();
			// BringToFront sets the panel's z-order position, which WinForms uses when laying out
			// docked siblings, before the panel docks to the right.
			p1.Dock = DockStyle.Right;
		}

		// 成功连接数据库后，自动执行该函数
		public override void ue_initializtion() {
			string syntax = string.Empty;
			object ls = this.dist;
			// 动态加载查询条件窗口
			this.is_query_window = "dw_repo_receiver_query";
			// 设置DW的LIB列表
			this.dw_report.LibraryList = this.is_LibraryList;
			// Corporate ids beginning with "4" use the _ddm variant of the report;
			// radio_CheckedChanged repeats the same rule, so the two must be kept in step.
			if (SYS.corpid.StartsWith("4")) dw_report.DataWindowObject = "dw_repo_receiver_ddm"; else dw_report.DataWindowObject = "dw_repo_receiver";

			// The base initialization runs only after the library list and DataWindow object are
			// set.
			base.ue_initializtion();
			// Redraw stays off between here and SetRedrawOn so that the Modify calls below do not
			// each repaint the report.
			this.dw_report.SetRedrawOff();
			// Hides the date and organization columns for the default mode, matching the "按收银员统计"
			// branch of radio_CheckedChanged.
			dw_report.Modify("busdate.visible=0");
			dw_report.Modify("organ.visible=0");
			this.DataWindowClearDate = "NO";
			// A configured list is only used if it is longer than 10 characters; it gets "其它" and
			// "款小计" appended plus a trailing comma, and a comma-delimited "银联云闪付" becomes "云闪付".
			// Example: "现金,银联云闪付,支付宝" becomes "现金,云闪付,支付宝,其它,款小计,".
			syntax = GetWindowConfig("PaymentList", "message", "");
			if (syntax.Length > 10) {
				is_payment = (syntax + ",其它,款小计,").Replace(",银联云闪付,", ",云闪付,");
			}
			// Adds "收银存零" right after each occurrence of "提货卡", e.g. "积分,提货卡,代金券" becomes
			// "积分,提货卡,收银存零,代金券".
			is_payment = is_payment.Replace("提货卡", "提货卡,收银存零");
			// Both sides are wrapped in commas so that only whole items match: a label "QQ" is
			// found in ",现金,QQ," but not in ",QQ钱包,".
			if (dist is List<g.xdic>) ls = (dist as List<g.xdic>).FindAll(row => ("," + is_payment + ",").IndexOf("," + row.GetString("payment") + ",") >= 0);
			this.dw_report.SetRedrawOn();
		}

		/// <summary>
		/// Rebuilds dwo with one column block per payment type. The column list of its current
		/// syntax is replaced by code, name and a decimal pair sum_{name} and {name}_act for each
		/// payment; header texts, detail columns, difference computes, summary totals and separator
		/// lines are then added one by one with Modify. obj1 is either a sequence of g.xdic entries
		/// or a comma-separated label string, and the finished syntax is kept in iSyntax.
		/// </summary>
		public void CreateDataWindowColumn(n_dwobject dwo, object obj1) {
			string lsError = string.Empty;
			string ls_add = string.Empty;
			string ls_band1 = string.Empty;
			string ls_band2 = string.Empty;
			string lsItemName = string.Empty;
			int li_x = 0;
			int li_width = 0;
			StringBuilder ls_obj_name = new StringBuilder();
			string ls_temp = string.Empty;
			List<string> ls_add_obj = new List<string>();

			// 生成付款的大类型
			lsError = dwo.Describe("DataWindow.Syntax");
			// "table(" is six characters, so ls_band1 runs up to and including "table(" and the
			// generated column definitions follow straight after it.
			li_x = lsError.IndexOf("table(column=");
			ls_band1 = lsError.Substring(0, li_x + 6);
			// ls_band2 starts at retrieve=", so the original column definitions between the two
			// cut points are dropped and replaced.
			li_x = lsError.IndexOf("retrieve=\"");
			ls_band2 = lsError.Substring(li_x);

			// code和name加入到datawindow中
			ls_temp = @"column=(type=char(10) update=yes updatewhereclause=yes name=code dbname='code' )";
			ls_obj_name.AppendLine(ls_temp);
			ls_temp = @" column=(type=char(30) updatewhereclause=yes name=name dbname='name' )";
			ls_obj_name.AppendLine(ls_temp);

			// li_width is not a width: it numbers the header objects (t_101, t_101_2, l_101_1 and
			// so on), starting at 101 and rising by one per payment.
			li_width = 101;
			// First payment block starts at x 389; each block is 321 wide, with a 10-unit gap
			// added after it.
			int al_x = 389;
			int al_width = 321;
			// Ids 1 and 2 belong to code and name, and each payment takes two more ids, sum first
			// and act second: the first payment uses 3 and 4, the second 5 and 6.
			int li_id_no = 3;	// 扣掉code和name后的字段号

			System.Collections.IEnumerable li_method = null;
			// A string is also an IEnumerable of chars, so it is excluded here and split into
			// labels in the branch below.
			if (obj1 is System.Collections.IEnumerable && !(obj1 is string)) {
				li_method = obj1 as System.Collections.IEnumerable;
			} else if (obj1 is string) {
				// Empty pieces, such as the one left by the trailing comma of is_payment, are
				// skipped; the name code comes from CNSpell.GetSpellCode of the label. If obj1 is
				// neither a sequence nor a string, li_method stays null and the loop below throws.
				li_method = new List<g.xdic>();
				foreach (string s1 in (obj1 as string).Split(new char[] { ',' })) {
					if (s1 == string.Empty) continue;
					(li_method as List<g.xdic>).Add(new g.xdic() { { "payment", s1 }, { "name", CNSpell.GetSpellCode(s1) } });
				}
			}

			foreach (g.xdic row_x in li_method) {
				if (row_x == null) continue;
				lsItemName = row_x.GetString("name");

				// Column definitions for this payment: sum_{name} and {name}_act, both decimal(2),
				// in the same order as the ids handed out below.
				ls_temp = string.Format(@" column=(type=decimal(2) updatewhereclause=yes name=sum_{0} dbname='sum_{0}' )", row_x.GetString("name"));
				ls_obj_name.AppendLine(ls_temp);
				ls_temp = string.Format(@"column=(type=decimal(2) updatewhereclause=yes name={0}_act dbname='{0}_act' )", row_x.GetString("name"));
				ls_obj_name.AppendLine(ls_temp);

				// Three stacked header captions at y 284, 364 and 444: amount due (应交), amount
				// handed in (实交) and over/short (长短额).
				ls_temp = @"text(band=header alignment='2' text='应交{0}' border='0' color='0' x='{1}' y='284' height='56' width='{2}' html.valueishtml='0'  name=t_{3} visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, row_x.GetString("payment"), al_x, al_width, li_width);
				ls_add_obj.Add(ls_add);

				ls_temp = @"text(band=header alignment='2' text='实交{0}' border='0' color='0' x='{1}' y='364' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_2 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, row_x.GetString("payment"), al_x, al_width, li_width);
				ls_add_obj.Add(ls_add);

				ls_temp = @"text(band=header alignment='2' text='长短额{4}' border='0' color='0' x='{1}' y='444' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_3 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				// Argument {4} is "小计" only for the "款小计" entry, so that header reads "长短额小计" and
				// every other one reads just "长短额".
				ls_add = string.Format(ls_temp, row_x.GetString("payment"), al_x, al_width, li_width, row_x.GetString("payment") == "款小计" ? "小计" : "");
				ls_add_obj.Add(ls_add);

				// Vertical header separator drawn at the block's right edge, al_x + al_width.
				ls_temp = @"line(band=header x1='{1}' y1='272' x2='{1}' y2='524'  name=l_{3}_1 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )";
				ls_add = string.Format(ls_temp, row_x.GetString("payment"), al_x + al_width, al_width, li_width);
				ls_add_obj.Add(ls_add);

				ls_temp = @"column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='12' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=sum_{3} visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				// The increment between the two columns gives {name}_act the id right after
				// sum_{name}.
				li_id_no++;
				ls_temp = @"column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name={3}_act visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				// Per-row over/short is act minus due; its name includes the act id so that each
				// payment's compute has a unique name.
				ls_temp = @"compute(band=detail alignment='1' expression='{3}_act  - sum_{3}'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				ls_temp = @"line(band=detail x1='{1}' y1='0' x2='{1}' y2='236'  name=l_{0}_2 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x + al_width, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);


				// Summary band: grand totals of due, handed-in and over/short across all rows,
				// stacked at the same x as the detail cells.
				ls_temp = @"compute(band=summary alignment='1' expression='sum(sum_{3} for all)'border='0' color='0' x='{1}' y='8' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_3_1 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				ls_temp = @"compute(band=summary alignment='1' expression='sum({3}_act for all)'border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_3_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				ls_temp = @"compute(band=summary alignment='1' expression='sum(  {3}_act -  sum_{3}    for all)'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_act_3_3 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);
				ls_temp = @"line(band=summary x1='{1}' y1='0' x2='{1}' y2='240'  name=l_{0}_3 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )";
				ls_add = string.Format(ls_temp, li_id_no, al_x + al_width, al_width, row_x.GetString("name"));
				ls_add_obj.Add(ls_add);

				li_width++;
				// Moves to the next block: 389, then 389 + 321 + 10 = 720, then 1051.
				al_x = al_x + al_width + 10;
				// The second increment per loop makes the next sum column's id two past the
				// previous sum's id.
				li_id_no++;
			}
			lsError = ls_band1 + ls_obj_name.ToString() + ls_band2;
			dwo.SetRedrawOff();
			// Create replaces dwo's whole definition, so the texts, columns and lines that refer
			// to the new columns can only be added after it.
			dwo.Create(lsError);

			// 把线和文本添加到datawindow上
			foreach (string s1 in ls_add_obj) {
				lsError = "create " + s1;
				dwo.Modify(lsError);
			}
			// 改变几根中线的长度
			li_x = al_x - 10;
			dwo.Modify("l_22.x2=" + li_x.ToString());
			dwo.Modify("l_11.x2=" + li_x.ToString());
			dwo.Modify("l_7.x2=" + li_x.ToString());
			dwo.Modify("l_33.x2=" + li_x.ToString());

			// 返回整个测定好了的文字
			lsError = dwo.Describe("DataWindow.Syntax");
			this.iSyntax = lsError;
			dwo.SetRedrawOn();
		}

		/// <summary>
		/// Switches the report to the clicked query mode: reloads the DataWindow object, hides the
		/// columns that mode does not use, adjusts the layout for the performance mode, and caches
		/// the resulting syntax.
		/// </summary>
		public override void radio_CheckedChanged(object sender, EventArgs e) {
			string ls_type = string.Empty;
			string syntax = string.Empty;
			// Both the button being unchecked and the one being checked raise this event; only the
			// checked one proceeds.
			if (!(sender as System.Windows.Forms.RadioButton).Checked) return;
			ls_type = (sender as System.Windows.Forms.RadioButton).Tag.ToString();
			if (!(sender as System.Windows.Forms.RadioButton).Checked) return;
			// 要请资源，其它项目才能用
			dw_report.SetRedrawOff();
			dw_report.Reset();
			// Setting the object to empty and then back forces a fresh load, which discards the
			// visibility and position changes left over from the previous mode.
			dw_report.DataWindowObject = "";
			if (SYS.corpid.StartsWith("4")) dw_report.DataWindowObject = "dw_repo_receiver_ddm"; else dw_report.DataWindowObject = "dw_repo_receiver";

			// Each mode hides the grouping columns it does not group by: date modes hide cashier
			// code and name, cashier modes hide date and organization.
			switch (ls_type) {
				case "按收银员统计":
					is_type = "按收银员统计";
					dw_report.Modify("busdate.visible=0");
					dw_report.Modify("organ.visible=0");
					break;
				case "按日期统计":
					is_type = "按日期统计";
					dw_report.Modify("organ.visible=0");
					dw_report.Modify("code.visible=0");
					dw_report.Modify("name.visible=0");
					break;
				case "按机构统计":
					is_type = "按机构统计";
					dw_report.Modify("busdate.visible=0");
					dw_report.Modify("code.visible=0");
					dw_report.Modify("name.visible=0");
					break;
				case "日期+机构":
					is_type = "日期+机构";
					dw_report.Modify("code.visible=0");
					dw_report.Modify("name.visible=0");
					break;
				case "收银员明细":
					is_type = "收银员明细";
					// Cashier detail mode only enlarges the trailer band of group 1 and keeps all
					// grouping columns.
					dw_report.Modify("DataWindow.Trailer.1.Height=92");
					break;
				case "收银员业绩统计":
					is_type = "收银员业绩统计";
					dw_report.Modify("busdate.visible=0");
					dw_report.Modify("organ.visible=0");
					break;

			}
			// Performance mode renames two captions, shows cost, working-day and correction
			// columns, hides the payment columns, then packs the remaining columns left to right
			// starting at recnum's x.
			if (ls_type == "收银员业绩统计") {
				// 换一个格式输出
				dw_report.Modify("sum_sell_t.text='商品销售收入'");
				dw_report.Modify("recnum_t.text='收银笔数'");
				dw_report.Modify("sum_cost.visible=1");
				dw_report.Modify("name.width=400");
				dw_report.Modify("workdays.visible=1");
				dw_report.Modify("date_10.visible=1");
				dw_report.Modify("date_11.visible=1");

				dw_report.Modify("correct.visible=1");
				dw_report.Modify("clear.visible=1");

				syntax = "sum_cash,sum_debit,sum_djq,sum_dyq,sum_yzf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_sx,sum_zp,sum_jf,sum_smzf,sum_other,sum_reced,sum_all";
				foreach (string s1 in syntax.Split(',')) {
					// Only names the loaded object actually has are touched, since the two
					// DataWindow variants need not share every column.
					if (dw_report.DataWindowColumnExists(s1)) dw_report.Modify(s1 + ".visible=0");
				}
				syntax = "recnum,correct,clear,sum_hycz,sum_sell,sum_cost,workdays,date_10,date_11,sum_feein,sum_feeout";
				// Recnum must exist with a numeric x. Each column is placed at the running x,
				// which then grows by that column's width: if recnum is at 1000 and 200 wide,
				// correct goes to 1200, and if correct is 150 wide, clear goes to 1350.
				int li_x = int.Parse(dw_report.GetProperty("recnum", "x"));
				foreach (string s1 in syntax.Split(',')) {
					if (s1 == string.Empty) continue;
					if (!dw_report.DataWindowColumnExists(s1)) continue;
					dw_report.Modify(s1 + ".x=" + li_x.ToString());
					li_x += int.Parse(dw_report.GetProperty(s1, "width"));
				}
			}
			DataWindowChildLoadInfo("local");
			SetControlStyle(dw_report, "NO");
			// Caches this mode's syntax so that clearing the data-only option returns to this
			// mode's layout rather than the base one.
			iSyntax = dw_report.Describe("DataWindow.Syntax");
			dw_report.SetRedrawOn();
		}

		/// <summary>
		/// Adds the current mode and, if gbox2 holds a checkbox labelled "快速查询", its state as cxfs
		/// to the query data the base has filled; the same object qs is returned.
		/// </summary>
		public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "") {
			base.GetQueryData(qs, QueryWindow);
			qs["type"] = is_type;
			foreach (Control ctl in gbox2.Controls) {
				if (ctl is CheckBox && (ctl as CheckBox).Text == "快速查询") {
					qs["cxfs"] = (ctl as CheckBox).Checked ? "快速查询" : "";
					break;
				}
			}
			return qs;
		}

		/// <summary>
		/// Creates an empty object when none is passed, lets the base fill it, then adds payment,
		/// type and the cxfs flag; the base result is returned unchanged.
		/// </summary>
		public override Boolean ModifyQueryData(g.xdic obj = null) {
			Boolean lb_x = false;
			if (obj == null) obj = new g.xdic();
			lb_x = base.ModifyQueryData(obj);
			// Commas become '#', e.g. "现金,信用卡,其它" is sent as "现金#信用卡#其它".
			obj["payment"] = is_payment.Replace(",", "#");
			obj["type"] = is_type;
			foreach (Control ctl in gbox2.Controls) {
				if (ctl is CheckBox && (ctl as CheckBox).Text == "快速查询") {
					obj["cxfs"] = (ctl as CheckBox).Checked ? "快速查询" : "";
					break;
				}
			}
			return lb_x;
		}

		/// <summary>
		/// Defaults both ends of the date range to today, so an unchanged query covers a single
		/// day.
		/// </summary>
		public override void ModifyDefaultQueryData(g.xdic qs) {
			base.ModifyDefaultQueryData(qs);
			qs["startdate"] = DateTime.Today;
			qs["enddate"] = DateTime.Today;
		}

		/// <summary>
		/// When the data-only option is checked, hides each candidate column whose total over all
		/// rows is zero, shows those with a nonzero total, then packs the fixed statistics columns
		/// leftwards from recnum's x. It does nothing when the option is clear, and it returns true
		/// in both cases.
		/// </summary>
		public override Boolean SetColumnVisible(IForestConnection zg1,string as_organ_code) {
			string ls_Data = string.Empty;

			decimal lu_return = 0; decimal lu_return1 = 0; decimal lu_return2 = 0;
			Boolean lb_bool = false;
			int li_x = 6619; // 待生成的数列起始值
			string ls_temp = "sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_wkq,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_sx,sum_zp,sum_jf,sum_smzf,sum_other,recnum,sum_hycz,sum_feein,sum_feeout,date_zj,sum_mt,sum_elm,sum_dy,sum_ks,";
			// The performance mode uses its own candidate list, which adds correct and clear and
			// leaves out sum_debit, sum_djq and the four delivery/short-video platform columns.
			if (this.is_type == "收银员业绩统计") ls_temp = "sum_credit,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_wkq,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_sx,sum_zp,sum_jf,sum_smzf,sum_other,recnum,correct,clear,sum_hycz,sum_feein,sum_feeout,date_zj,";
			string[] ls_array = ls_temp.Split(new char[] { ',' });
			// Reads the option by searching panel1 for a group box titled "选项" and taking its
			// first control; if several match, the last one wins.
			foreach (Control ctl in this.panel1.Controls) {
				if (ctl.Text != "选项") continue;
				if (!(ctl is GroupBox)) continue;
				lb_bool = ((ctl as GroupBox).Controls[0] as CheckBox).Checked;
			}
			if (lb_bool) {
				this.dw_report.SetRedrawOff();
				// 检查各列是否有数据
				foreach (string ls_col in ls_array) {
					if (ls_col == string.Empty) continue;
					if (!this.dw_report.DataWindowColumnExists(ls_col)) continue;
					// An empty result from GetExpression skips the column and leaves its
					// visibility as it was.
					ls_Data = this.dw_report.GetExpression("sum(" + ls_col + " for all)");
					if (ls_Data == string.Empty) continue;
					lu_return = decimal.Parse(ls_Data);
					if (ls_col == "sum_feein") lu_return1 = lu_return;
					if (ls_col == "sum_feeout") lu_return2 = lu_return;
					if (lu_return == 0) dw_report.Modify(ls_col + ".visible=0");
					else dw_report.Modify(ls_col + ".visible=1");
				}
				// date_zj is also in the candidate list, but this rule has the last word: it is
				// shown only if the fee-in or fee-out total is positive. Example: fee-in 0 and
				// fee-out 12.5 show it, while 0 and a negative fee-out hide it.
				if (lu_return1 > 0 || lu_return2 > 0) this.dw_report.Modify("date_zj.visible=1");
				else this.dw_report.Modify("date_zj.visible=0");

				// 把现在可见的统计项目整理一下，重新排一下序
				li_x = int.Parse(dw_report.GetProperty("recnum", "x"));
				// Columns are packed in this fixed order, each placed at the running x and the
				// next shifted by its width; the positions set for hidden columns do not affect
				// the visible ones.
				ls_temp = "recnum,sum_hycz,sum_sell,sum_reced,sum_all,sum_cost,workdays,date_10,date_11,sum_feein,sum_feeout,date_zj";
				ls_array = ls_temp.Split(new char[] { ',' });
				foreach (string ls_col in ls_array) {
					if (ls_col == string.Empty) continue;
					if (!this.dw_report.DataWindowColumnExists(ls_col)) continue;
					dw_report.Modify(ls_col + ".x=" + li_x.ToString());
					li_x += int.Parse(dw_report.GetProperty(ls_col, "width"));
				}
				this.dw_report.SetRedrawOn();
			}
			return true;
		}

		/// <summary>
		/// Handles the data-only option: checking it hides empty columns through SetColumnVisible;
		/// clearing it rebuilds the report from iSyntax while keeping the rows already retrieved.
		/// Any other checkbox, or a sender that is not a checkbox, goes to the base handler.
		/// </summary>
		public override void chk1_CheckedChanged(object sender, EventArgs e) {
			string ls_arg = string.Empty;
			bool lb_arg = false;
			String lsError = String.Empty;
			String ls_tempspell = String.Empty;
			if (sender is CheckBox) {
				ls_arg = (sender as CheckBox).Text;
				lb_arg = (sender as CheckBox).Checked;
			}
			switch (ls_arg) {
				case "仅显示有数据列":
					if (lb_arg) {
						this.SetColumnVisible(null, "");
						return;
					}
					break;
				default:
					base.chk1_CheckedChanged(sender, e);
					return;
			}
			// The rows are exported first because Create discards the data along with the old
			// definition, and they are imported back afterwards.
			List<g.xdic> reportData = this.dw_report.ExportJson(1, dw_report.RowCount);
			this.dw_report.SetRedrawOff();
			// The t_date caption is saved and restored because Create resets it to the text held
			// in iSyntax.
			lsError = dw_report.Describe("t_date.text");
			this.dw_report.Create(iSyntax);
			this.dw_report.Modify("t_date.text='" + lsError + "'");
			this.dw_report.ImportJson(reportData);
			this.dw_report.SetRedrawOn();
		}

		/// <summary>
		/// Drill-down on a detail cell: builds a WHERE fragment from the saved query, the clicked
		/// row's cashier and organization, and the clicked payment column, runs it against the day
		/// and all-time sale line tables, and shows the combined rows. Clicks outside the detail
		/// band, on an invalid row or on an object missing from dw_report.config go to the base
		/// handler.
		/// </summary>
		public override void dw_report_DoubleClick(object sender, EventArgs e) {
			string lsError = string.Empty;
			string ls_organ = string.Empty;
			string lsColumn = string.Empty;
			string ls_payment = ",sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_other,sum_reced,sum_sx,sum_zp,sum_wkq,sum_mt,sum_elm,sum_dy,sum_ks,";
			string ls_addwhere = string.Empty;
			DateTime ldt_start = new DateTime(2000, 1, 1);
			DateTime ldt_end = DateTime.Today;
			string ls_receid = string.Empty;
			string arg = string.Empty;
			string ls_str = string.Empty;
			string ls_special = string.Empty;
			DateTime ldt_busdate = new DateTime(2000, 1, 1);
			if (this.jquery == null) return;
			// A saved query with fewer than three keys is treated as no query having been run, and
			// the click is ignored.
			if (this.jquery.Keys.Count < 3) return;
			if (dw_report.CurrentBand != BandType.Detail) {
				base.dw_report_DoubleClick(sender, e);
				return;
			}
			if (dw_report.il_CurrentRow <= 0 || dw_report.il_CurrentRow > dw_report.RowCount) {
				base.dw_report_DoubleClick(sender, e);
				return;
			}
			ls_receid = dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code");
			ls_organ = dw_report.IsItemNull(dw_report.il_CurrentRow, "organ") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "organ");
			List<g.xdic> li_x = dw_report.config.FindAll(row => row.GetString("name") == dw_report.CurrentObject);
			if (li_x == null || li_x.Count <= 0) {
				base.dw_report_DoubleClick(sender, e);
				return;
			}
			// The clicked object's coltitle serves as the payment label to filter on, but only
			// when the object is one of the payment columns listed in ls_payment; otherwise
			// lsColumn is cleared and no payment filter is added.
			lsColumn = li_x[0].GetString("coltitle");
			if (lsColumn == string.Empty) return;
			if (ls_payment.IndexOf("," + dw_report.CurrentObject + ",") < 0) lsColumn = "";
			g.xdic ldc_condition = ForestJson.Clone(this.jquery);
			lsError = ldc_condition.GetString("startdate");
			if (base_function.IsDateTime(lsError)) ldt_start = DateTime.Parse(lsError);
			lsError = ldc_condition.GetString("enddate");
			if (base_function.IsDateTime(lsError)) ldt_end = DateTime.Parse(lsError);
			// Date modes limit the drill-down to the clicked row's business day. Other modes
			// refuse query ranges where start falls before end minus 7 days: start on the 1st with
			// end on the 9th is refused, start on the 2nd is allowed.
			if (this.is_type == "按日期统计" || this.is_type == "日期+机构") {
				ldt_busdate = dw_report.IsItemNull(dw_report.il_CurrentRow, "busdate") ? DateTime.Today : dw_report.GetItemDateTime(dw_report.il_CurrentRow, "busdate");
				ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.selldate>='{0}' and selldate<date_add('{0}',interval 1 day) ", ldt_busdate.ToString());
			} else {
				if (ldt_start < ldt_end.AddDays(-7)) {
					MsgBox.ShowToast("超过7天不允许查看", "");
					return;
				}
			}
			// Returns and correction/void totals are not payment columns; they are matched by line
			// type instead of by payment label.
			if (dw_report.CurrentObject == "sum_reced") {
				lsColumn = "";
				ls_special = "'退货'";
			} else if (dw_report.CurrentObject == "clear") {
				lsColumn = "";
				ls_special = "'清除','更正','作废'";
			}
			// Turns each non-empty saved condition into a filter; DateTime values are formatted to
			// milliseconds first, and keys other than the four listed add nothing.
			foreach (KeyValuePair<string, object> a in ldc_condition) {
				if (a.Value == null) continue;
				if (a.Value is DateTime) {
					lsError = ((DateTime)a.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
				} else {
					lsError = a.Value.ToString();
				}
				arg = lsError;
				if (arg.ToString() == string.Empty) continue;
				switch (a.Key) {
					case "startdate":
						if (base_function.IsDateTime(arg)) {
							// With SYS_24HOUR set to "1" the start bound applies to selltime, the
							// recorded time; otherwise it applies to selldate, the business date.
							if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1") {
								// 记录时间
								ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.selltime>='{0}' ", arg);
							} else {
								// 业务日期
								ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.selldate>='{0}' ", arg);
							}
						}
						break;
					case "enddate":
						if (base_function.IsDateTime(arg)) {
							if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1") {
								// 记录时间
								ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", arg);
							} else {
								// 业务日期
								ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", arg);
							}
						}
						break;
					case "receid":
						ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.receid like '{0}' ", SqlText(arg));
						break;
					case "organ":
						// The organization filter keeps departments whose organ code starts with
						// the given value.
						ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", SqlText(arg));
						break;
				}
			}
			// Row-level filters: the clicked row's own organization and cashier narrow the query
			// beyond the saved conditions.
			if (ls_organ != string.Empty) ls_addwhere = ls_addwhere + string.Format(" and exists(select 1 from sys_depart where sys_depart.organ='{0}' and sys_depart.code=sell_waste_day.depart) ", SqlText(ls_organ));
			if (ls_receid != string.Empty) ls_addwhere = ls_addwhere + string.Format(" and sell_waste_day.receid='{0}' ", SqlText(ls_receid));
			if (lsColumn != string.Empty) {
				// For "其它", a receipt qualifies if one of its payment or change lines uses a label
				// outside all detail-band coltitles or is labelled "其它" itself; any other label
				// requires a line with exactly that payment.
				if (lsColumn == "其它") {
					List<g.xdic> celllist = this.dw_report.config.FindAll(row => row.GetString("band") == "detail");
					// Every coltitle in the detail band is quoted and joined into an IN list, e.g.
					// 现金 and 信用卡 give '现金','信用卡'.
					lsError = string.Join("','", celllist.Select(row => row.str("coltitle")));
					lsError = "'" + lsError + "'";
					// 改成in，不知道为什么如果!的话不大准
					ls_addwhere = ls_addwhere + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type in ('付款','找钱') and (s1.payment not in ({2}) or s1.payment='其它') and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", ldt_start, ldt_end, lsError);
				} else {
					ls_addwhere = ls_addwhere + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.payment='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", ldt_start, ldt_end, lsColumn);
				}
			}
			if (ls_special != string.Empty) {
				// Each exists test matches lines on posid and receipt, so whole receipts are
				// returned, not only the line that matched.
				ls_addwhere = ls_addwhere + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type in ({2}) and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", ldt_start, ldt_end, ls_special);
			}
			// Loading dw_sell_waste_day into dw_temp supplies the base SQL that gf_add_where
			// extends with the fragment.
			dw_temp.DataWindowObject = "dw_sell_waste_day";
			ls_str = base_function.gf_add_where(dw_temp.is_sql, ls_addwhere);
			List<g.xdic> ls2 = new List<g.xdic>();
			try {
				u_infobox.setinfo("正在检索数据....");
				// The final SQL is copied to the clipboard before it is run.
				Clipboard.SetText(ls_str);
				ls2 = zg.GetSQLJSon(ls_str) as List<g.xdic>;
				// The case-insensitive replace renames every occurrence of the table, including
				// those inside the exists subqueries, so the second query runs entirely against
				// SELL_WASTE_ALL; its rows are appended after the day-table rows.
				ls_addwhere = Regex.Replace(ls_str,"SELL_WASTE_DAY","SELL_WASTE_ALL", RegexOptions.IgnoreCase);
				List<g.xdic> ls1 = zg.GetSQLJSon(ls_addwhere) as List<g.xdic>;
				ls2.AddRange(ls1);
			} finally {
				// The status text is cleared even if a query throws.
				u_infobox.setinfo("");
			}
			ShowDetailInfo("dw_sell_waste_day", ls2);
		}

		/// <summary>
		/// Runs the base query and, only if it succeeds, regenerates the reconciliation data for
		/// the saved organization and date range on a background thread, returning without waiting
		/// for that call to finish.
		/// </summary>
		public override bool ue_query() {
			bool li_ret = false;
			li_ret = base.ue_query();
			if (!li_ret) return false;
			Thread t = new Thread(() => {
				try {
					// The thread uses its own connection from zg.Clone(), opened separately,
					// instead of sharing the form's connection.
					IForestConnection zg1 = zg.Clone() as IForestConnection;
					zg1.Open();
					// Dates are passed as yyyy-MM-dd, so the time part of the query range is
					// dropped, and the organ value goes through SqlText escaping.
					string ls_sql = string.Format("call up_receive_repo_genarate('{0}','{1}','{2}','{3}')", SYS.corpid, SqlText(this.jquery.GetString("organ")), this.jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"), this.jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));
					zg1.ExecuteSQL(ls_sql);
				} catch (Exception err) { g.xerr.save_exception(err); }
			});
			// As a background thread it does not keep the process alive when the application
			// exits.
			t.IsBackground = true;
			t.Start();
			return li_ret;
		}

		/// <summary>
		/// The action label comes from either a context-menu item or a quick-menu button; the
		/// refresh action runs the same procedure as ue_query, but synchronously on the UI thread,
		/// and reports success or the connection's error message.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e) {
			string ls_cxfs = string.Empty;
			String ls_spell = String.Empty;
			String ls_sql = String.Empty;
			if (sender is ToolStripMenuItem) {
				ToolStripMenuItem ts = sender as ToolStripMenuItem;
				ls_cxfs = ts.Text;
			}
			else if (sender is Button) {
				ls_cxfs = (sender as Button).Text; // a quick-menu button
			}

			switch (ls_cxfs) {
				case "刷新收银员对帐表":
					// Refresh needs a previous query, because the organization and dates are taken
					// from jquery.
					if (this.jquery == null) return;
					ls_sql = string.Format("call up_receive_repo_genarate('{0}','{1}','{2}','{3}')", SYS.corpid, SqlText(this.jquery.GetString("organ")), this.jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"), this.jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));
					try {
						u_infobox.setinfo("正在刷新收银员对帐表...");
						if (zg.ExecuteSQL(ls_sql)) {
							MsgBox.Show("收银员对帐表重新生成成功!");
						} else {
							MsgBox.ShowError(zg.ErrorMessage);
						}
					} finally {
						u_infobox.setinfo("");
					}
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}

		// SQL字符串值转义
		private static string SqlText(string value) {
			if (value == null) return string.Empty;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}
	}
}
