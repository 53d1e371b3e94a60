/*
 * Builds a commodity report in which every SQL condition from AddCondition is prefixed with a
 * restriction to A-class rows in commodity_abc. The organ and depart fields get contains-matching,
 * and all other fields go to the base class. A radio group then filters rows that are already
 * loaded on the client. "全部" clears the filter, and the other option keeps rows whose day_kx does
 * not exceed the number typed in its text box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_cxsp : w_basic_zgreport
    {
        public w_repo_cxsp()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // radio_CheckedChanged matches this option by the Text "可销天数< " followed by three
            // U+3000 spaces and reads its Tag as a List<TextBox>. The label given here and what
            // CreateHRedioBox produces from it must stay in step with that case.
            GroupBox rb1 = CreateHRedioBox("全部,可销天数< ***", "全部", 5, "gbox1");
            panel1.Controls.Add(rb1);
            // Placed 20 pixels to the right of QuickBox and centred vertically in panel1.
            rb1.Location = new System.Drawing.Point(QuickBox.Right +20, (panel1.Height - rb1.Height) / 2);
            rb1.Text = "过滤";

        }

        public override void ue_initializtion()
        {
            // Unlike the other reports, the base initialization runs first and DSTable and the
            // query window are assigned afterwards.
            base.ue_initializtion();
            this.DSTable = "commodity";
            is_query_window = "dw_repo_cxsp_query";

            this.dw_report.DataWindowObject = "dw_repo_cxsp";
        }

        public override string  AddCondition(string ls_item, string ls_value)
        {
          // Every return path includes the A-class restriction, so an empty item or value still
          // yields " and commodity_abc.amountabc='A'".
          string ls_sql = " and commodity_abc.amountabc='A'";
          string one_all = string.Empty;

          // Full-width spaces become ASCII spaces before trimming, so a value padded with
          // ideographic spaces on both sides reduces to its bare text.
          ls_value = ls_value.Replace("　", " ").Trim();
          if (ls_item == string.Empty || ls_value == string.Empty) return ls_sql;
          // Doubling backslashes and single quotes keeps the value inside its quoted literal;
          // O'Neil becomes O''Neil.
          string ls_text = ls_value.Replace("\\", "\\\\").Replace("'", "''");

          switch (ls_item.ToLower())
          {
              case "organ":
                  ls_sql += string.Format(" and commodity_abc.organ like '%{0}%' ", ls_text);
                  break;
              case "depart":
                  ls_sql += string.Format(" and commodity_abc.depart like '%{0}%' ", ls_text);
                  break;
              default :
                  // The base receives the unescaped ls_value, and its result is appended after the
                  // A-class restriction.
                  ls_sql += base.AddCondition(ls_item, ls_value);
                  break;
          }
          return ls_sql;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string value=string.Empty;
            string ls_name = string.Empty;
            string ls_type = string.Empty;
            string ls_sql = string.Empty;
            string ls_text = string.Empty;
            string ls_value = string.Empty;

            // Ignores the event raised for the button being unchecked.
            if (!((RadioButton)sender).Checked) return;

            ls_text = ((RadioButton)sender).Text;
            switch (ls_text)
            {
                case "全部":
                    ls_sql = string.Empty;
                    break;
                case "可销天数< \u3000\u3000\u3000":
                    // Without a Tag the handler returns and leaves the current filter as it is.
                    if (((RadioButton)sender).Tag == null) return;
                    List<TextBox> lst = ((RadioButton)sender).Tag as List<TextBox>;

                    foreach (TextBox item in lst)
                    {
                        ls_value = item.Text;
                        if (ls_value == string.Empty) continue;
                        // Empty or non-numeric boxes are skipped, and numbers are reformatted to
                        // one decimal, so "7" becomes 7.0 and "3.46" becomes 3.5.
                        if (!base_function.IsNumber(ls_value)) continue;
                        
                        ls_value = double.Parse(ls_value).ToString("0.0");

                        switch (item.Name)
                        {
                            case "textBox0100":
                                // Only the box named textBox0100 produces a condition; any other
                                // box is read and ignored.
                                ls_sql = string.Format(" and day_kx<= {0} ", ls_value);
                                break;
                        }
                    }
                    break;

            }

            // The leading "1=1" turns the " and ..." fragment into a valid expression, for example
            // " 1=1  and day_kx<= 7.0 ". For "全部", or when no box holds a number, SetFilter
            // receives an empty string.
            if (ls_sql != string.Empty) ls_sql = " 1=1 " + ls_sql;

            // Redraw is suspended while the filter is applied, then restored.
            dw_report.SetRedrawOff();
            dw_report.SetFilter(ls_sql);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }


    }
}
