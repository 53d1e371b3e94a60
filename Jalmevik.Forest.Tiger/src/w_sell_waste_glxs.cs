/*
 * Defines a report window over sell_waste_day that turns query-form values into SQL filter
 * fragments and then filters the retrieved rows by a count column. AddCondition puts the query
 * dictionary in a fixed key order so that dates come first, and each code, sort and provider pair
 * arrives as first bound, join word, second bound. It then appends one fragment per key. The nums
 * value it stores in li_nums is applied later by ue_retrieveend as a row filter. CheckQuery asks
 * for confirmation on date spans over ten days, ModifyDefaultQueryData seeds yesterday's dates,
 * and ModifyQueryResult unescapes the message the base returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	using g;

    internal class w_sell_waste_glxs : w_basic_zgreport
    {
        public string is_tbname = string.Empty;
        public string is_type = string.Empty;
        public string is_sql = string.Empty;
        /// <summary>
        /// Minimum nums value for the row filter in ue_retrieveend. It starts at 2, is overwritten
        /// by a nums query value, and keeps that value for later queries until another nums
        /// arrives.
        /// </summary>
        int li_nums = 2;
        #region 构造函数
        public w_sell_waste_glxs() 
        {
        }

        #endregion
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "sell_waste_day";
            is_query_window = "dw_sell_waste_glxs_query";
            dw_report.DataWindowObject = "dw_sell_waste_glxs";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
        }
        public override string AddCondition(xdic rq)
        {
            string sqlall = string.Empty;
            string sqlclass = string.Empty;
            string tmpstr = string.Empty;
            string strc1 = string.Empty;string strc2 = string.Empty;
            string strs1 = string.Empty;string strs2 = string.Empty;
            string strp1 = string.Empty;string strp2 = string.Empty;
            //正序
            string classlj = string.Empty;
            string splj = string.Empty;
            string plj = string.Empty;

            // Orders keys as startdate, enddate, code1, codelj, code2, sort1, sortlj, sort2,
            // provider1, providerlj, provider2, then the rest by key. The code2, sort2 and
            // provider2 cases read the values stored by their 1 and lj keys, so those must be
            // visited first.
            IOrderedEnumerable<KeyValuePair<string, object>> oop = rq.OrderBy(s=>s.Key.ToLower() == "startdate" ? 0:1).ThenBy(s=>s.Key.ToLower() == "enddate" ? 0:1)
                .ThenBy(s=>s.Key.ToLower() == "code1" ? 0:1).ThenBy(s=>s.Key.ToLower() == "codelj" ? 0:1).ThenBy(s=>s.Key.ToLower() == "code2" ? 0:1)
                .ThenBy(s=>s.Key.ToLower() == "sort1" ? 0:1).ThenBy(s=>s.Key.ToLower() == "sortlj" ? 0:1).ThenBy(s=>s.Key.ToLower() == "sort2" ? 0:1)
                .ThenBy(s=>s.Key.ToLower() == "provider1" ? 0:1).ThenBy(s=>s.Key.ToLower() == "providerlj" ? 0:1).ThenBy(s=>s.Key.ToLower() == "provider2" ? 0:1)
                .ThenBy(s=>s.Key);
            xdic rqtmp = new xdic();
            foreach (var item in oop)
            {
                // The loop below walks rqtmp, which is filled here in the sorted order.
                rqtmp[item.Key] = item.Value;
            }

            foreach (KeyValuePair<string, object> condition in rqtmp)
            {
                tmpstr = string.Empty;
                // Null values are skipped except for the six bound keys. Keeping them means code2,
                // sort2 and provider2 still reach their case, so a lone first bound can emit its
                // fragment, and a null first bound clears the earlier value.
                if (null == condition.Value && condition.Key != "code1" && condition.Key != "code2" &&
                    condition.Key != "sort1" && condition.Key != "sort2" && condition.Key != "provider1" && condition.Key != "provider2")
                    continue;
                // Dates are written with milliseconds so the SQL comparison keeps full precision.
                if (condition.Value is DateTime)
                    tmpstr = ((DateTime)condition.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                else
                    tmpstr = condition.Value == null ? string.Empty : condition.Value.ToString();
                // Empty strings are skipped with the same exceptions. An empty codelj, sortlj or
                // providerlj therefore leaves its join word empty, and JoinOperator then falls
                // back to "and".
                if ((tmpstr.ToString() == string.Empty || tmpstr.Length < 1) && condition.Key != "code1" && condition.Key != "code2" &&
                    condition.Key != "sort1" && condition.Key != "sort2" && condition.Key != "provider1" && condition.Key != "provider2")
                    continue;
                // Cleared for every key so that only the fragment built from the current key is
                // appended below.
                sqlclass = string.Empty;
                switch (condition.Key)
                {
                    case "nums":
                        // int.Parse throws a FormatException if the nums value is not an integer.
                        li_nums = int.Parse(tmpstr);
                        break;
                    case "startdate":
                        if (base_function.IsDateTime(tmpstr))
                            sqlclass = string.Format(" and s1.selldate>='{0}' ", tmpstr);
                        break;
                    case "enddate":
                        if (base_function.IsDateTime(tmpstr))
                            sqlclass = string.Format(" and s1.selldate<='{0}' ", tmpstr);
                        break;

                    case "organ":
                        // Matches departments whose organ starts with the given value. The
                        // fragment is appended to sqlall directly rather than through sqlclass.
                        sqlall += string.Format(" and s1.depart in (select code from sys_depart where organ like '{0}%') ", tmpstr.Replace("'", "''"));
                        break;
                    case "code1":
                        // Only stored here. The fragment is built when code2 is visited.
                        strc1 = tmpstr.Replace("'", "''");
                        break;
                    case "codelj":
                        classlj = tmpstr;
                        break;
                    case "code2":
                        strc2 = tmpstr.Replace("'", "''");
                        // A bound counts only if it has at least two characters. With code1 "01"
                        // and code2 "" the result is " and c1.code like '01%' ". With code1 "0"
                        // and code2 "02" only the c2 test is emitted, and with both bounds too
                        // short nothing is added.
                        if (strc1 == string.Empty || strc1.Length < 2)
                        {
                            if (strc2 == string.Empty || strc2.Length < 2)
                            { }
                            else
                            {
                                sqlclass = string.Format(" and c2.code like '{0}%' ", strc2);
                            }
                        }
                        else
                        {
                            if (strc2 == string.Empty || strc2.Length < 2)
                            {
                                sqlclass = string.Format(" and c1.code like '{0}%' ", strc1);
                            }
                            else
                            {
                                // Example: code1 "01", codelj "or" and code2 "02" give " and
                                // (c1.code like '01%' or c2.code like '02%')".
                                sqlclass = string.Format(" and (c1.code like '{0}%' {1} c2.code like '{2}%')", strc1, JoinOperator(classlj), strc2);
                            }
                        }
                        break;
                    case "sort1":
                        strs1 = tmpstr.Replace("'", "''");
                        break;
                    case "sortlj":
                        splj = tmpstr;
                        break;
                    case "sort2":
                        strs2 = tmpstr.Replace("'", "''");
                        // Same two-character rule and join logic as the code pair, applied to the
                        // sort column.
                        if (strs1 == string.Empty || strs1.Length < 2)
                        {
                            if (strs2 == string.Empty || strs2.Length < 2)
                            { }
                            else
                            {
                                sqlclass = string.Format(" and c2.sort like '{0}%' ", strs2);
                            }
                        }
                        else
                        {
                            if (strs2 == string.Empty || strs2.Length < 2)
                            {
                                sqlclass = string.Format(" and c1.sort like '{0}%' ", strs1);
                            }
                            else
                            {
                                sqlclass = string.Format(" and (c1.sort like '{0}%' {1} c2.sort like '{2}%')", strs1, JoinOperator(splj), strs2);
                            }
                        }
                        break;
                    case "provider1":
                        strp1 = tmpstr.Replace("'", "''");
                        break;
                    case "providerlj":
                        plj = tmpstr;
                        break;
                    case "provider2":
                        strp2 = tmpstr.Replace("'", "''");
                        // Same rule again for the provider column.
                        if (strp1 == string.Empty || strp1.Length < 2)
                        {
                            if (strp2 == string.Empty || strp2.Length < 2)
                            { }
                            else
                            {
                                sqlclass = string.Format(" and c2.provider like '{0}%' ", strp2);
                            }
                        }
                        else
                        {
                            if (strp2 == string.Empty || strp2.Length < 2)
                            {
                                sqlclass = string.Format(" and c1.provider like '{0}%' ", strp1);
                            }
                            else
                            {
                                sqlclass = string.Format(" and (c1.provider like '{0}%' {1} c2.provider like '{2}%')", strp1, JoinOperator(plj), strp2);
                            }
                        }
                        break;
                    default:
                        // Any other key is handed to the base overload that builds a fragment from
                        // a single key and value.
                        sqlclass = AddCondition(condition.Key, tmpstr);
                        break;

                }
                if (sqlclass != string.Empty)
                    sqlall += sqlclass;
            }
            return sqlall;
        }
        private static string JoinOperator(string value)
        {
            // Only a trimmed, case-insensitive "or" yields "or". Null, empty or any other text
            // yields "and".
            string op = (value ?? string.Empty).Trim();
            if (op.Equals("or", StringComparison.OrdinalIgnoreCase))
                return "or";
            return "and";
        }
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // DateTime.Today is midnight, so both defaults are midnight at the start of yesterday.
            qs["startdate"] = DateTime.Today.AddDays(-1);
            qs["enddate"] = DateTime.Today.AddDays(-1);
        }
        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool state = false;
            int ints =0;
            state = base.CheckQuery(ref as_errmsg, qs);
            if (!state)
                return state;
            // Fallbacks used when a date is missing or not a DateTime. With only one date
            // supplied, the span to the fallback is large enough to trigger the prompt.
            DateTime dt1 = new DateTime(2000,1,1);
            DateTime dt2 = new DateTime(2099,12,31);
            if (null != qs["startdate"] && qs["startdate"] is DateTime)
                dt1 = qs.GetDateTime("startdate");
            if (null != qs["enddate"] && qs["enddate"] is DateTime)
                dt2 = qs.GetDateTime("enddate");
            // Example: a start on the 1st and an end on the 12th gives 11 days, which prompts. An
            // end before the start gives a negative span and never prompts.
            ints = (dt2 - dt1).Days;
            if (ints > 10)
            {
                // The default button is No, so pressing Enter cancels the query.
                if (MessageBox.Show("查询期间太长，可能无法查出结果，是否继续?",
                    "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return false;
            }
            return true;
        }


        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string  outmsgstr = string.Empty;
            try
            {
                // Redraw is turned off while the base call runs, and the finally block turns it
                // back on even if that call throws.
                dw_temp.SetRedrawOff();
                outmsgstr = base.ModifyQueryResult(zg1, obj);
            }
            finally
            {
                dw_temp.SetRedrawOn();
            }

            // Converts the escapes in the returned message: '#' becomes a double quote and "|`"
            // becomes a line break.
            outmsgstr = outmsgstr.Replace("#", "\"").Replace("|`","\r\n");
            return outmsgstr;


        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            bool state=base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            // The filter applies only when the report has a nums column and more than one row.
            if (dw_report.DataWindowObjectExists("nums") && dw_report.RowCount >1)
            {
                // Values below 2 are raised to 2, so the filter always hides rows with nums under
                // 2.
                if (li_nums <= 1)
                    li_nums = 2;
                dw_report.SetFilter("nums>=" + li_nums.ToString());
                dw_report.Filter();
            }
            return state;
        }
    }
}
