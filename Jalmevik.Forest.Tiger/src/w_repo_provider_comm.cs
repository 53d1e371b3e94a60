/*
 * Builds a provider report whose double-click handler drills into commodities. It reads the
 * provider and organ of the clicked detail row and builds a commodity query for that provider. The
 * query is narrowed by which object was clicked, run through zg.GetSQLJSon, and its rows are shown
 * in a modal w_basic_showdetail grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_provider_comm : w_basic_zgreport
    {
        public w_repo_provider_comm()
        {
        }

        public override void ue_initializtion()
        {
            // DSTable is not assigned here, so whatever the base class provides is kept.
            is_query_window = "dw_repo_provider_comm_query";

            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_provider_comm";
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string provider = string.Empty;
            string organ = string.Empty;

            string where = string.Empty;
            int row = 0;

            List<g.xdic> dic = null;
            string sql = string.Empty;

            ObjectAtPointer op;
            op = dw_report.ObjectUnderMouse;
            // An empty object name means nothing is under the pointer.
            string name = op.Gob.Name;
            DialogResult dr = DialogResult.Cancel;
            if (name == string.Empty) return;
            // Only clicks in the detail band on a real row (row above zero) go on to a query;
            // header and summary clicks are ignored.
            if (op.Band.Type != BandType.Detail) return;
            row = op.RowNumber;
            if (row <= 0) return; ;
            // jquery holds the last query's values and is needed for the date range in the nums1
            // case.
            if (jquery == null) return;

            // Null cells become empty strings, so the SQL then compares against ''.
            provider =dw_report.IsItemNull(row, "provider") ? string.Empty : dw_report.GetItemString(row, "provider");
            organ = dw_report.IsItemNull(row, "organ") ? string.Empty : dw_report.GetItemString(row, "organ");

            // Matches commodities whose own provider is this one, or that have a provider_price
            // row for this provider with an empty organ.
            sql = string.Format("select * from commodity where (commodity.provider='{0}' or exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.code=commodity.code and provider_price.organ='')) ",
                provider.Replace("\\", "\\\\").Replace("'", "''"));
            switch (name)
            {
                // "coms" keeps commodities that have sell_data rows at the row's organ; "date_1"
                // keeps those with none.
                case "coms":
                    where = string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ='{0}') ", organ.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                case "date_1":
                    where = string.Format(" and not exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ='{0}') ", organ.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                // The end bound adds one day with a strict less-than, so records from the whole
                // end day are included.
                case "nums1":
                    where = string.Format(" and commodity.recdate>='{0}' and commodity.recdate<date_add('{1}',interval 1 day) ",
                        jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"), jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));
                    break;
            }
            // Any other clicked name runs the unnarrowed provider query.
            if (where != string.Empty) sql = base_function.gf_add_where(sql, where);


            // If the result is not a List<g.xdic>, dic is null and the handler ends without
            // opening a window.
            dic = zg.GetSQLJSon(sql) as List<g.xdic>;
            if (dic == null) return;

            w_basic_showdetail w = new w_basic_showdetail();
            w.LibraryList = is_LibraryList;
            w.DataWindowObject = "dw_repo_commodity_grid";
            // The rows reach the detail window through its Tag.
            w.Tag = dic;
            w.ShowDialog();
        }
    }
}
