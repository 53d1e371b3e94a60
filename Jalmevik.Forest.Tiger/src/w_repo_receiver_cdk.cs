/*
 * Builds a per-cashier report of expected versus actually handed-in amounts for each payment
 * method, plus their difference, inside a report window. ue_initializtion picks the payment
 * methods to show, either from the saved PaymentList window config or from the default is_payment,
 * and filters the fixed dist list down to them. CreateDataWindowColumn then rewrites the
 * DataWindow syntax with a column pair, header labels, a difference compute and summary totals for
 * each method, and keeps the result in iSyntax. GetQuerySyntax writes the matching SQL over
 * receive_repo, and AddOperatorPurCondition fills in its :is_payment placeholder.
 * radio_CheckedChanged switches between the generated layout and two fixed DataWindow objects, and
 * double-clicking a cell drills down into the sales-waste rows for that cashier and payment
 * method.
 */
namespace Jalmevik.Forest.Tiger
{
	using g;
	using System;
	using System.Collections.Generic;
    using System.Linq;
	using System.Windows.Forms;
	using Sybase.DataWindow;

	/// <summary>
	/// Report window whose DataWindow columns are generated at run time from the payment-method
	/// list. Its SQL aliases and DataWindow column names have to be kept in step by hand.
	/// </summary>
	internal class w_repo_receiver_cdk : w_basic_zgreport
	{
		/// <summary>
		/// Name of the view currently selected with the radio buttons. It starts as the default
		/// option and is updated only at the end of radio_CheckedChanged. GetQuerySyntax and the
		/// drill-down read it to choose between grouping by date and grouping by cashier.
		/// </summary>
		public string is_type = "收银员长短款统计";
		public string Items = string.Empty;
		/// <summary>
		/// Holds a List&lt;xdic&gt; of name/payment pairs despite the object type. name becomes the
		/// suffix of the generated columns (sum_{name}, {name}_act), and payment is the value
		/// matched against receive_repo.payment. The list order sets the column order and the
		/// drill-down match order.
		/// </summary>
		private object dist = null;
        /// <summary>
        /// Comma-separated payment labels to display. It filters dist, is substituted for
        /// :is_payment in the SQL, and defines which payments fall into the "其它" bucket.
        /// </summary>
        private string is_payment = string.Empty;
        /// <summary>
        /// DataWindow syntax captured at the end of CreateDataWindowColumn. radio_CheckedChanged
        /// recreates the report from it when leaving the fixed-object views.
        /// </summary>
        private string iSyntax = string.Empty;

        /// <summary>
        /// Requires appconfig to already hold an xdic under ClassName; otherwise the cast below
        /// yields null and the indexer assignment throws.
        /// </summary>
        public w_repo_receiver_cdk()
        {
            //初始化配置项
            List<g.xdic> dic = new List<xdic>();

            // When this checkbox is YES, GetQuerySyntax takes the actual amount (sum_acc) for the
            // online methods, so they can show a difference. Otherwise their actual is set equal
            // to their expected amount.
            dic.Add(new g.xdic("code", "DisplayOnlinePay", "title", "在线支付长短款", "type", "checkbox", "text", "在线支付长短款", "value", "显示微信支付宝长短款\tYES/显示微信支付宝长短款\tNO", "default", "NO", "tips", ""));

            dic.Add(new g.xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));

            (this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = dic;

            //付款方式
            dist = new List<xdic>()
            {
                //name 转成拼音码
                new g.xdic("name","cash","payment","现金"),
                new g.xdic("name","xyk","payment","信用卡"),
                new g.xdic("name","zfb","payment","支付宝"),
                new g.xdic("name","wx","payment","微支付"),
                new g.xdic("name","yzf","payment","翼支付"),
                new g.xdic("name","ysf","payment","云闪付"),
                new g.xdic("name","jd","payment","京东"),
                new g.xdic("name","qq","payment","QQ"),
                new g.xdic("name","thk","payment","提货卡"),
                new g.xdic("name","jf","payment","积分"),
                new g.xdic("name","sx","payment","赊销"),
                new g.xdic("name","zp","payment","支票"),
                new g.xdic("name","xyt","payment","校园卡"),
                new g.xdic("name","djq","payment","代金券"),
                new g.xdic("name","zhsk","payment","正禾刷卡"),
                new g.xdic("name","zkq","payment","折扣券"),
                new g.xdic("name","wkq","payment","微卡券"),
                new g.xdic("name","groupby","payment","团购"),
                new g.xdic("name","ffzf","payment","飞凡支付"),
                new g.xdic("name","other","payment","其它"),
                new g.xdic("name","fkxj","payment","款小计")
            };

            // Default display list, used when no longer PaymentList is saved. "其它" is the
            // catch-all column and "款小计" is the subtotal column. dist entries missing from this
            // list, such as jd, qq or sx, get no column.
            is_payment = "现金,信用卡,支付宝,微支付,翼支付,云闪付,提货卡,积分,代金券,折扣券,其它,款小计";
    }

