/*
 * Lists bills from the dw_repo_sendapply_move layout and turns each query field into an SQL
 * fragment that starts with and. AddCondition matches a field name without regard to case and maps
 * it to a condition on billdata_fath or billdata_chi, often through a lookup in commodity or
 * sys_depart. Names it does not handle go to the base implementation.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq.Expressions;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_sendapply_move : Jalmevik.Forest.Tiger.w_basic_report
	{
		public w_repo_sendapply_move() : base()
		{
		}
		
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			
			this.is_query_window = "dw_repo_sendapply_move_query";
			this.dw_report.LibraryList = this.is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_sendapply_move";
			this.DataWindowClearDate = "NO";
		}
		
        /// <summary>
        /// 根据查询条件过滤数据
        /// </summary>
        /// <param name="ls_item">根据不同的名称转换成有效的SQL条件 </param>
        /// <param name="ls_value">SQl条件后面的值</param>
        /// <returns></returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
        	//缺省的add_where    	
            string ls_find = string.Empty;
            
            // Full-width spaces become normal spaces before trimming, so a value made only of such
            // spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_find;
            
            // The default branch receives this copy, trimmed but with its quotes not doubled;
            // every branch here uses the escaped copy.
            string ls_rawvalue = ls_value;
            ls_value = ls_value.Replace("'", "''");
            
            // Matching ignores case, but the operator, verifier, import and export branches insert
            // ls_item as given into the column name.
            switch (ls_item.ToLower())
            {
                case "id":
                    // Prefix match: the value 12 matches any id that begins with 12.
                    ls_find = string.Format(" and billdata_fath.id like '{0}%' ", ls_value);
                    break;
                case "code":
                    ls_find = string.Format(" and billdata_chi.code like '{0}%' ", ls_value);
                    break;
                case "name":
                    // Name is matched anywhere in the text, for example abc gives like '%abc%';
                    // sort and provider match by prefix only.
                    ls_find = string.Format(" and billdata_chi.code in (select code from commodity where name like '%{0}%') ", ls_value);
                    break;
                case "sort":
                    ls_find = string.Format(" and billdata_chi.code in (select code from commodity where sort like '{0}%') ", ls_value);
                    break;  
                case "provider": 
                    ls_find = string.Format(" and billdata_chi.code in (select code from commodity where provider like '{0}%') ", ls_value);
                    break;
                case "operator":
				case "verifier":
					ls_find = string.Format(" and billdata_fath.{1} like '{0}%' ",ls_value,ls_item);
					break;
                case "busdate1":
                    // The busdate bounds are inclusive at both ends.
                    ls_find = string.Format(" and billdata_fath.busdate>='{0}' ", ls_value);
                    break;
                case "recdate1":
                    ls_find = string.Format(" and billdata_fath.recdate>='{0}' ", ls_value);
                    break;
                case "busdate2":
                    ls_find = string.Format(" and billdata_fath.busdate<='{0}' ", ls_value);
                    break;
                case "recdate2":
                    // The upper recdate bound is the start of the next day, so records at any time
                    // on the end date are kept.
                    ls_find = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_value);
                    break;
                case "import":
                case "export":
                    ls_find = string.Format(" and billdata_fath.{0} like '%{1}%' ", ls_item, ls_value);
                    break;
                case "export_organ":
                	ls_find = string.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ", ls_value);
                	break;
                case "import_organ":
                	ls_find = string.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ", ls_value);
                	break;
                case "tre_date1":
                    ls_find = string.Format(" and bill_treasurer.tre_date>='{0}'", ls_value);
                    break;
                case "tre_date2":
                    ls_find = string.Format(" and bill_treasurer.tre_date<dateadd('day',1,'{0}')", ls_value);
                    break;
                case "size":
                	// Compares, by prefix, the two characters of the commodity_chi code that start
                	// at position 9; color uses the two that start at position 11.
                	ls_find = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,9,2) like '{0}%') ",ls_value);
                	break;
                case "color":
                	ls_find = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,11,2) like '{0}%') ",ls_value);
                	break;
                case "class":
                	// No wildcard is added, so class matches exactly unless the value itself
                	// contains one.
                	ls_find = string.Format(" and billdata_chi.code in (select code from commodity where class like '{0}') ",ls_value);
                	break;
                default:
                    ls_find = base.AddCondition(ls_item, ls_rawvalue);
                    break;
            }
            
            return ls_find;
        }
	}
}
