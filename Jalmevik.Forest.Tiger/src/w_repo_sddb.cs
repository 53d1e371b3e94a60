/*
 * A report whose rows carry a selltype, with a radio group that chooses which selltype rows are
 * shown. The rows are filtered on the client, not queried again. ls_Filter holds the current
 * filter expression. SetFormLayout sets it to the default button, the radio handler changes it,
 * and ue_retrieveend applies it again after each retrieve, so a new retrieve keeps the chosen
 * view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger {
	internal class w_repo_sddb : w_basic_zgreport {
		/// <summary>
		/// Holds a DataWindow filter expression of the form selltype='&lt;type&gt;'. It starts
		/// empty until SetFormLayout runs.
		/// </summary>
		String ls_Filter = String.Empty;
		public w_repo_sddb() {
		}

		public override void  SetFormLayout() {
			base.SetFormLayout();
			GroupBox rb = CreateHRedioBox("销售金额,客单数","销售金额",10,"");
			panel1.Controls.Add(rb);
			QuickBox.Visible = false;
			label1.Visible = false;
			rb.Location = new System.Drawing.Point(6,(panel1.Height-rb.Height)/2);	//查询方式	
			rb.Text = "";
			// Matches the default button 销售金额, so the first retrieve already shows only that type.
			ls_Filter = "selltype='"+"销售金额'";
		}

    	public override void ue_initializtion() {
			base.ue_initializtion();
    		DSTable = "commodity";
			is_query_window = "dw_graph_line_day_query";
			dw_report.DataWindowObject = "dw_repo_sddb";
		}

		public virtual void uf_Filter() {
			dw_report.SetRedrawOff();
			dw_report.SetFilter(ls_Filter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}


		public override void radio_CheckedChanged(System.Object sender, System.EventArgs e) {
			String ls_item = String.Empty;
			String ls_value = String.Empty;
			String ls_extcondition = String.Empty;
			String ls_singleCondition = String.Empty,   ls_type = String.Empty;
			// A Boolean or any sender that is not a RadioButton leaves the filter unchanged.
			if(sender is Boolean) {
				return;
			} else if(sender is RadioButton) {
				if(!((RadioButton)sender).Checked) return;
				// The filter value comes from the button's Tag, not its Text.
				ls_type = ((RadioButton)sender).Tag.ToString();
			} else return;
			ls_Filter = "selltype='"+ls_type+"'";
			uf_Filter();
			dw_report.SetRedrawOn();
		}
		
		public override bool  ue_retrieveend(IForestConnection zgpipe, String as_currentid = "", String as_redraw = "YES") {
			// Runs the base retrieve handling first and then filters, so the newly fetched rows
			// are narrowed at once.
			base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
			uf_Filter();
			return true;
		}
	}
}
