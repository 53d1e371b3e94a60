/*
 * Adds shared sheet-window behaviour for commodity conditions, saved default values, detail
 * pop-ups, bill generation and handling of dw_1 events. ShowDetailInfo packs its arguments into an
 * xdic and passes them to ShowCommodityInfo. In other modes, ShowCommodityInfo builds a request
 * from a row and loads a DataWindow object into dw_temp only to learn its query type. It runs the
 * procedure or SQL and shows a modal window holding the request and result.
 * DataWindowGenerateBillInfo writes header and line SQL in one transaction, then opens the bill
 * window filtered to the new ids. dw_1_DataChanged wraps dw_1_ItemChanged, and dw_1_Click replays
 * clicks as focus changes so dropdown filters apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using Sybase.DataWindow;
using xdic = g.xdic;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_window : wpfc_w_sheet
    {
        //商品查询条件增加经营方式
      public virtual string SetBatchCondition(string xxx)
      {
          // Picks one department value from the current row of dw_1. Stock-in windows try import,
          // then depart, then export; stock-out windows try export, depart, then import. A column
          // is read only when it exists and its visible property is "1", and a later column is
          // tried only while the value is still empty. Other windows get no department.
          string ls_import = string.Empty;
          if (this is w_bill_stockin && dw_1.IsValid)
          {
              if (dw_1.DataWindowColumnExists("import") && (dw_1.Describe("import.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
              }
              if (string.IsNullOrEmpty(ls_import) && dw_1.DataWindowColumnExists("depart") && (dw_1.Describe("depart.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "depart") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "depart");
              }
              if (string.IsNullOrEmpty(ls_import) && dw_1.DataWindowColumnExists("export") && (dw_1.Describe("export.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
              }
          }
          else if (this is w_bill_stockout && dw_1.IsValid)
          {
              if (dw_1.DataWindowColumnExists("export") && (dw_1.Describe("export.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
              }
              if (string.IsNullOrEmpty(ls_import) && dw_1.DataWindowColumnExists("depart") && (dw_1.Describe("depart.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "depart") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "depart");
              }
              if (string.IsNullOrEmpty(ls_import) && dw_1.DataWindowColumnExists("import") && (dw_1.Describe("import.visible") == "1"))
              {
                  ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
              }
          }
          string ls_result = string.Empty;
          // The clause requires a sell_data row for this commodity code in that department with
          // state '正常'. Single quotes are doubled so the value stays inside the literal, e.g. O'K
          // becomes 'O''K'.
          if (!string.IsNullOrEmpty(ls_import))
              ls_result = string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.depart='{0}' and sell_data.state='正常') ", ls_import.Replace("'", "''"));
          // A null centerid also differs from string.Empty and adds the clause. A null SYS.organ
          // yields an empty literal.
          if (SYS.centerid != string.Empty)
          {
              ls_result += string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ='{0}' and sell_data.state='正常') ", (SYS.organ ?? string.Empty).Replace("'", "''"));
          }
          // With no department and an empty centerid, xxx comes back unchanged.
          return xxx + ls_result;
      }
        /** DataProcABC 数据储存前处理数据
  * 必须重载 **/
      public virtual bool DataProcABC_28(n_dwobject as_dwo, string as_type)
      {
          // The base version does no processing and reports success.
          return true;
      }

        //保存默认值
        /// <summary>
        /// 保存默认值
        /// </summary>
        /// <returns></returns>
      public virtual bool SaveDefaultValue()
      {
          string ls_result = string.Empty, ls_column = string.Empty;
          bool lb_savesuccess=false; 
          // The 'DefaultConfig' list of this window's appconfig entry holds one xdic per
          // DataWindow, with its name under "name" and a comma-separated column list under
          // "column".
          List<xdic> width_list = (appconfig[ClassName] as xdic)["DefaultConfig"] as List<xdic>;
          if ((width_list ?? null) != null && width_list.Count > 0)
          {
              ls_result = string.Join(",", width_list.Select(row => row.GetString("name")));
              // Commas at both ends let the IndexOf test match whole names only. Names a and bc
              // give ",a,bc,", which contains ",bc," but not ",b,".
              ls_result = "," + ls_result + ",";
              var ll_dw = dwctrls.FindAll(row => ls_result.IndexOf("," + row.Name + ",") >= 0);
              foreach (var dw in ll_dw)
              {
                  // A DataWindow with no current row or no rows is skipped and keeps its previous
                  // DefaultValue.
                  if (dw.il_CurrentRow <= 0 || dw.RowCount <= 0) continue;
                  // The flag is reset for each DataWindow that passes the row check, so the
                  // message at the end depends on the last one processed.
                  lb_savesuccess = false;
                  // If two config entries share a name, only the first receives the values.
                  var xd_default = width_list.First(row => row.GetString("name") == dw.Name);
                  ls_column = xd_default.GetString("column");
                  string[] cols=ls_column.Split(',');
                  xdic xd = new xdic();
                  foreach(string ls_col in cols)
                  {
                      if(ls_col.Trim()==string.Empty) continue;
                      if (!dw.DataWindowColumnExists(ls_col)) continue;
                      // Null and empty values are left out, so the saved map holds only filled
                      // columns. A value of "a" in column x gives {x: "a"}.
                      ls_column = dw.IsItemNull(dw.il_CurrentRow, ls_col) ? string.Empty : dw.GetItemString(dw.il_CurrentRow, ls_col);
                      if (ls_column != string.Empty) 
                      {
                          xd[ls_col] = ls_column;
                          lb_savesuccess = true;
                      }
                  }
                  // DefaultValue is replaced only when at least one column had a value, so an
                  // all-empty row keeps the old defaults. The method returns true on every path.
                  if(lb_savesuccess)xd_default["DefaultValue"] = xd;
              }
              if(lb_savesuccess) System.MsgBox.Show("默认值已经保存在本机!");
          }
          return true;
      }

      public virtual void ShowDetailInfo(string as_dwo, object obj1)
      {
          // Names starting with "w_" are window class names. A string argument containing " and "
          // in any case becomes the where entry, and anything else becomes Result. Other names are
          // DataWindow objects, with obj1 as Result. The xdic goes to ShowCommodityInfo under
          // "直接显示", which uses it without a query.
          xdic xd = new xdic();
          if (as_dwo.StartsWith("w_"))
          {
              xd["window"] = as_dwo;
              if (obj1 is string && (obj1 as string).ToLower().IndexOf(" and ") >= 0)
                  xd["where"] = obj1 as string;
              else
                  xd["Result"] = obj1;
          }
          else
          {
              xd["dwobject"] = as_dwo;
              xd["Result"] = obj1;
          }
          ShowCommodityInfo("直接显示", xd);
      }

      public virtual void ShowDialogResult(string as_window,object obj1)
      {
      }
        

      /// <summary>
      /// Window, DataWindow object, where clause, result format and dialog size start with defaults
      /// that each branch can replace before the window is shown.
      /// </summary>
      public virtual void ShowCommodityInfo(string as_text, object obj1)
      {
          string ls_dwo = string.Empty, ls_sql = string.Empty, ls_stype = string.Empty;
          xdic xd = null;
          string ls_where = string.Empty, ls_returnType = string.Empty;
          string ls_window = "w_basic_showdetail";
          wpfc_w_master rn_window = null;
          // These two values become the dialog's Width and Height, not its position. The default
          // size is 1020 by 520.
          int InTop = 1020, InLeft = 520;
          object result = null;
          //json，text
          string ls_resulttype = "json";
          List<xdic> node = null;
          // In direct mode the caller's xdic is used as is, and is_LibraryList is added only if
          // absent. A window name switches to that window at 1024 by 640. Otherwise a dwobject is
          // required, and the method returns without it.
          if (as_text == "直接显示" && obj1 is xdic)
          {
              xd = obj1 as xdic;
              if (!xd.ContainsKey("is_LibraryList"))
                  xd["is_LibraryList"] = is_LibraryList;
              if (xd.GetString("window") != string.Empty)
              {
                  ls_window = xd.GetString("window");
                  InTop = 1024;
                  InLeft = 640;
              }
              else
              {
                  if (xd.GetString("dwobject") == string.Empty) return;
                  ls_dwo = xd.GetString("dwobject");
              }
          }
          else
          {
              // In other modes, obj1 must be a non-empty List<xdic>. Only the first entry is used,
              // after NewResultJson, and a null result ends the method.
              node = obj1 as List<xdic>;
              if (node == null || node.Count == 0)
              {
                  System.MsgBox.ShowError("无效的请求参数!");
                  return;
              }
              xd = node[0];
              xd = NewResultJson(xd, as_text);
              if (xd == null) return;
              // Each case picks a DataWindow object. Select-based cases get a where clause on the
              // row's key with quotes doubled, while ledger cases put request parameters into xd
              // instead. An unmatched text leaves ls_dwo empty, so the method returns after the
              // switch.
              switch (as_text)
              {
                  case "查看资料":
                      if (xd.GetString("code") == string.Empty) return;
                      ls_window = "w_datum_commodity_info";
                      ls_dwo = "dw_datum_commodity_card";
                      ls_where = ls_where = string.Format(" and commodity.code='{0}' ", xd.GetString("code").Replace("'", "''"));
                      InTop = 892;
                      InLeft = 677;
                      break;
                  case "会员资料":
                      ls_dwo = "dw_vip_guest_set";
                      ls_where = string.Format(" and vip_cards.card_id='{0}' ", xd.GetString("card_id").Replace("'", "''"));
                      InLeft = 800;
                      break;
                  case "查看票据":
                  case "显示票据":
                  case "打开单据":
                      // The bill cases take the window, DataWindow object and where clause from
                      // the row itself.
                      ls_window = xd.GetString("window");
                      ls_dwo = xd.GetString("DataWindowObject");
                      ls_where = xd.GetString("where");
                      InTop = 1024;
                      InLeft = 640;
                      break;
                  case "显示库存":
                      ls_dwo = "dw_repo_acc_stock_mx";
                      ls_where = string.Format(" and commodity.code='{0}' ", xd.GetString("code").Replace("'", "''"));
                      break;
                  case "商品台帐":
                      ls_dwo = "dw_repo_jxctz";
                          if (xd.GetString("code") == string.Empty) return;
                          
                      // The ledger shows a label built from code and name. provider and name are
                      // removed from the request, and the date range covers the last eighteen
                      // months up to today.
                      xd["comm_info"]="商品编号:["+xd.GetString("code")+"]"+xd.GetString("name");
                      xd.Remove("provider");
                      xd.Remove("name");
                    xd["corpid"] = SYS.corpid;
                    xd["startdate"] = DateTime.Today.AddMonths(-18);
                    xd["enddate"] = DateTime.Today;
                    if (SYS.nature == "9") xd["organ"] = SYS.organ;
                    if (CenterID == string.Empty && SYS.corpid == "501950") xd["depart"] = " ";
                    // Without a depart, one comes from the current row of dw_main. Its depart is
                    // used if set. Otherwise export is used when the row's organ_code equals
                    // SYS.organ_code, or import when it differs, each only if non-empty.
                    if (xd.GetString("depart") == string.Empty)
                    {
                        var list = dw_main.ExportJson(dw_main.il_CurrentRow, dw_main.il_CurrentRow, "", "");
                        if (list != null && list.Count > 0)
                        {
                            var xd1 = list[0];
                            if (xd1.GetString("depart") != string.Empty)
                            {
                                xd["depart"] = xd1["depart"];
                            }
                            else if (xd1.GetString("organ_code") == SYS.organ_code && xd1.GetString("export") != string.Empty)
                            {
                                xd["depart"] = xd1["export"];
                            }
                            else if (xd1.GetString("organ_code") != SYS.organ_code && xd1.GetString("import") != string.Empty)
                            {
                                xd["depart"] = xd1["import"];
                            }
                        }
                    }
                    xd["acceptid"] = "";
                    break;
                case "积分台帐":
                    ls_dwo = "dw_repo_integraltz";
                    xd["type"] = "积分";
                    // The card-based ledgers need card_face and return without it. 返利台帐 uses the
                    // same object and range as 消费台帐 and adds nature "05".
                    if (xd.GetString("card_face") == string.Empty) return;
                    xd["comm_info"] = "会员卡号:" + xd.GetString("card_face");
                    xd["corpid"] = SYS.corpid;
                    xd["startdate"] = DateTime.Today.AddMonths(-18);
                    xd["enddate"] = DateTime.Today;
                    break;
                case "消费台帐":
                    ls_dwo = "dw_repo_cardtz";
                      if (xd.GetString("card_face") == string.Empty) return;
                      xd["comm_info"] = "会员卡号:" + xd.GetString("card_face");
                    xd["corpid"] = SYS.corpid;
                    xd["startdate"] = DateTime.Today.AddMonths(-18);
                    xd["enddate"] = DateTime.Today;
                    break;
                case "返利台帐":
                    ls_dwo = "dw_repo_cardtz";
                    if (xd.GetString("card_face") == string.Empty) return;
                    xd["comm_info"] = "会员卡号:" + xd.GetString("card_face");
                    xd["corpid"] = SYS.corpid;
                    xd["startdate"] = DateTime.Today.AddMonths(-18);
                    xd["enddate"] = DateTime.Today;
                    xd["nature"] = "05";
                    break;
                case "应付款台帐":
                    ls_dwo = "dw_repo_balance_tz";
                      if (xd.GetString("provider") == string.Empty) return;
                    xd["corpid"] = SYS.corpid;
                      // The payable ledger looks back two years rather than eighteen months.
                      xd["startdate"] = DateTime.Today.AddYears(-2);
                      xd["enddate"] = DateTime.Today;
                      // jquery entries fill only keys the row lacks, so row values take
                      // precedence.
                      foreach (var item in jquery)
                      {
                          if (!xd.ContainsKey(item.Key))
                              xd[item.Key] = item.Value;
                      }
                      xd["cxfs"] = "台帐";
                    break;
                case "调价明细":
                    ls_dwo = "dw_repo_adjustinfo";
                    ls_where = string.Format(" and commodity.code='{0}' ", xd.GetString("code").Replace("'", "''"));
                    // The "text" result type makes the select branch call GetSQLResult instead of
                    // GetSQLJSon.
                    ls_resulttype = "text";
                    break;
                case "收银明细":
                    ls_dwo = "dw_sell_waste_all";
                    ls_where = string.Format(" and commodity.code='{0}' ", xd.GetString("code").Replace("'", "''"));
                    ls_resulttype = "text";
                    break;
                case "历史进价":
                    ls_dwo = "dw_repo_hist_costprice";
                    ls_where = string.Format(" and commodity.code='{0}' ", xd.GetString("code").Replace("'", "''"));
                    ls_resulttype = "text";
                    break;
                case "实盘明细":
                    ls_dwo = "dw_repo_checkdetail";
                    // Matches the code itself or any id listed for it in commodity_chi, limited to
                    // the row's busdate.
                    ls_where = string.Format(" and (check_chi.code='{0}' or check_chi.code in (select id from commodity_chi where code='{0}')) and check_fath.busdate='{1}' ", xd.GetString("code").Replace("'", "''"), xd.GetString("busdate").Replace("'", "''"));
                    ls_resulttype = "text";
                    break;
              }
              // These keys are set after the switch, so they overwrite any row values with the
              // same names.
              xd["dwobject"] = ls_dwo;
              xd["op_code"] = op_code;
              xd["op_name"] = op_name;
              xd["is_LibraryList"] = is_LibraryList;
              if (ls_dwo == string.Empty) return;

              // dw_temp serves only to read the object's query type, SQL text and procedure name.
              // ModifyRequestJson can still change the request before it runs.
              dw_temp.LibraryList = is_LibraryList;
              dw_temp.DataWindowObject = ls_dwo;
              ls_stype = dw_temp.is_QueryType;
              xd = ModifyRequestJson(as_text,xd);
              // Procedure objects receive the whole xd as parameters. Select objects get ls_where
              // merged into their SQL, and the :as_organ placeholder becomes the quoted SYS.organ.
              // Any other query type ends the method without opening a window.
              switch (ls_stype)
              {
                  case "proc":
                  case "procedure":
                      result = zg.GetProcJson(dw_temp.proc, xd);
                      xd["Result"] = result;
                      
                      break;
                  case "select":
                      ls_sql = base_function.gf_add_where(dw_temp.is_sql, ls_where);
                      if (ls_sql.IndexOf(":as_organ") > 0) ls_sql = ls_sql.Replace(":as_organ", "'" + (SYS.organ ?? string.Empty).Replace("'", "''") + "'");
                      if (ls_resulttype == "text")
                      {
                          result = zg.GetSQLResult(ls_sql);
                      }
                      else
                      {
                          result = zg.GetSQLJSon(ls_sql);
                      }
                      xd["Result"] = result;
                      break;
                  default:
                      return;
              }
          }
          // "打开单据" opens the bill as a child window with the raw result. rn_window stays null, so
          // nothing is disposed afterwards.
          if (as_text == "打开单据")
          {
              OpenChildWindow(ls_window, "M", "", "", result);
          }
          else
          {
              // The window is created by class name in the Jalmevik.Forest.Tiger namespace of the
              // executing assembly, since the assembly name is null. It receives the request
              // through args and Tag, is shown modally, and is disposed after ShowDialog returns.
              System.Runtime.Remoting.ObjectHandle objhandle =
              System.Activator.CreateInstance(null, "Jalmevik.Forest.Tiger." + ls_window);
              rn_window = (wpfc_w_master)objhandle.Unwrap();
              rn_window.zg = zg;
              rn_window.is_corpid = SYS.corpid;
              rn_window.args = xd;
              rn_window.Tag = xd;
              rn_window.Width = InTop;
              rn_window.Height = InLeft;
              rn_window.PrintingSettings = PrintingSettings;
              rn_window.StartPosition = FormStartPosition.CenterScreen;
              rn_window.FormBorderStyle = FormBorderStyle.FixedDialog;
              rn_window.ShowDialog();
          }
          if (rn_window == null) return;
          rn_window.Dispose();
      }

        /// <summary>
        /// 生成新单据
        /// </summary>
        /// <param name="as_type"></param>
        /// <param name="list"></param>
      public virtual void DataWindowGenerateBillInfo(string as_type, List<xdic> list)
      {
          // Builds new bills from the given rows and opens the matching bill window on them.
          string ls_ret;
          StringBuilder sb = new StringBuilder();
          xdic xd = new xdic();
          int ln_lineno = 1;
          // ls_id starts as a 17-digit timestamp down to milliseconds. Only the datachange branch
          // writes it unchanged, and that branch replaces it afterwards with the procedure's
          // output.
          string ls_id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
          string ls_window = string.Empty, ls_where = string.Empty, ls_table = string.Empty, ls_depart = string.Empty, ls_bill_type = string.Empty;
          // Maps the request type to a target window and header table, and several cases rename
          // as_type. An unknown type leaves ls_window empty, so the method returns.
          switch (as_type)
          {
              case "商品调价":
                  ls_window = "w_bill_msadjust";
                  ls_table = "adjust_fath";
                  break;
              case "特价促销":
                  ls_window = "w_bill_agio";
                  ls_table = "adjust_fath";
                  break;
              case "商品补货":
              case "补货":
                  as_type = "补货";
                  ls_window = "w_bill_stockapply";
                  ls_table = "billdata_fath";
                  break;
              case "商品订货":
              case "订货":
                  as_type = "订货";
                  ls_window = "w_bill_order";
                  ls_table = "billdata_fath";
                  break;
              case "商品撤柜":
                  as_type = "撤柜";
                  ls_window = "w_bill_dataset";
                  ls_table = "adjust_fath";
                  ls_bill_type = "bill_046";
                  ls_depart = "商品部门设置单";
                  break;
              case "商品清退":
                  as_type = "退货";
                  ls_window = "w_bill_reced";
                  ls_table = "billdata_fath";
                  ls_bill_type = "bill_012";
                  ls_depart = "商品退货单";
                  break;
          }
          if (ls_window == string.Empty) return;
          if (as_type == "商品撤柜" || as_type == "商品清退")
          {
              // Rows are grouped by organ, and for 商品清退 also by depart and provider. Each group
              // gets one header with a server-issued number, and an empty number stops the method
              // with an error.
              var lx_grp = list.GroupBy(row => new Tuple<string, string, string>(row.GetString("organ"), as_type == "商品清退" ? row.GetString("depart") : "" , as_type=="商品清退"? row.GetString("provider") : ""));
              List<xdic> ll_master = new List<xdic>();
              foreach (var item in lx_grp)
              {
                  // The number prefix combines the organ code from the third character onward with
                  // the first two characters of the bill type's message setting (what there is of it).
                  // The organ code needs at least two characters, or Substring throws.
                  ls_ret = SYS.organ_code.Substring(2)+g.xapi.left(Program.GetSystemConfig(ls_bill_type,"message",""), 2);
                  ls_id = zg.GetServerBillid(SYS.corpid, ls_bill_type, ls_ret);
                  if (ls_id == string.Empty)
                  {
                      MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                      u_infobox.setinfo("");
                      return;
                  }
                  xdic xd_master = new xdic("corpid", SYS.corpid, "id", ls_id, "provider", item.Key.Item3, "contractid", "", "type", "商品部门撤除", "organ", item.Key.Item1, "export", item.Key.Item2, "depart", item.Key.Item2, "operator", op_code, "acctype", "A", "jyfs", "经销", "bill_type", ls_bill_type, "organ_code", SYS.organ_code);
                  ll_master.Add(xd_master);
              }
          }
          else if (as_type == "商品调价" || as_type == "特价促销")
          {
              // bill_041 and bill_042 numbers use the last two characters of the organ code plus
              // "BJ" or "ZK" as their prefix.
              switch (as_type)
              {
                  case "商品调价":
                      ls_id = zg.GetServerBillid(SYS.corpid, "bill_041", g.xapi.right(SYS.organ_code, 2) + "BJ");
                      xd["bill_type"] = "商品售价变更单";
                      break;
                  case "特价促销":
                      ls_id = zg.GetServerBillid(SYS.corpid, "bill_042", g.xapi.right(SYS.organ_code, 2) + "ZK");
                      xd["bill_type"] = "商品特价促销单";
                      break;
              }
              xd["corpid"] = SYS.corpid;
              xd["id"] = ls_id;
              xd["busdate"] = DateTime.Today;
              xd["organ_code"] = SYS.organ_code;
              xd["operator"] = op_name;
              xd["agio"] = 0;
              xd["recdate"] = DateTime.Now;
              // Header and lines become ';'-separated SQL for the listed columns. They are
              // collected in sb so they run together in one transaction.
              ls_ret = ForestJson.to_sql(xd, "adjust_fath", "", "corpid,id,billid,provider,contractid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,amount,sum_cost,sum_price,spec_price,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type", "", ";", 0);
              sb.AppendLine(ls_ret);
              // Each line gets the header id, with old and new prices both set to the current
              // price and memprice and agio 0. tick runs 100, 200, 300 and so on, and kd is a
              // lowercase GUID. From w_repo_acc_stock, stock amount and cost come from amount and
              // sum_cost.
              foreach (xdic xd_ in list)
              {
                  xd_["corpid"] = SYS.corpid;
                  xd_["id"] = ls_id;
                  if (ClassName == "w_repo_acc_stock")
                  {
                      xd_["stock_amou"] = xd_["amount"];
                      xd_["stock_cost"] = xd_["sum_cost"];
                  }
                  xd_["agio"] = 0;
                  xd_["price_new"] = xd_["price"];
                  xd_["memp_new"] = xd_["memprice"];
                  xd_["price_old"] = xd_["price"];
                  xd_["memp_old"] = xd_["memprice"];
                  xd_["tick"] = ln_lineno * 100;
                  xd_["kd"] = base_function.GenerateGUID().ToLower();
                  ln_lineno++;
              }
              // Lines without a code are left out of adjust_chi, though they still used up a tick
              // number.
              var list_chi = list.FindAll(row => row.GetString("code") != string.Empty);
              ls_ret = ForestJson.to_sql(list_chi, "adjust_chi", "", "corpid,id,code,barcode,costprice,price,memprice,price_old,memp_old,price_new,memp_new,stock_amou,stock_cost,agio,tick,kd", "", ";", 0);
              sb.AppendLine(ls_ret);
              // If the transaction fails, its error is shown and no bill window opens.
              if (!zg.ExecuteSQLTransaction(sb.ToString()))
              {
                  System.MsgBox.ShowError(zg.ErrorMessage);
                  return;
              }
              ls_where = string.Format(" and adjust_fath.id='{0}' ", ls_id);

          }
          else
          {
              // Types not handled above write a datachange header and lines with depart "卖场".
              // line_no counts from 1, and the lines are written only with the listed columns.
              xd["corpid"] = SYS.corpid;
              xd["id"] = ls_id;
              xd["command"] = as_type;
              xd["organ"] = SYS.organ_code;
              xd["depart"] = "卖场";
              xd["export"] = "卖场";
              xd["operator"] = op_name;
              ls_ret = ForestJson.to_sql(xd, "datachange_fath", "", "corpid,id,command,organ,depart,export,operator", "", ";", 0);
              sb.AppendLine(ls_ret);
              foreach (xdic xd_ in list)
              {
                  xd_["corpid"] = SYS.corpid;
                  xd_["id"] = ls_id;
                  xd_["line_no"] = ln_lineno;
                  xd_["amount"] = -99999;
                  xd_["depart"] = "卖场";
                  ln_lineno++;
              }
              ls_ret = ForestJson.to_sql(list, "datachange_chi", "", "corpid,id,line_no,depart,code,barcode", "", ";", 0);
              sb.AppendLine(ls_ret);
              if (!zg.ExecuteSQLTransaction(sb.ToString()))
              {
                  System.MsgBox.ShowError(zg.ErrorMessage);
                  return;
              }
              // After the rows commit, up_exchange_process runs for this id and operator, with
              // quotes in the operator name doubled. Its output lines are joined with commas into
              // ls_id. An IsCompleted value other than 1 is treated as failure.
              ls_ret = string.Format("execute up_exchange_process '{0}','{1}','{2}'", SYS.corpid, ls_id, (op_name ?? string.Empty).Replace("'", "''"));
              ls_id = zg.GetProcResult(ls_ret).Replace("\r\n", ",").Replace("\n", ",");
              if (zg.IsCompleted != 1)
              {
                  System.MsgBox.ShowError(zg.ErrorMessage);
                  return;
              }
          }
          // Without an id clause, the filter keeps header rows whose id appears between commas
          // inside ls_id.
          if (ls_where == string.Empty)
              ls_where = string.Format(" and '{0}' like concat('%,',{1}.id,',%') ", ls_id, ls_table);
              // The bill window opens with an empty jquery map.
              OpenChildWindow(ls_window, "M", "", ls_where, new xdic("jquery", new xdic()));
              
      }

      public virtual void DeleteAllBill()
      {
          int ln_find = 0;
          string ls_find = string.Empty;
          // Only bill windows whose dw_main has id and verifier columns take part, and the user
          // must confirm. The default button is No.
          if (!(this is w_basic_bill)) return;
          if (!dw_main.DataWindowColumnExists("id")) return;
          if (!dw_main.DataWindowColumnExists("verifier")) return;
          if (MessageBox.Show("是否确定删除所有未审核票据,删除后将无法恢复？", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
              return;
          // Rows with a null or empty verifier and a non-empty id match. Save is enabled only when
          // at least one row matches.
          ls_find = "(isnull(verifier) or verifier='' ) and (not isnull(id)) and id<>''";
          ln_find = dw_main.FindRow(ls_find, 1, dw_main.RowCount);
          if (ln_find > 0)
          {
              ue_setMenu("m_save", "enabled", "true");
          }
          // After each delete the search restarts from row 1 because row numbers shift. The loop
          // ends when FindRow returns 0 or less, and rows leave only the DataWindow until saved.
          while (ln_find > 0)
          {
              dw_main.DeleteRow(ln_find);
              ln_find = dw_main.FindRow(ls_find, 1, dw_main.RowCount);
          }
      }

        /// <summary>
        /// 显示单据信息
        /// </summary>
        /// <param name="as_text"></param>
        /// <param name="list"></param>
      public virtual void ShowBillInfo(string as_text, List<xdic> list) 
      {
          
      }

      public virtual void dw_1_DataChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
      {
          // Any exception from the item-change logic rejects the change. A WarningException shows
          // only its message; other exceptions go to g.xerr.save and are shown with the base
          // exception's stack trace.
          try
          {
              dw_1_ItemChanged(sender, e);
              if (e.Action != ItemChangedAction.Reject)
                  dw_1.AcceptText();
          }
          catch (Exception ex)
          {
              e.Action = ItemChangedAction.Reject;
              if (!(ex is Jalmevik.WarningException))
              {
                  g.xerr.save(ex, true);
                  System.MsgBox.ShowError(ex.Message + "\r\n" + ex.GetBaseException().StackTrace);
              }
              else
                  System.MsgBox.ShowError(ex.Message);
          }
          finally
          {
              // This runs on every path, so redraw comes back on and ue_refresh is called even
              // after a reject or an error.
              dw_1.SetRedrawOn();
              ue_refresh();
          }
      }

      public virtual void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
      {
          string ls_data;
          // A reject already set on dw_1 is passed on without further checks.
          if (dw_1.DataChangedAction == ItemChangedAction.Reject)
          {
              e.Action = ItemChangedAction.Reject;
              return;
          }
          switch (e.ColumnName)
          {
              case "starttime":
              case "endtime":
                   // A time must have a colon after its first character and at least five
                   // characters. The first five, with ":00" added to today's date, must form a
                   // valid date-time. ":30" fails the colon test, and "8:30" fails the length
                   // test.
                   ls_data = e.Data;
                  if (ls_data.IndexOf(":") <= 0)
                  {
                      e.Action = ItemChangedAction.Reject;
                      return;
                  }
                  if (ls_data.Length < 5)
                  {
                      e.Action = ItemChangedAction.Reject;
                      return;
                  }
                  ls_data = g.xapi.left(ls_data, 5);
                  ls_data =DateTime.Today.ToString("yyyy-MM-dd ")+ ls_data + ":00";
                  if (!base_function.IsDateTime(ls_data))
                  {
                      e.Action = ItemChangedAction.Reject;
                      return;
                  }
                  break;
          }
          // Every change not rejected above enables Save, whatever the column.
          ue_setMenu("m_save", "enabled", "true");
      }

      public virtual int dw_1_CheckDataInput(object sender, Sybase.DataWindow.ItemChangedEventArgs e, string as_data)
      {
          return 0;
      }

      public virtual void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
      {

      }

      public virtual void dw_1_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
      {
          string ls_jyfs = string.Empty;
          // This window's appconfig entry may be missing, in which case provider filtering is
          // skipped.
          xdic xd = appconfig[ClassName] as xdic;
          DataWindowChild dwc_child = null;
          string ls_filter = string.Empty;
          string ls_type = string.Empty;
          string ls_provider = string.Empty;
          switch (e.ColumnName)
          {
              // The provider dropdown keeps rows whose jyfs is in the configured comma list. With
              // jyfs "A,B" the filter is ',A,B,' like '%,' + jyfs + ',%'. Columns whose DDDW name
              // is under three characters are left alone, and errors go to the console.
              case "provider":
                  ls_jyfs = xd == null ? null : xd.GetString("jyfs");
                  if (string.IsNullOrEmpty(ls_jyfs)) return;
                  try
                  {
                      ls_type = dw_1.Describe(e.ColumnName + ".DDDW.name").ToLower();
                      if (ls_type.Length < 3)
                          return;
                      ls_filter = string.Format("',{0},' like '%,' + jyfs + ',%'", ls_jyfs);
                      dwc_child = dw_1.GetChild("provider");
                      dwc_child.SetFilter(ls_filter);
                      dwc_child.Filter();
                  }
                  catch (Exception es)
                  {
                      System.Console.WriteLine(es.Message);
                  }
                  return;
              // The contractid dropdown is narrowed to the row's provider. An empty provider
              // leaves the current filter, and errors are ignored.
              case "contractid":
                  if (!dw_1.DataWindowColumnExists("provider"))
                      return;
                  try
                  {
                      ls_type = dw_1.Describe(e.ColumnName + ".DDDW.name").ToLower();
                      if (ls_type.Length < 3)
                          return;
                      ls_provider = dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_1.GetItemString(e.RowNumber, "provider");
                      if (ls_provider != string.Empty)
                      {
                          dwc_child = dw_1.GetChild("contractid");
                          dwc_child.SetFilter("provider='" + ls_provider + "'");
                          dwc_child.Filter();
                      }
                  }
                  catch
                  { }
                  return;

          }
      }
      public virtual void dw_1_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
      {

      }

      public virtual void dw_1_Click(object sender, EventArgs e)
      {
          // The name of the object under the mouse is replayed as a focus change on the current
          // row. A click on provider or contractid therefore applies the same dropdown filters as
          // moving focus there.
          if (!dw_1.IsValid) return;
          //点击选中可编辑的
          var tt = dw_1.ObjectUnderMouse;
          string standold = tt.Gob.Name;
          if (standold == string.Empty) return;
          ItemFocusChangedEventArgs e1 = new ItemFocusChangedEventArgs(dw_1.il_CurrentRow, standold, 0);
          dw_1_ItemFocusChanged(sender, e1);
      }

      public virtual void dw_1_DoubleClick(object sender, EventArgs e)
      {

      }





    }

}