		public override void SetFormLayout()
		{
			// Base layout runs first so the controls hidden and positioned below already exist.
			base.SetFormLayout();
			//让QuickBox控件不可见
			this.QuickBox.Visible = false;
			this.label1.Visible = false;

			// 创建Raddio模式操作窗口
			GroupBox box = this.CreateHRedioBox("收银员长短款统计,收银员销售收入对帐表,长短款日统计,长短款明细,长短款统计表(新)", "收银员长短款统计", 10, "");
			this.panel1.Controls.Add(box);
			// The radio box is placed relative to QuickBox.Right even though QuickBox is hidden,
			// and it is centred vertically in panel1.
			box.Location = new System.Drawing.Point(this.QuickBox.Right - 100, (this.panel1.Height - box.Height) / 2);
			box.Text = "";
			// The two button texts created here are the ones RightMenuClicked switches on.
			Panel panel = this.CreateQuickMenuPanel("设置显示项目,重算收银员对帐表", false, "");
			this.panel1.Controls.Add(panel);
			panel.BringToFront();
			// Docking right after BringToFront keeps the quick-menu panel at the right edge of
			// panel1 above the other controls.
			panel.Dock = DockStyle.Right;
		}

		public override void ue_initializtion()
		{
			object payments;
			string ls_columns = string.Empty;
			string ls_buff = string.Empty;
			base.ue_initializtion();
			// Table, query window and template object are set before the columns are generated.
			// CreateDataWindowColumn reads the syntax of dw_repo_receid_all1 as its starting
			// point.
			this.DSTable = "receive_repo";
			this.is_query_window = "dw_repo_receiver_query";
			this.dw_report.DataWindowObject = "dw_repo_receid_all1";
			//显示的付款方式
			ls_buff = this.GetWindowConfig("PaymentList", "message","");
			// A saved list is used only if it is longer than 10 characters; a shorter value keeps
			// the default. "其它" and "款小计" are appended so those two columns are always present,
			// and the old label "银联云闪付" is renamed to the dist label "云闪付" when it is surrounded
			// by commas.
			if (ls_buff.Length > 10)
				this.is_payment = (ls_buff + ",其它,款小计,").Replace(",银联云闪付,", ",云闪付,");//第二个参数是帮老系统转的

			// "收银存零" has no dist entry, so it adds no column. Because it is now part of
			// is_payment, those rows stay out of the "其它" bucket in the SQL, and the 提货卡 column
			// counts them instead.
			this.is_payment = this.is_payment.Replace("提货卡", "提货卡,收银存零");
			payments = this.dist;
			// Both sides are wrapped in commas so only whole entries match. For example, with
			// is_payment "现金,银联云闪付" the row "云闪付" does not match, because ",云闪付," is not contained
			// in ",现金,银联云闪付,". The result keeps dist order, not is_payment order.
			if (dist is List<xdic>)
				payments = (dist as List<xdic>).FindAll(row => ("," + this.is_payment + ",").IndexOf("," + row.GetString("payment") + ",") >= 0);
			// 创建Column语句
			this.CreateDataWindowColumn(dw_report, payments);
		}

