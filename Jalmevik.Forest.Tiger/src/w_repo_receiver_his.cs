/*
 * Builds a cashier settlement report window whose query results are grouped in one of five ways,
 * chosen with radio buttons. The constructor seeds a list of payment keys and labels, and
 * initialization narrows that list to the payment labels set in configuration. Each grouping
 * switch reloads the report layout, sets is_type (which GetQueryData sends with every query) and
 * saves the resulting syntax in iSyntax. The "仅显示有数据列" check box hides payment columns whose
 * totals are zero, and unchecking it rebuilds the layout from iSyntax while keeping the loaded
 * rows. Double-clicking a detail cell turns the stored query and the clicked row into a WHERE
 * clause, then shows matching sales rows from both the daily and the full sales tables.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;
using System.Text.RegularExpressions;
using System.Text;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_receiver_his : w_basic_zgreport
	{
		/// <summary>
		/// Current grouping mode, written by radio_CheckedChanged and copied into the query
		/// dictionary under "type"; the initial value matches the default radio option.
		/// </summary>
		public string is_type="按收银员统计";//分组方式
		public string Items = string.Empty;

		/// <summary>
		/// Holds a List&lt;g.xdic&gt; of payment entries, each with a short "name" key and a
		/// display "payment" label; ue_initializtion replaces it with a filtered copy.
		/// </summary>
		object dist=null;
		/// <summary>
		/// Comma-separated payment labels; other code tests membership by wrapping both this list
		/// and the label in commas, so only whole labels match.
		/// </summary>
		string is_payment=string.Empty;
		/// <summary>
		/// Snapshot of the report's DataWindow syntax, taken after each layout change so
		/// chk1_CheckedChanged can recreate exactly that layout.
		/// </summary>
		string iSyntax=string.Empty;

		public w_repo_receiver_his()
		{
			w_repo_receiver_his w_this=this;

			// The "name" values are the kind of keys CreateDataWindowColumn turns into column
			// names such as sum_cash and cash_act; the "payment" labels are what the is_payment
			// filter compares against.
			var dw_list = new List<g.xdic>(){
new g.xdic(){{"name","cash"},{"payment","现金"}},
new g.xdic(){{"name","xyk"},{"payment","信用卡"}},
new g.xdic(){{"name","zfb"},{"payment","支付宝"}},
new g.xdic(){{"name","wx"},{"payment","微支付"}},
new g.xdic(){{"name","yzf"},{"payment","翼支付"}},
new g.xdic(){{"name","ysf"},{"payment","云闪付"}},
new g.xdic(){{"name","jd"},{"payment","京东"}},
new g.xdic(){{"name","qq"},{"payment","QQ"}},
new g.xdic(){{"name","thk"},{"payment","提货卡"}},
new g.xdic(){{"name","jf"},{"payment","积分"}},
new g.xdic(){{"name","sx"},{"payment","赊销"}},
new g.xdic(){{"name","zp"},{"payment","支票"}},
new g.xdic(){{"name","xyt"},{"payment","校园卡"}},
new g.xdic(){{"name","djq"},{"payment","代金券"}},
new g.xdic(){{"name","zkq"},{"payment","折扣券"}},
new g.xdic(){{"name","wkq"},{"payment","微卡券"}},
new g.xdic(){{"name","groupby"},{"payment","团购"}},
new g.xdic(){{"name","ffzf"},{"payment","飞凡支付"}},
new g.xdic(){{"name","other"},{"payment","其它"}},
new g.xdic(){{"name","fkxj"},{"payment","款小计"}}
			};

			w_this.dist =dw_list;
			// Default label list used when configuration supplies none; every one of these twelve
			// labels has an entry above, so with the defaults the filter keeps exactly twelve
			// entries.
			is_payment="现金,信用卡,支付宝,微支付,翼支付,云闪付,提货卡,积分,代金券,折扣券,其它,款小计";
		}
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();

			// The five option texts double as the radio tags that radio_CheckedChanged switches
			// on, so they must match its case labels exactly.
			GroupBox groupbox1=CreateHRedioBox("按收银员统计,按日期统计,按机构统计,收银员明细,收银员业绩统计","按收银员统计",10,"");
			panel1.Controls.Add(groupbox1);
			// Vertically centred in panel1 and placed to the right of QuickBox.
			groupbox1.Location =new Point(QuickBox.Right+20,(panel1.Height-groupbox1.Height)/2);
			groupbox1.Text="查询方式";

			// The check box text is matched literally in chk1_CheckedChanged, and the group title
			// "选项" is how SetColumnVisible finds this box, so both strings must stay in step with
			// those methods.
			GroupBox groupbox2=CreateHCheckBox("仅显示有数据列","",5,"",0,16);
			panel1.Controls.Add(groupbox2);
			groupbox2.Location =new Point(QuickBox.Right+20,(panel1.Height-groupbox2.Height)/2);
			// Overrides the horizontal position just set so the option group sits 30 pixels to the
			// right of the radio group.
			groupbox2.Left = groupbox1.Right+30;
			groupbox2.Text ="选项";
		}

		public override void ue_initializtion()
		{
			string ls_config=string.Empty;
			// Keeps the full constructor list before this.dist is overwritten, so the filter below
			// always starts from every known payment.
			object dist_query=this.dist;
			
			is_query_window="dw_repo_receiver_query";
			this.dw_report.LibraryList=is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_receiver_his";
    		base.ue_initializtion();
			
			// Redraw stays off until the visibility changes and filtering are done, avoiding
			// intermediate repaints.
			this.dw_report.SetRedrawOff();
			
			// Matches the default "按收银员统计" mode, which hides the date and organization columns
			// just as the radio handler does.
			this.dw_report.Modify("busdate.visible=0");
			this.dw_report.Modify("organ.visible=0");

			// Tells the base report that its data must be cleared.
			DataWindowClearDate="NO"; //报表需要清空数据

			ls_config=GetWindowConfig("PaymentList","message","");
			// A configured list of more than 10 characters replaces the default; "其它" and "款小计"
			// are always appended, and the trailing comma lets the ",银联云闪付," pattern match a last
			// entry as well.
			if(ls_config.Length>10)
				is_payment=(ls_config+",其它,款小计,").Replace(",银联云闪付,",",云闪付,");

			// Inserts the label "收银存零" right after every "提货卡"; with the defaults no entry carries
			// that label, so the filtered list does not grow.
			is_payment = is_payment.Replace("提货卡","提货卡,收银存零");

			if(dist_query is List<g.xdic>){
				// FindAll keeps the constructor's order, not the configured order. Example: with
				// ",现金,信用卡,...,款小计," the entry labelled 现金 is kept because ",现金," occurs, while 京东
				// is dropped.
				this.dist = (dist_query as List<g.xdic>).FindAll(row=>("," + is_payment + ",").IndexOf("," + row.GetString("payment") + ",") >= 0);
			}

			this.dw_report.SetRedrawOn();
		}

		public void CreateDataWindowColumn(n_dwobject dwo, object obj1)
		{
			string ls_temp=string.Empty,ls_syntax=string.Empty;
			string ls_colname=string.Empty,ls_keyname=string.Empty;
			int li_vf_left=0,li_width=0,li_line_x=0;
			StringBuilder lstr_detail=new StringBuilder();
			string lstr_line=string.Empty;
			List<string> dw_command = new List<string>();
			int li_id=0;
			int li_no=0;

			System.Collections.IEnumerable dist_query=null;

			// The current syntax is split in two. The prefix runs up to and including "table(",
			// since li_id + 6 is the length of that text. The tail starts at retrieve=". The
			// original column list between them is discarded and rebuilt below.
			ls_syntax=dwo.Describe("DataWindow.Syntax");

			li_id=ls_syntax.IndexOf("table(column=");
			ls_temp=ls_syntax.Substring(0,li_id+6);
			li_id=ls_syntax.IndexOf("retrieve=\"");
			ls_colname =ls_syntax.Substring(li_id);
			
			//固定栏位
			lstr_line="column=(type=char(10) update=yes updatewhereclause=yes name=code dbname='code' )";
			lstr_detail.AppendLine(lstr_line);
			lstr_line=" column=(type=char(30) updatewhereclause=yes name=name dbname='name' )";
			lstr_detail.AppendLine(lstr_line);

			// li_no numbers the header text objects starting at t_101, li_vf_left is the x of the
			// first payment column, and li_width is the width of every payment column.
			li_no=101;
			li_vf_left=389;
			li_width=321;

			li_id=3;
			// A string is itself IEnumerable (of chars), so it has to be excluded here and handled
			// by the comma-splitting branch instead.
			if(obj1 is System.Collections.IEnumerable && !(obj1 is string))
			{
				dist_query=(obj1 as System.Collections.IEnumerable);
			}
			else if(obj1 is string)
			{
				dist_query=new List<g.xdic>();
				// Empty pieces from doubled or trailing commas are skipped; each label gets its
				// key from CNSpell.GetSpellCode.
				foreach(string ls_sub in (obj1 as string).Split(','))
				{
					if(ls_sub==string.Empty)
						continue;

					(dist_query as List<g.xdic>).Add(new g.xdic(){{"payment",ls_sub},{"name",CNSpell.GetSpellCode(ls_sub)}});
				}
			}

			// Each payment adds two decimal table columns and a vertical stack of header, detail
			// and summary objects, all sharing one x position and width.
			foreach(g.xdic payment in dist_query)
			{
				if(payment==null)
					continue;

				ls_keyname=payment.GetString("name");

				//下部明细
				ls_syntax=string.Format(" column=(type=decimal(2) updatewhereclause=yes name=sum_{0} dbname='sum_{0}' )",payment.GetString("name"));
				lstr_detail.AppendLine(ls_syntax);
				
				ls_syntax=string.Format("column=(type=decimal(2) updatewhereclause=yes name={0}_act dbname='{0}_act' )",payment.GetString("name"));
				lstr_detail.AppendLine(ls_syntax);

				//表头
				ls_syntax=string.Format("text(band=header alignment='2' text='应交{0}' border='0' color='0' x='{1}' y='284' height='56' width='{2}' html.valueishtml='0'  name=t_{3} visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",payment.GetString("payment"),li_vf_left,li_width,li_no);
				dw_command.Add(ls_syntax);
				ls_syntax=string.Format("text(band=header alignment='2' text='实交{0}' border='0' color='0' x='{1}' y='364' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_2 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",payment.GetString("payment"),li_vf_left,li_width,li_no);
				dw_command.Add(ls_syntax);
				ls_syntax=string.Format("text(band=header alignment='2' text='长短额{4}' border='0' color='0' x='{1}' y='444' height='56' width='{2}' html.valueishtml='0'  name=t_{3}_3 visible='1'  font.face='宋体' font.height='-9' font.weight='700'  font.family='0' font.pitch='2' font.charset='134' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",payment.GetString("payment"),li_vf_left,li_width,li_no,(payment.GetString("payment")=="款小计"?"小计":""));
				dw_command.Add(ls_syntax);

				// Vertical separator at the column's right edge, x = left + width.
				ls_syntax=string.Format("line(band=header x1='{1}' y1='272' x2='{1}' y2='524'  name=l_{3}_1 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )",payment.GetString("payment"),li_vf_left+li_width,li_width,li_no);
				dw_command.Add(ls_syntax);

				//detail
				ls_syntax=string.Format("column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='12' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=sum_{3} visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);
				// Increments between the two detail columns so the _act column binds to the second
				// id this payment owns.
				li_id+= 1;

				ls_syntax=string.Format("column(band=detail id={0} alignment='1' tabsequence=32766 border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name={3}_act visible='1' edit.limit=0 edit.case=any edit.autoselect=yes  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				// Per-row difference, paid minus due; for example 98.50 paid against 100.00 due
				// shows -1.50.
				ls_syntax=string.Format("compute(band=detail alignment='1' expression='{3}_act  - sum_{3}'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				ls_syntax=

					string.Format("line(band=detail x1='{1}' y1='0' x2='{1}' y2='236'  name=l_{0}_2 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )",
						li_id,li_vf_left+li_width,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);


				//显示
				ls_syntax=

					string.Format("compute(band=summary alignment='1' expression='sum(sum_{3} for all)'border='0' color='0' x='{1}' y='8' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_3_1 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",
						li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				ls_syntax=

					string.Format("compute(band=summary alignment='1' expression='sum({3}_act for all)'border='0' color='0' x='{1}' y='88' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{3}_act_{0}_3_2 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='15780518' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",
						li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				ls_syntax=

					string.Format("compute(band=summary alignment='1' expression='sum(  {3}_act -  sum_{3}    for all)'border='0' color='0' x='{1}' y='164' height='64' width='{2}' format='#,##0.00' html.valueishtml='0'  name=compute_{0}_act_3_3 visible='1'  font.face='Arial' font.height='-8' font.weight='400'  font.family='2' font.pitch='2' font.charset='0' background.mode='2' background.color='33554431' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' transparency='0' )",
						li_id,li_vf_left,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				ls_syntax=

					string.Format("line(band=summary x1='{1}' y1='0' x2='{1}' y2='240'  name=l_{0}_3 visible='1' pen.style='0' pen.width='5' pen.color='0'  background.mode='2' background.color='16777215' background.transparency='0' background.gradient.color='8421504' background.gradient.transparency='0' background.gradient.angle='0' background.brushmode='0' background.gradient.repetition.mode='0' background.gradient.repetition.count='0' background.gradient.repetition.length='100' background.gradient.focus='0' background.gradient.scale='100' background.gradient.spread='100' tooltip.backcolor='134217752' tooltip.delay.initial='0' tooltip.delay.visible='32000' tooltip.enabled='0' tooltip.hasclosebutton='0' tooltip.icon='0' tooltip.isbubble='0' tooltip.maxwidth='0' tooltip.textcolor='134217751' tooltip.transparency='0' )",
						li_id,li_vf_left+li_width,li_width,payment.GetString("name"));
				dw_command.Add(ls_syntax);

				// Moves to the next column slot with a 10-unit gap (x 389, 720, 1051, ...) and
				// advances the id again, so payment k uses ids 2k+1 and 2k+2.
				li_no+= 1;
				li_vf_left=li_vf_left+li_width+10;	
				li_id+=1;
			}
			
			// Create must run first to define the new table columns, because the objects added
			// afterwards with "create ..." Modify commands refer to those column names.
			ls_syntax=ls_temp+lstr_detail.ToString()+ls_colname;
			dwo.SetRedrawOff();
			dwo.Create(ls_syntax);
			foreach(var ls_command in dw_command){
				ls_syntax="create " + ls_command;
				dwo.Modify(ls_syntax);
			}

			//画线
			li_line_x=li_vf_left-10;
			dwo.Modify("l_22.x2="+li_line_x.ToString());
			dwo.Modify("l_11.x2="+li_line_x.ToString());
			dwo.Modify("l_7.x2="+li_line_x.ToString());
			dwo.Modify("l_33.x2="+li_line_x.ToString());

			ls_syntax=dwo.Describe("DataWindow.Syntax");
			// Saved so later rebuilds restore this generated layout.
			iSyntax=ls_syntax;

			dwo.SetRedrawOn();
		}

		public override void radio_CheckedChanged(object sender,EventArgs e)
		{
			
			string ls_tag=string.Empty;
			string ls_colname=string.Empty;

			//选中的是不是这个单选按钮
			if(!((RadioButton)sender).Checked)
				return;
			
			// The tag holds the option text given to CreateHRedioBox, which the switch below
			// matches.
			ls_tag=((RadioButton)sender).Tag.ToString();

			if(!((RadioButton)sender).Checked)
				return;

			dw_report.SetRedrawOff();
			dw_report.Reset();

			// Assigning an empty object before the report object reloads it, so each mode starts
			// from the stored layout instead of the previous mode's changes.
			dw_report.DataWindowObject="";
			dw_report.DataWindowObject="dw_repo_receiver";

			switch(ls_tag)
			{
				case "按收银员统计":
					is_type="按收银员统计";
					this.dw_report.Modify("busdate.visible=0");
					this.dw_report.Modify("organ.visible=0");
					break;
				case "按日期统计":
					is_type="按日期统计";
					this.dw_report.Modify("organ.visible=0");
					this.dw_report.Modify("code.visible=0");
					this.dw_report.Modify("name.visible=0");	
					break;
				case "按机构统计":
					is_type="按机构统计";
					this.dw_report.Modify("busdate.visible=0");
					this.dw_report.Modify("code.visible=0");
					this.dw_report.Modify("name.visible=0");
					break;
				case "收银员明细" :
					is_type ="收银员明细";
					// Cashier detail mode keeps all columns and shows the group-1 trailer band at
					// height 92.
					this.dw_report.Modify("DataWindow.Trailer.1.Height=92");
					break;
				case "收银员业绩统计":
					is_type="收银员业绩统计";
					this.dw_report.Modify("busdate.visible=0");
					this.dw_report.Modify("organ.visible=0");
					break;
			}

			// Performance mode relabels the amount and count headers, shows cost, workday and date
			// columns, and hides payment columns; the existence check skips names the loaded
			// object does not define.
			if(ls_tag=="收银员业绩统计")
			{
				dw_report.Modify("sum_all_t.text='收银金额'");
				dw_report.Modify("recnum_t.text='收银笔数'");
				dw_report.Modify("sum_cost.visible=1");
				dw_report.Modify("sum_cost.x=1100");
				dw_report.Modify("name.width=400");		
				dw_report.Modify("workdays.visible=1");	
				dw_report.Modify("date_10.visible=1");		
				dw_report.Modify("date_11.visible=1");

				ls_colname="sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_sx,sum_other,sum_sell,sum_reced";
				foreach(string ls_sub in ls_colname.Split(','))
				{
					if(dw_report.DataWindowColumnExists(ls_sub))
						dw_report.Modify(ls_sub+".visible=0");
				}
			}

			DataWindowChildLoadInfo("local");

			SetControlStyle(dw_report,"NO");

			// Snapshot taken after this mode's changes, so unchecking the data-only option later
			// restores this mode rather than the default.
			iSyntax=dw_report.Describe("DataWindow.Syntax");

			dw_report.SetRedrawOn();
		}

		public override g.xdic GetQueryData(g.xdic qs,string QueryWindow="")
		{
			// The base fills qs, then the grouping mode is added; the same dictionary is returned.
			base.GetQueryData(qs,QueryWindow);

			qs["type"]= is_type;
			return qs;
		}

		public override void ModifyDefaultQueryData(g.xdic qs)
		{
			//修改qs中的默认
			base.ModifyDefaultQueryData(qs);
			// Both ends default to today, giving a single-day query.
			qs["startdate"]=DateTime.Today;
			qs["enddate"]=DateTime.Today;
		}
		
		public override bool SetColumnVisible(IForestConnection zg1,string as_organ_code)
		{
			string ls_sql=string.Empty;
			decimal ld_value=0.0M;
			bool lb_hide=false;
			int li_x=6619;
			string ls_name="sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_wkq,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_sx,sum_other,";
			string[] ls_array = ls_name.Split(',');

			// Finds the option group by its title and reads its first child check box; the hiding
			// pass below runs only when that box is checked.
			foreach(Control ctrl in panel1.Controls)
			{
				if(ctrl.Text!="选项")
					continue;

				if(ctrl is GroupBox)
				{
					lb_hide=((ctrl as GroupBox).Controls[0] as CheckBox).Checked;
				}
			}

			if(lb_hide)
			{
				dw_report.SetRedrawOff();

				foreach(var ls_sub in ls_array)
				{
					if(ls_sub==string.Empty)
						continue;

					if(! dw_report.DataWindowColumnExists(ls_sub))
						continue;

					// GetExpression evaluates the column total over all rows; an empty result
					// skips the column, zero hides it and any other value shows it.
					ls_sql=dw_report.GetExpression("sum("+ls_sub+" for all)");
					if(ls_sql==string.Empty)
						continue;

					ld_value=decimal.Parse(ls_sql);

					if(ld_value==0.0M)
						dw_report.Modify(ls_sub+".visible=0");
					else
						dw_report.Modify(ls_sub+".visible=1");
				}

				// These fixed columns are laid out left to right from x 6619 in steps of 274
				// (6619, 6893, 7167, ...); a missing column takes no slot.
				ls_name="sum_sycl,recnum,sum_sell,sum_reced,sum_all";
				ls_array = ls_name.Split(',');
				
				foreach(var ls_sub in ls_array)
				{
					if(ls_sub==string.Empty)
						continue;

					if(! dw_report.DataWindowColumnExists(ls_sub))
						continue;
					
					dw_report.Modify(ls_sub+".x="+li_x.ToString());
					li_x+=274;
				}

				dw_report.SetRedrawOn();
			}

			// Returns true whether or not the hiding pass ran.
			return true;
		}

		public override void chk1_CheckedChanged(object sender,EventArgs e)
		{
			string ls_txt=string.Empty;
			bool lb_checked=false;
			string ls_temp=string.Empty,ls_syntax=string.Empty;
			List<g.xdic> jsonList;

			if(sender is CheckBox)
			{
				ls_txt=((CheckBox)sender).Text;
				lb_checked =((CheckBox)sender).Checked;
			}

			// Checking "仅显示有数据列" hides empty columns and stops; unchecking it falls through to the
			// rebuild below; any other check box goes to the base handler.
			switch(ls_txt)
			{
				case "仅显示有数据列":
					if(lb_checked)
					{
						this.SetColumnVisible(null,"");
						return;
					}
					break;
				default:
					base.chk1_CheckedChanged(sender,e);
					return;
			}

			// Unchecking restores every column by recreating the report from iSyntax. Rows are
			// exported first and re-imported after, and the t_date header text is carried across
			// because Create resets it.
			jsonList = dw_report.ExportJson(1,dw_report.RowCount,"","");

			dw_report.SetRedrawOff();
			ls_syntax=dw_report.Describe("t_date.text");
			dw_report.Create(iSyntax);
			dw_report.Modify("t_date.text='"+ls_syntax+"'");

			dw_report.ImportJson(jsonList);

			dw_report.SetRedrawOn();
		}

		private static string SqlText(string as_value)
		{
			// Doubles backslashes and single quotes so a value can sit inside a quoted SQL
			// literal; for example O'Neil becomes O''Neil and a\b becomes a\\b. Null passes
			// through unchanged.
			return as_value==null ? null : as_value.Replace("\\","\\\\").Replace("'","''");
		}

		public override void dw_report_DoubleClick(object sender, EventArgs e)
		{
			string ls_receid = string.Empty;
			string ls_organ = string.Empty;
			string ls_sql = string.Empty;

			//双击明细
			string ls_dw = ",sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_other,sum_reced,sum_sx,sum_zp,sum_wkq,";
			string ls_coltitle = string.Empty;
			DateTime ldt_startdate = new DateTime(2000, 1, 1);
			DateTime ldt_enddate = DateTime.Today;
			string ls_where = string.Empty;
			string ls_arg = string.Empty;

			string ls_value = string.Empty;
			string ls_name = string.Empty;

			// A drill-down needs the last query's parameters with at least three keys; otherwise
			// nothing happens.
			if(jquery == null)
				return;

			if(jquery.Keys.Count < 3)
				return;

			if(dw_report.CurrentBand != BandType.Detail)
			{
				base.dw_report_DoubleClick(sender, e);
				return;
			}

			if(dw_report.il_CurrentRow <= 0 || dw_report.il_CurrentRow > dw_report.RowCount)
			{
				base.dw_report_DoubleClick(sender, e);
				return;
			}

			// Cashier code and organization of the clicked row, with null read as empty so they
			// add no filter.
			ls_receid = dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code");
			ls_organ = dw_report.IsItemNull(dw_report.il_CurrentRow, "organ") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "organ");

			//光标处于detail
			if((ls_dw.IndexOf("," + dw_report.CurrentObject + ",") >= 0 ? true : true))
			{
				// Looks up the clicked object in the column configuration; an object with no entry
				// falls back to the base handler, and an entry without a column title ends the
				// drill-down.
				var find = dw_report.config.FindAll(row=>{return row.GetString("name") == dw_report.CurrentObject;});
				if(find == null || !(find.Count>0))
				{
					base.dw_report_DoubleClick(sender, e);
					return;
				}

				ls_coltitle = find[0].GetString("coltitle");
				if(ls_coltitle == string.Empty)
					return;

				// Objects outside the payment column list keep only the date, cashier and
				// organization filters, with no payment condition.
				if(ls_dw.IndexOf("," + dw_report.CurrentObject + ",") < 0)
					ls_coltitle = "";

				// Works on a clone so the stored query parameters are not changed. Dates that do
				// not parse keep the defaults of 2000-01-01 and today.
				g.xdic dic = ForestJson.Clone(jquery);
				ls_value = dic.GetString("startdate");
				if(base_function.IsDateTime(ls_value))
				{
					ldt_startdate = DateTime.Parse(ls_value);
				}

				ls_value = dic.GetString("enddate");
				if(base_function.IsDateTime(ls_value))
				{
					ldt_enddate = DateTime.Parse(ls_value);
				}

				// Spans longer than seven days are not drilled into. For example, end on the 9th
				// gives a cutoff of the 2nd and a start on the 1st returns, while end on the 8th
				// gives a cutoff of the 1st and proceeds.
				if(ldt_startdate < ldt_enddate.AddDays(-7))
					return;

				// The return column filters by transaction type "退货" instead of a payment label.
				if(dw_report.CurrentObject == "sum_reced")
				{
					ls_coltitle = "";
					ls_arg = "退货";
				}

				foreach(var row in dic)
				{
					if(row.Value==null)
						continue;

					if(row.Value is DateTime){
						// DateTime values are written with milliseconds so they compare precisely
						// inside the SQL literal.
						ls_value = ((DateTime)row.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
					}else{
						ls_value = row.Value.ToString();
					}

					ls_name = ls_value;
					if(ls_name.ToString()==string.Empty)
						continue;

					switch(row.Key)
					{
						case "startdate":
							if(!base_function.IsDateTime(ls_name)){
								continue;
							}
							// With SYS_24HOUR status "1" the start bound uses selltime, otherwise
							// selldate; the end bound is the same exclusive next-day limit either
							// way.
							if(Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
								ls_where = ls_where + string.Format(" and sell_waste_day.selltime>='{0}' ",ls_name);
							else
								ls_where = ls_where + string.Format(" and sell_waste_day.selldate>='{0}' ",ls_name);
							break;
						case "enddate":
							if(!base_function.IsDateTime(ls_name)){
								continue;
							}
							if(Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
								ls_where = ls_where + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ",ls_name);
							else
								ls_where = ls_where + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ",ls_name);
							break;
						case "receid":
							// LIKE is used, so wildcards in the query value pass through; the
							// organization filter matches department codes whose organ starts with
							// the value.
							ls_where = ls_where + string.Format(" and sell_waste_day.receid like '{0}' ",SqlText(ls_name));
							break;
						case "organ":
							ls_where = ls_where + string.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", SqlText(ls_name));
							break;
					}
				}

				// The clicked row's own organization and cashier narrow the query further than the
				// report-wide filters.
				if(ls_organ != string.Empty)
					ls_where = ls_where + string.Format(" and exists(select 1 from sys_depart where sys_depart.organ='{0}' and sys_depart.code=sell_waste_day.depart) ", SqlText(ls_organ));

				if(ls_receid != string.Empty)
					ls_where = ls_where + string.Format(" and sell_waste_day.receid='{0}' ", SqlText(ls_receid));

				//支付方式
				if(ls_coltitle != string.Empty)
				{
					// "其它" means payments not named by any detail column's title. The titles
					// become a quoted list such as 'a','b', and the query keeps receipts with a 付款
					// or 找钱 line outside that list.
					if(ls_coltitle == "其它")
					{   
                        var coltitile_list = dw_report.config.FindAll(row=>row.GetString("band")=="detail");
						ls_arg = String.Join("','", coltitile_list.Select(row=>SqlText(row.str("coltitle"))));
						ls_arg = "'" + ls_arg + "'";
						ls_where = ls_where + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type in ('付款','找钱') and s1.payment not in ({2}) and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ",ldt_startdate,ldt_enddate,ls_arg);
						ls_arg = string.Empty;
					}
					else
					{
						// Matches whole receipts (same posid and receipt) that contain a line with
						// this payment in the date range, so every line of such a receipt is
						// returned.
						ls_where = ls_where + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.payment='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ",ldt_startdate,ldt_enddate,SqlText(ls_coltitle));
					}
				}

				if(ls_arg != string.Empty)
				{
					ls_where = ls_where + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ",ldt_startdate,ldt_enddate,ls_arg);
				}

				dw_temp.DataWindowObject = "dw_sell_waste_day";
				// The base SQL comes from dw_sell_waste_day's stored query, with the accumulated
				// conditions added by gf_add_where.
				ls_sql = base_function.gf_add_where(dw_temp.is_sql, ls_where);
				var ls_detail = new List<g.xdic>();

				try
				{
					u_infobox.setinfo("正在检索数据....");
					ls_detail = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

					// The same query is run again against SELL_WASTE_ALL (table name replaced
					// case-insensitively), and those rows are appended after the daily ones. The
					// info box is cleared in finally even if a query throws.
					ls_where = Regex.Replace(ls_sql, "SELL_WASTE_DAY", "SELL_WASTE_ALL", RegexOptions.IgnoreCase);
					var ls_detail_all = zg.GetSQLJSon(ls_where) as List<g.xdic>;
					ls_detail.AddRange(ls_detail_all);
				}
				finally{
					u_infobox.setinfo("");
				}

				// Shows the combined rows using the dw_sell_waste_day layout.
				ShowDetailInfo("dw_sell_waste_day",ls_detail);
			}
		}
		
	}
}
