/*
 * Base window for component sheets, derived from w_basic_window, that adjusts query building and
 * quick search and fixes which library and commodity list are used. Query parameters pass through
 * GenerateSQlQuery. For one corp id it may raise early start dates, and it then rebuilds the
 * dictionary in a fixed key order before the base class turns it into SQL.
 */
using System;
using System.Windows;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.IO;
using Jalmevik;
using System.Windows.Forms;
using System.Linq;

namespace Jalmevik.Forest.Tiger
{
    public class w_base_component : w_basic_window
    {
        /// <summary>The store's own warehouse that stock requests go out of; empty until a sheet sets it.</summary>
        public string store_organ = string.Empty;
        /// <summary>The second panel of a sheet (the list beside a tree, the rights below a list).</summary>
        public Panel panel2 = new Panel();
        #region 用户菜单关联
        public override string GenerateSQlQuery(g.xdic dic, string ls_sql)
        {
            string ls_where = string.Empty;
            string ls_column = string.Empty;
            string ls_moredate = string.Empty;

            // Works on the result of ForestJson.Clone rather than on dic itself; a null dic
            // becomes an empty dictionary first.
            g.xdic jquery = ForestJson.Clone(dic == null ? new g.xdic() : dic);
            DateTime dt = new DateTime(2023, 1, 1);
            DateTime dt1 = DateTime.Now;
            // For corp 501900 and any user type other than "超级用户", start-date keys that are null
            // or earlier than dt are set to dt; recdate1 is treated the same way only in bill
            // windows.
            if (SYS.corpid == "501900" && this.UserType!="超级用户")
            {
                foreach (var key in jquery.Keys.ToList<string>())
                {
                    // In the stock windows every date stays as given, because the break leaves the
                    // loop on its first pass.
                    if (this.ClassName == "w_repo_acc_stock" || this.DSTable=="cur_stock") break;
                    if (key.ToLower() == "startdate" || key.ToLower() == "busdate1" || key.ToLower()=="selldate1" || key.ToLower()=="selldate" || (this is w_basic_bill && key.ToLower()=="recdate1"))
                    {
                        if (jquery[key] == null)
                            jquery[key] = dt;
                        else
                        {
                            dt1 = jquery.GetDateTime(key);
                            if (dt1 < dt) jquery[key] = dt;
                        }
                    }
                }
            }
            if ( jquery != null)
            {
                // DateTime values come first, then moredate, startdate, enddate, code, card_face
                // and provider, then keys ending in 1, then the rest by key; OrderBy is stable,
                // and the result is copied into a new xdic in that order.
                var sortedMembers = jquery.OrderBy(s => s.Value is DateTime ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "moredate" ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "startdate" ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "enddate" ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "code" ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "card_face" ? 0 : 1)
                    .ThenBy(s => s.Key.ToLower() == "provider" ? 0 : 1)
                    .ThenBy(s => s.Key.EndsWith("1") ? 0 : 1)
                    .ThenBy(s => s.Key);
                g.xdic jquery1 = new g.xdic();
                foreach(var kvp in sortedMembers)
                {
                    jquery1[kvp.Key] = kvp.Value;
                }
                jquery = jquery1;
            }
            ls_sql = base.GenerateSQlQuery(jquery, ls_sql);
            return ls_sql;
        }
        public override string  GetLibraryList()
        {
            string ls_library = string.Empty;
            if (Jalmevik.NoName.ModuleFileName.ToLower() == "elvatix")
            {
                // Looks for the .pbl four levels above the application path under PBOut, and falls
                // back to the bare .dll name when that file is absent.
                ls_library = Jalmevik.NoName.ApplicationPath + @"\..\..\..\..\PBOut\Elvatix\app_vip_object.pbl";
                if (!System.IO.File.Exists(ls_library)) ls_library = "app_vip_object.dll";
            }
            else
            {
                ls_library = Jalmevik.NoName.ApplicationPath + @"\..\..\..\..\PBOut\Keeper\app_keeper.pbl";
                if (!System.IO.File.Exists(ls_library)) ls_library = "app_keeper.dll";
            }
            return ls_library;
        }
        #endregion

        public w_base_component()
        {
            dw_1 = new n_dwobject { Name = "dw_1" };
         }
        /// <summary>
        /// Replaces the base handler with an empty body, so double-clicking a report does nothing
        /// in these windows.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {

        }

        public override bool SetQuickQueryString(IForestConnection zgp, n_dwobject dw_quick, string as_data, ref string as_errmsg)
        {
            bool rtn = false;
            rtn = base.SetQuickQueryString(zgp, dw_quick, as_data, ref as_errmsg);
            if (!rtn) return false;
            // The text is also stored in row 1 of a "quick" column, when the DataWindow has one,
            // but only after the base accepts it.
            if (dw_quick.DataWindowColumnExists("quick")) dw_quick.SetItemString(1, "quick", as_data);
            return true;

        }

        public override string GetCommodityListDataWindowObject()
        {
            return "dw_commodity_info";
        }
    }
}