		/// <summary>
		/// Rebuilds the DataWindow from its own syntax, keeping the text before the column list and
		/// from retrieve=" onward. In between it writes code, name and two decimal columns per
		/// payment, then adds header, detail and summary objects one Modify at a time. The syntax
		/// must contain both "table(column=" and retrieve=\", or Substring throws. obj1 may be an
		/// enumerable of xdic or a comma-separated string.
		/// </summary>
		public void CreateDataWindowColumn(n_dwobject dwo, object obj1)
		{
			string sql = string.Empty;
			string ls_buffer =  string.Empty;
			string ls_buff = string.Empty;
			string ls_return = string.Empty;
			string ls_col = string.Empty;
			int nPos = 0;
			int xPos = 0;
			int w = 0;
			System.Text.StringBuilder sbCol = new System.Text.StringBuilder();
			string ls_line = string.Empty;
			List<string> list = new List<string>();
			int n = 0;
			System.Collections.IEnumerable enm = null;

			sql = dwo.Describe("DataWindow.Syntax");
			//取表头部语句
			nPos = sql.IndexOf("table(column=");
			// nPos + 6 keeps exactly "table(", so the template's original column= list is dropped.
			ls_buffer = sql.Substring(0, nPos + 6);
			//取表尾部语句
			nPos = sql.IndexOf("retrieve=\"");
			// Everything from retrieve=" to the end is kept, so only the column list is replaced.
			ls_buff = sql.Substring(nPos);
			// code and name are columns 1 and 2 of the new table, which is why the first payment
			// column id starts at 3 below.
			ls_line = @"column=(type=char(10) update=yes updatewhereclause=yes name=code dbname='code' )";
			sbCol.AppendLine(ls_line);
			ls_line = @" column=(type=char(30) updatewhereclause=yes name=name dbname='name' )";
			sbCol.AppendLine(ls_line);
			// nPos is reused as the numeric suffix of header object names (t_101, t_102, …). xPos
			// is the left edge of the first payment column and w its width, with a 10-unit gap
			// between methods. For example, the first method sits at x=389, the second at
			// 389+321+10=720 and the third at 1051.
			nPos = 101;
			xPos = 389;
			w = 321;
			n = 3;
			// A string is itself enumerable over chars, so it is excluded here and split by the
			// next branch instead. Any other type leaves enm null, and the foreach below throws.
			if (obj1 is System.Collections.IEnumerable && !(obj1 is string))
			{
				enm = obj1 as System.Collections.IEnumerable;
			}
			else if (obj1 is string)
			{
				enm = new List<xdic>();
				foreach(string s1 in (obj1 as string).Split(','))
				{
					if (s1 == string.Empty)
						continue;
					(enm as List<xdic>).Add(new xdic("payment",s1,"name",CNSpell.GetSpellCode(s1)));
				}

			}

			// Each payment adds two table columns to sbCol and ten band objects to list, all keyed
			// by the same name.
			foreach (xdic dic in enm)
			{
				if (dic == null)
					continue;
			    ls_col = dic.GetString("name");
				// These names must match the SQL aliases sum_{name} and {name}_act produced by
				// GetQuerySyntax, or the values will not bind to the columns.
				sql = string.Format(" column=(type=decimal(2) updatewhereclause=yes name=sum_{0} dbname='sum_{0}' )",dic.GetString("name"));
				sbCol.AppendLine(sql);
				sql = string.Format("column=(type=decimal(2) updatewhereclause=yes name={0}_act dbname='{0}_act' )",dic.GetString("name"));
				sbCol.AppendLine(sql);
				//添加Band语句
				sql = string.Format(@"text(band=header alignment='2' text='应交{0}' border='0' color='0' x='{1}' y='284' height='56' width='{2}' html.valueishtml='0'  name=t_{3} visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", dic.GetString("payment"), xPos, w, nPos );
				list.Add(sql);
				// The three header labels stack at y=284, 364 and 444 for expected, actual and
				// difference, all sharing the column's x and width.
				sql = string.Format(@"text(band=header alignment='2' text='实交{0}' border='0' color='0' x='{1}' y='364' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_2 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", dic.GetString("payment"), xPos, w, nPos );
				list.Add(sql);
				// Argument {4} adds "小计" to the difference label only for the "款小计" subtotal
				// column and is empty for every other method.
				sql = string.Format("text(band=header alignment='2' text='长短额{4}' border='0' color='0' x='{1}' y='444' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_3 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", dic.GetString("payment"), xPos, w, nPos, dic.GetString("payment") == "款小计" ? "小计" : "");
				list.Add(sql);
				// Vertical separator at the right edge of the column, x = xPos + w, named from the
				// nPos counter.
				sql = string.Format(@"line(band=header x1='{1}' y1='272' x2='{1}' y2='524'  name=l_{3}_1 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )" , dic.GetString("payment"), xPos + ( w ), w, nPos );
				list.Add(sql);
				//添加Detail语句
				sql = string.Format("column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='12' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=sum_{3} visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w, dic.GetString("name"));
				// The sum_ column gets id n, then n is increased so the _act column gets n+1. This
				// matches the order in sbCol: code=1, name=2, sum_cash=3, cash_act=4, and so on.
				list.Add(sql);
				n ++;
				sql = string.Format("column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name={3}_act visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w, dic.GetString("name"));
				list.Add(sql);				
				// Row difference is actual minus expected, so a positive value means more was
				// handed in than the sales required. The object name contains "act", so
				// radio_CheckedChanged toggles it together with the _act column.
				sql = string.Format("compute(band=detail alignment='1' expression='{3}_act  - sum_{3}'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w, dic.GetString("name"));
				list.Add(sql);
				sql = string.Format(@"line(band=detail x1='{1}' y1='0' x2='{1}' y2='236'  name=l_{0}_2 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )", n, xPos + ( w ), w, dic.GetString("name") );
				list.Add(sql);
				//添加Summary语句
				sql = string.Format("compute(band=summary alignment='1' expression='sum(sum_{3} for all)'border='0' color='0' x='{1}' y='8' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_3_1 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w,dic.GetString("name"));
				// Summary totals over all rows for the expected and actual columns, placed at the
				// same x as the detail cells.
				list.Add(sql);
				sql = string.Format("compute(band=summary alignment='1' expression='sum({3}_act for all)'border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_3_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w, dic.GetString("name"));
				list.Add(sql);
				// Summary of the per-row differences. Its name also contains "act", so it is
				// hidden and shown together with the actual columns.
				sql = string.Format(@"compute(band=summary alignment='1' expression='sum(  {3}_act -  sum_{3}    for all)'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_act_3_3 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )", n, xPos, w, dic.GetString("name"));
				list.Add(sql);
				sql = string.Format(@"line(band=summary x1='{1}' y1='0' x2='{1}' y2='240'  name=l_{0}_3 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )", n, xPos + ( w ), w, dic.GetString("name"));
				list.Add(sql);
				// Advance to the next method. After two methods n is 7, nPos is 103 and xPos is
				// 1051.
				nPos ++;
				xPos = xPos + ( w ) + 10;
				n ++;
			}
			//全部语句
			sql = ls_buffer + sbCol.ToString() + ls_buff;
			dwo.SetRedrawOff();
			// Create replaces the object with the new column set first. The band objects are added
			// afterward because their expressions refer to those columns.
			dwo.Create(sql);
			foreach (string ls_line1 in list)
			{
				// The "create " prefix makes Modify add each stored band object to the rebuilt
				// DataWindow.
				sql = ( "create " ) + ls_line1;
				dwo.Modify(sql);
			}

			// w becomes the right edge of the last column. With two methods xPos is 1051, so w is
			// 1041, which equals 720+321. The four lines named below are stretched to that edge so
			// they span every generated column.
			w = xPos - 10;
			dwo.Modify( "l_22.x2=" + w.ToString() );
			dwo.Modify( "l_11.x2=" + w.ToString() );
			dwo.Modify( "l_7.x2=" + w.ToString() );
			dwo.Modify( "l_33.x2=" + w.ToString() );
			sql = dwo.Describe("DataWindow.Syntax");
			// The final syntax is kept so the generated layout can be restored after switching to
			// a fixed DataWindow object.
			iSyntax = sql;
			dwo.SetRedrawOn();
		}

		/// <summary>
		/// Switches between the report views. The first three share the generated layout and differ
		/// in visible columns and grouping, and the last two load fixed DataWindow objects.
		/// </summary>
		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
            string ls_name = string.Empty;
			string ls_public = "0";
			string sql = string.Empty;
			string ls_temp = string.Empty;
			int xPos = 0;
			string ls_buff = "";
			// Each radio switch raises the event for both the unchecked and the checked button,
			// and only the newly checked one is handled.
			if (!( (sender as System.Windows.Forms.RadioButton).Checked ))
				return;
			ls_name = (sender as System.Windows.Forms.RadioButton).Text;
			this.dw_report.SetRedrawOff();
			if ( ls_name == "收银员长短款统计" || ls_name == "收银员销售收入对帐表" || ls_name == "长短款日统计" )
			{
                // is_type still holds the previously selected view here. Coming back from the
                // detail view or the new summary view needs the generated syntax restored before
                // the columns can be toggled.
                if (is_type == "长短款明细" || is_type == "长短款统计表(新)")
                {
                    dw_report.Create(iSyntax);
                    dw_report.config = null;
                    // CreateFs "Syntax" tells GetQuerySyntax to build the generated SQL rather
                    // than defer to the base query.
                    dw_report.CreateFs = "Syntax";
                }
                // Actual and difference objects are visible only in the two over/short views; the
                // sales-income reconciliation view shows only expected amounts.
                ls_public = (  ls_name == "收银员长短款统计" || ls_name == "长短款日统计" ) ? "1" : "0";
				// 设置收银员或操作员是否可见
                string c = string.Empty;
                foreach (xdic dic in dw_report.config)
                {
                    // Only entries with "act" in the name are toggled, which covers the {name}_act
                    // columns and the two computes whose names contain "_act".
                    if (dic.GetString("name").IndexOf("act")<0)
                        continue;
                    c = dic.GetString("name");
                    // Existence is checked first so no Modify is sent for an object this layout
                    // does not contain.
                    if (this.dw_report.DataWindowObjectExists(c))
                        this.dw_report.Modify( c + ".visible=" + ls_public );//只有带act字段的才搞下面的隐藏列设置
                }
				
				if (ls_name == "长短款日统计")
				{
					// The daily view edits the current SQL text, blanking code, showing busdate as
					// name and grouping by busdate. It depends on the exact fragments that
					// GetQuerySyntax writes; if "group by code" is not found, the grouping is left
					// unchanged.
					ls_temp = dw_report.Describe("DataWindow.Table.SQLSelect ");
					ls_temp = ls_temp.Replace("select code", "select '' as code");
					ls_temp = ls_temp.Replace("concat('[',code,']' , ifnull(name,'')) as name", "busdate as name");
					xPos = ls_temp.IndexOf("group by code");
					if (xPos > 0)
						ls_temp = ls_temp.Substring(0, xPos) + " group by busdate";
					dw_report.Modify("DataWindow.Table.Select=\"" + ls_temp + " \"");
					// The first column heading is relabelled as a date for the daily view.
					this.dw_report.Modify("code_t.text='日期'");
					this.dw_report.Modify("name.width='290'");
					ls_temp = dw_report.Describe("DataWindow.Syntax");
				}
				else
				{
					// The cashier heading and name width are restored for the per-cashier views.
					this.dw_report.Modify("code_t.text='收银员'");
					this.dw_report.Modify("name.width='338'");
				}
				
			}
			else if (ls_name == "长短款明细"  )
			{
                this.dw_report.DataWindowObject = "";
                ls_buff = "dw_repo_receid_cdk";

                this.dw_report.DataWindowObject = ls_buff;
                // Marks the report as loaded from a fixed object, so GetQuerySyntax uses the base
                // query for it.
                dw_report.CreateFs = "DataWindowObject";
            }
            else if (ls_name == "长短款统计表(新)")
            {
                dw_report.DataWindowObject = "dw_repo_receive_repo_cdknew";
                dw_report.CreateFs = "DataWindowObject";
            }

            // Rows in the daily view are per date and rows in the others are per cashier, so the
            // rows are cleared when entering or leaving the daily view. is_type still holds the
            // previous view at this point.
            if (ls_name == "长短款日统计" || is_type == "长短款日统计")
                this.dw_report.Reset();
			// Updated only after all the checks above, which compare against the previous view.
			is_type = ls_name;
			// An empty report gets one blank row.
			if ( ! (this.dw_report.RowCount > 0 ))
				this.dw_report.InsertRow(0);
			this.dw_report.SetRedrawOn();
		}

        //覆盖query方法
        public override string GetQuerySyntax(n_dwobject dwt)
        {
            // Fixed objects use the base query unless CreateFs says the generated syntax is
            // active.
            if ((dwt.DataWindowObject == "dw_repo_receid_cdk" || dwt.DataWindowObject == "dw_repo_receive_repo_cdknew") && dw_report.CreateFs != "Syntax")
                return base.GetQuerySyntax(dwt);

            string ls_buff = string.Empty;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The daily view groups by business date with a blank code. The other views group by
            // cashier, with the name shown as "[code]name".
            if (this.is_type == "长短款日统计")
                ls_buff = "select '' as code , busdate as name,";
            else
                ls_buff = "select code , concat('[',code,']' , ifnull(name,'')) as name,";
            sb.AppendLine(ls_buff);
            // Iterates the full dist list rather than the filtered display list, so the SQL yields
            // a column pair for every method except the two built after the loop.
            foreach (g.xdic row in this.dist as List<xdic>)
            {
                if (row == null)
                    continue;
                // "其它" and "款小计" are not single payment values; their columns are computed after
                // the loop.
                if (row.GetString("payment") == "其它" || row.GetString("payment") == "款小计")
                {
                    continue;
                }
                //提货卡,收银存零
                if (row.GetString("payment") == "提货卡")
                    ls_buff = string.Format(@"ifnull(sum(case when payment in ('{1}') then sum_sell else 0 end),0) as sum_{0},
			ifnull(sum(case when payment in ('{1}') then sum_sell else 0 end),0) as {0}_act,", row.GetString("name"), "提货卡','收银存零");
                else if ((row.GetString("payment") == "微支付" || row.GetString("payment") == "支付宝" || row.GetString("payment") == "银联云闪付" || row.GetString("payment") == "云闪付") && GetWindowConfig("", "DisplayOnlinePay","message","") != "YES")
                    ls_buff = string.Format(@"ifnull(sum(case when payment in ('{1}') then sum_sell else 0 end),0) as sum_{0},
			ifnull(sum(case when payment in ('{1}') then sum_sell else 0 end),0) as {0}_act,", row.GetString("name"), row.GetString("payment") == "云闪付" ? "银联云闪付" : row.GetString("payment"));
                else
                    ls_buff = string.Format(@"ifnull(sum(case when payment in ('{1}') then sum_sell else 0 end),0) as sum_{0},
			ifnull(sum(case when payment in ('{1}') then sum_acc else 0 end),0) as {0}_act,", row.GetString("name"), row.GetString("payment") == "云闪付" ? "银联云闪付" : row.GetString("payment"));//这里云闪付和银联云闪付要注意，银联云闪付写了云闪付的条件就包含了
                // Each method adds two aliased sums, and every fragment ends with a comma so the
                // tail columns can follow directly.
                sb.AppendLine(ls_buff);
            }
            // The other bucket takes rows whose payment is not in the displayed list, or is
            // exactly "其它". For example, with is_payment "现金,其它,款小计", a "京东" row counts as other.
            // sum_fkxj totals every sum_sell; fkxj_act uses sum_sell for the zero-difference
            // methods and sum_acc for the rest.
            if (GetWindowConfig("", "DisplayOnlinePay","message","") != "YES")
            {
                ls_buff = @"
						ifnull(sum(case when concat(',',replace(:is_payment,',云闪付,',',银联云闪付,'),',') not like concat('%,',payment,',%') or payment='其它' then sum_sell else 0 end),0) as sum_other,
						ifnull(sum(case when concat(',',replace(:is_payment,',云闪付,',',银联云闪付,'),',') not like concat('%,',payment,',%') or payment='其它' then sum_acc else 0 end),0) as other_act,
						ifnull(sum(sum_sell),0) as sum_fkxj,
						ifnull(sum(case when payment in ('提货卡','收银存零','微支付','支付宝','云闪付','银联云闪付') then sum_sell else sum_acc end),0) as fkxj_act
				from receive_repo ";
            }
            else
            {
                // With DisplayOnlinePay set to YES, the subtotal actual uses sum_acc for every
                // row.
                ls_buff = @"
						ifnull(sum(case when concat(',',replace(:is_payment,',云闪付,',',银联云闪付,'),',') not like concat('%,',payment,',%') or payment='其它' then sum_sell else 0 end),0) as sum_other,
						ifnull(sum(case when concat(',',replace(:is_payment,',云闪付,',',银联云闪付,'),',') not like concat('%,',payment,',%') or payment='其它' then sum_acc else 0 end),0) as other_act,
						ifnull(sum(sum_sell),0) as sum_fkxj,
						ifnull(sum(case when payment in ('提货卡','收银存零','微支付','支付宝','云闪付','银联云闪付') then sum_acc else sum_acc end),0) as fkxj_act
				from receive_repo ";
            }
            // Operation records that are not payments are excluded from every column.
            ls_buff += " where receive_repo.payment not in ('单品销售','退货','更正','清除','作废','删除','授权操作') ";
            if (is_type == "长短款日统计")
                ls_buff += " group by busdate";
            else
                ls_buff += " group by code, concat(code, ifnull(name, ''))";
            sb.AppendLine(ls_buff);
            return sb.ToString();

        }

        /// <summary>
        /// Full-width spaces are converted to normal spaces and the value is trimmed; an empty item
        /// or value adds no condition. Each fragment starts with a space and "and" so it can be
        /// appended to an existing where clause.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
		{
			string sql = string.Empty;
			string ls_hour = string.Empty;
			ls_value = ls_value.Replace("　", " ").Trim();
			if ( ls_item == string.Empty || ls_value == string.Empty)
				return sql;
			//前加空格防止与操作员冲突
			switch (ls_item.ToLower())
			{
				case "code":
					// code, organ and region use a prefix match on the escaped value; all other
					// items go to the base condition builder.
					sql = string.Format(" and receive_repo.code like '{0}%' ", EscapeSql(ls_value));
					break;
                case "organ":
                    sql = string.Format(" and receive_repo.organ like '{0}%' ", EscapeSql(ls_value));
                    break;
                case "region":
                    sql = string.Format(" and receive_repo.region like '{0}%' ", EscapeSql(ls_value));
                    break;
                default:
					sql = base.AddCondition(ls_item, ls_value);
					break;
			}
			return sql;
		}

		public override string AddOperatorPurCondition(string as_sql,string as_operator)
		{
			string ls_sql = string.Empty;

			// Excludes organs whose department is marked disabled for this operator and module in
			// operator_pur.
			ls_sql = string.Format(@" and receive_repo.organ not in (select sys_depart.organ from operator_pur,sys_depart where operator_pur.appname='{0}' 
					and operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用' and operator_pur.subapp_id=sys_depart.code) ",Jalmevik.NoName.ModuleFileName,this.op_code,this.SYS.organ_code);

			as_sql = base_function.gf_add_where(as_sql, ls_sql);

            //如果有带 :is_payment 则替换为要显示的付款方式
            as_sql = as_sql.Replace(":is_payment", "'" + is_payment + "'");

            //传回处理后的sql语句
            return as_sql;
		}

		public override bool GetQueryResult(IForestConnection zg1,object qs,string as_curentid="")
		{
			// Results are fetched through the JSON query path.
			return this.GetQueryJson(zg1,qs,as_curentid);
		}

		/// <summary>
		/// Handles the two quick-menu buttons and matching context-menu items by their text; any
		/// other text goes to the base handler.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{

            string ls_name = string.Empty;
			string sql = string.Empty;
            System.Text.StringBuilder sbsql = new System.Text.StringBuilder();
			string ls_temp=string.Empty;
            xdic xdic1 = null;
            string dwobject = string.Empty;
            string ls_fs = string.Empty;
			w_basic_choose win = null;
			DialogResult dr = System.Windows.Forms.DialogResult.Cancel;
            List<g.xdic> List = null;

			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem toolstripItem = sender as ToolStripMenuItem;
				ls_name = toolstripItem.Text;

			}
			else if (sender is Button)
			{
				ls_name = (sender as Button).Text; // a quick-menu button
			}

			switch ( ls_name )
			{
				case "设置显示项目":
					// Lists active class '09' payment codes and marks the ones already in
					// is_payment, renaming "云闪付" back to the stored label "银联云闪付".
					sql = string.Format("select (case when ',{0},' like concat('%,',name,',%') then 1 else 0 end) as ifchoosed,name from code_sys where class='09' and state='正常'",this.is_payment.Replace(",云闪付,", ",银联云闪付,"));//第二个参数是帮老系统转的

                    List = this.zg.GetSQLJSon(sql) as List<xdic>;
					xdic1 = new xdic();
					dwobject = "dw_payment_list";
					xdic1["list"] = List;
					win = new w_basic_choose();
					win.ReturnType = "json";
					win.is_LibraryList = this.is_LibraryList;
					win.dwobject = dwobject;
					win.is_corpid = this.SYS.corpid;
					win.zg = this.zg;
					win.Tag = xdic1;
					win.ReturnType = "all";
					// The chooser returns the edited list in Tag; a cancel or a null list stops
					// without saving.
					dr = win.ShowDialog();
					if (dr != System.Windows.Forms.DialogResult.OK)
						return;
			        List = win.Tag as List<xdic>;
                    if (List == null)
                        return;
                    // The user-type check comes after the dialog, so other users can view the
                    // choices but not store them.
                    if (UserType != "超级用户")
                    {
                        System.MsgBox.ShowError("仅超级用户允许保存配置!");
                        return;
                    }

                    string payment = string.Join(",", List.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(row => row.GetString("name")));
                    // Only a list longer than 10 characters is saved, the same threshold
                    // ue_initializtion uses to accept it. A shorter selection is dropped without a
                    // message.
                    if (payment.Length>10)
                    {
                        xdic1 = new xdic();
                        xdic1["corpid"] = SYS.corpid;
                        xdic1["operator"] = "SYSTEM";
                        xdic1["window"] = this.ClassName;
                        xdic1["code"] = "PaymentList";
                        xdic1["status"] = 1;
                        xdic1["message"] =payment ;
                        xdic1["title"] = "要显示的付款方式";
                        xdic1["type"] = "SYSTEM";
                        xdic1["state"] = "正常";
                        // A replace into window_config overwrites the PaymentList row. The columns
                        // are built during initialization, so the change applies only when the
                        // window is reopened.
                        sql = ForestJson.to_sql(xdic1, "window_config", "replace");
                        zg.ExecuteSQL(sql);
                        System.MsgBox.Show("保存成功,重新打开窗口生效!");
                    }
					break;
				case "重算收银员对帐表":
                    if (this.jquery == null)
                    {
                        return;
                    }
                    // The recalculation uses the current query dates and organ; an end date more
                    // than one calendar month after the start is refused.
                    DateTime dtb = jquery.GetDateTime("startdate");
                    DateTime dte = jquery.GetDateTime("enddate");
                    if (dte > dtb.AddMonths(1))
                    {
                        System.MsgBox.ShowError("重算收银员对帐表跨度不能超过1个月!");
                        return;
                    }
					if ( System.Windows.Forms.MessageBox.Show( "确认重新计算" + dtb.ToString("yyyy-MM-dd") + " 至 " + dte.ToString("yyyy-MM-dd") + "的收银员对帐表?", "询问", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question ) != System.Windows.Forms.DialogResult.Yes )
						return;
                    // Calls the stored procedure with the corp id, the escaped organ and both
                    // dates as yyyy-MM-dd; a failure shows the connection's error message.
                    sql = string.Format(@"call up_receive_repo_genarate('{0}','{1}','{2}','{3}')", SYS.corpid,
                        EscapeSql(jquery.GetString("organ")), dtb.ToString("yyyy-MM-dd"), dte.ToString("yyyy-MM-dd"));
					if ( ! zg.ExecuteSQL(sql) )
					{
                        System.MsgBox.ShowError(zg.ErrorMessage);
						return;
					}
					System.MsgBox.Show("收银员对帐表重算成功!");
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}

        /// <summary>
        /// Drill-down for a detail cell on a valid row. It needs a query with at least three keys
        /// and a clicked column that names a payment method; any other double-click goes to the
        /// base handler.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string payment = string.Empty;
            string operatorCode = string.Empty;
            string code = string.Empty;
            string ls_column = string.Empty;
            string ls_temp = string.Empty;
            DateTime start = new DateTime(2000, 1, 1);
            DateTime end = new DateTime(2000, 1, 1);
            string typ = string.Empty;
            string ls_where = string.Empty;
            string ls_key = string.Empty;
            string ls_ponit = string.Empty;
            string sql = string.Empty;
            //如果双击时间是单元格、行号大于0、行号不超过记录数
            if (dw_report.CurrentBand == BandType.Detail && dw_report.il_CurrentRow > 0
                && dw_report.il_CurrentRow <= dw_report.RowCount)
            {
                //jquery为空（表示条件里面没有指定查询什么内容）则return不继续执行
                if (this.jquery == null)
                    return;
                //jquery条件小于3个也return
                if (this.jquery.Keys.Count < 3)
                    return;
                if (this.dw_report.CurrentObject == string.Empty || this.dw_report.CurrentObject.ToUpper() == "DATAWINDOW")
                    return;
               
                if (!(this.dist is List<xdic>))
                    return;

                //如果是符合要显示的列
                ls_column = this.dw_report.CurrentObject;
                if (ls_column == string.Empty)
                    return;
                // Picks dist entries whose name occurs anywhere in the clicked object name, so
                // "sum_xyk" and "xyk_act" both map to "xyk". Only the first match in dist order is
                // used.
                List<xdic> list = (this.dist as List<xdic>).FindAll(row =>  ls_column.IndexOf(row.GetString("name")) >=0);

                if (list == null || !(list.Count > 0)) return;
                payment = list.FirstOrDefault().GetString("payment");
                payment = payment == "云闪付" ? "银联云闪付" : payment;

                // A null code gives no cashier filter, as in the daily view, where code is blank.
                code = this.dw_report.IsItemNull(this.dw_report.il_CurrentRow, "code") ? string.Empty : (this.dw_report.GetItemString(this.dw_report.il_CurrentRow, "code"));

                xdic j1 = ForestJson.Clone(this.jquery);
                ls_temp = j1.GetString("startdate");
                if (base_function.IsDateTime(ls_temp))
                    start = DateTime.Parse(ls_temp);
                ls_temp = j1.GetString("enddate");
                if (base_function.IsDateTime(ls_temp))
                    end = DateTime.Parse(ls_temp);
                // Only ranges of up to seven days are drilled into. For example, Jan 1 to Jan 9
                // returns because Jan 1 is before Jan 2, while Jan 2 to Jan 9 proceeds.
                if (start < end.AddDays(-7))//只允许查询1周内的单据
                    return;

                // Only the startdate, enddate, receid and organ query keys become filters; other
                // keys and empty values are skipped.
                foreach (var k in j1)
                {
                    if (k.Value == null)
                        continue;
                    if (k.Value is DateTime)
                    {
                        ls_temp = ((DateTime)k.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    else
                    {
                        ls_temp = k.Value.ToString();
                    }
                    ls_key = ls_temp;
                    if (ls_key.ToString() == string.Empty)
                        continue;

                    switch (k.Key)
                    {
                        case "startdate":
                            if (!base_function.IsDateTime(ls_key))
                                break;
                            // With the SYS_24HOUR setting at "1" the start bound uses selltime;
                            // otherwise it uses selldate.
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                                ls_where += string.Format(@" and sell_waste_day.selltime>='{0}' ", ls_key);
                            else
                                ls_where += string.Format(@" and sell_waste_day.selldate>='{0}' ", ls_key);

                            break;

                        case "enddate":
                            if (!base_function.IsDateTime(ls_key))
                                break;
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                                ls_where += string.Format(@" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", ls_key);
                            else
                                ls_where += string.Format(@" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", ls_key);
                            break;

                        case "receid":
                            ls_where += string.Format(@" and sell_waste_day.receid like '{0}' ", EscapeSql(ls_key));
                            break;

                        case "organ":
                            ls_where += string.Format(@" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", EscapeSql(ls_key));
                            break;

                    }


                }
                // The clicked row's cashier code adds an exact cashier filter on top of any receid
                // condition from the query.
                if (code != string.Empty)
                    ls_where += string.Format(@" and sell_waste_day.receid='{0}' ", EscapeSql(code));

                // The subtotal column has no single payment to drill into.
                if (payment == "款小计")
                    return;
                if (payment != string.Empty)
                {
                    if (payment == "其它")
                    {
                        // For the other bucket, the display list is turned into a quoted SQL list
                        // with "云闪付" renamed. For example, "现金,云闪付" becomes '现金','银联云闪付'. Receipts
                        // with a payment or change line outside that list, or marked "其它", are
                        // selected.
                        ls_column = string.Join("','", ("," + is_payment + ",").Replace(",云闪付,", ",银联云闪付,").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                        ls_column = "'" + ls_column + "'";
                        ls_where += string.Format(@" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type in ('付款','找钱') and (s1.payment not in ({2}) or s1.payment='其它') and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", start, end, ls_column);
                    }
                    else
                    {
                        // For a single method, whole receipts are selected that contain at least
                        // one line with that payment, matched on posid and receipt.
                        ls_where += string.Format(@" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.payment='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", start, end, payment);
                    }
                }
                // The detail object is loaded so its base SQL can be read from is_sql and extended
                // with the built conditions.
                this.dw_temp.DataWindowObject = "dw_sell_waste_day";
                sql = base_function.gf_add_where(this.dw_temp.is_sql, ls_where);
                List<xdic> rows = new List<xdic>();
                try
                {
                    u_infobox.setinfo("正在检索数据....");
                    // The same query runs against the day table and then, with the table name
                    // replaced case-insensitively, against SELL_WASTE_ALL. Both result sets are
                    // concatenated.
                    rows = this.zg.GetSQLJSon(sql) as List<xdic>;
                    //把表名换成all表再检索一次
                    ls_where = System.Text.RegularExpressions.Regex.Replace(sql, "SELL_WASTE_DAY", "SELL_WASTE_ALL", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    List<xdic> l1 = this.zg.GetSQLJSon(ls_where) as List<xdic>;
                    rows.AddRange(l1);
                }
                finally
                {
                    // The progress message is cleared even if a query throws.
                    u_infobox.setinfo("");
                }

                this.ShowDetailInfo("dw_sell_waste_day", rows);


            }
            else
            {
                base.dw_report_DoubleClick(sender, e);
            }
        }

        //转义写入SQL语句的字符串值
        private static string EscapeSql(string value)
        {
            // Null and empty values are returned unchanged. Backslashes are doubled, then single
            // quotes are doubled, so O'Neil\ becomes O''Neil\\.
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
	}
}
