using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Data;
using System.Linq;
using Jalmevik;
using g;
using Jalmevik.Forest.Maxpos;

namespace  Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Contract window built on w_basic_tabpage, which supplies dw_main, dw_1 to dw_8, dw_tree,
    /// dwctrls, the menus and the query plumbing that these overrides plug into.
    /// </summary>
    class w_datum_contract : Jalmevik.Forest.Tiger.w_basic_tabpage
    {
		/// <summary>
		/// Filter expression applied to the provider dropdown of dw_1 before a typed supplier code
		/// is checked; while it stays empty, dw_1_ItemChanged does no supplier check at all.
		/// </summary>
		public String isProviderFilter = string.Empty;
        /// <summary>
        /// The "仅显示有效合同费用" check box; it stays null until ue_Setdwctrs creates it, and while it is
        /// checked, the dw_4 retrieve condition also requires fee end dates in the current year or
        /// later.
        /// </summary>
        private CheckBox chk1 = null;
        public w_datum_contract()
        {
            // Extra command names are appended in the same comma-framed form as the inherited
            // string, each name with commas on both sides.
            is_MenuItems += ",m_verify,m_cancel,m_sort,m_custom,m_proview,m_print,m_preview,";
            // dw_2 shows supplier data for reference; GetDataWindowUpdateStatus and ue_refresh
            // keep it non-updatable and read-only as well.
            dw_2.is_UpdateStatus = "no";
            // GetDetailDataWindowFilter reads this column from the master row to get the contract
            // id when it is handed a row object.
            dw_1.CorrelationKeyColumn = "id";
            List<xdic> ll;
            // Each entry describes one window setting: code is the key read back through
            // GetWindowConfig (DisplayFS decides how dw_4 is retrieved), type picks the editor,
            // and for a listbox the value string holds tab-separated text/value pairs, each pair
            // ending with a slash.
            ll = new List<xdic>{//每次加项目时先把这里面的label加上
                new xdic{
                    {"code", "DisplayFS" },
                    {"title","合同费用显示"},
                    {"type","listbox"},
                    {"value","所有门店合同费用\t所有门店合同费用/查询门店合同费用\t查询门店合同费用/"},
                    {"default","所有门店合同费用"},
                    {"tips",""}
                },
                  new xdic{
                    {"code", "remark" },
                    {"title","备注"},
                    {"type","text"},
                    {"value",""},
                    {"default",""}
                }
            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = ll;
        }

        /// <summary>
        /// For a window with a CenterID, the new, delete, save, verify and cancel commands are
        /// removed, so contracts can be browsed but not edited; the method returns true in both
        /// cases.
        /// </summary>
        public override  bool ue_RemoveMenu()
        {
            if( CenterID != String.Empty)
            {
                RemoveMenu(",m_new,m_delete,m_save,m_verify,m_cancel,");
            }
            return true;
        }
        /// <summary>
        /// Takes the inherited menu list and appends three commands, each an xdic with a name and a
        /// display title.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> ll = null;
            // The base list is extended in place, so the inherited entries keep their order and
            // the three new ones come last.
            ll = base.CreateMenuList(as_menu);
            xdic aa = new xdic
            {
                    {"name","m_provider_prop"},
                    {"title","设置供应商属性"}
            };
            ll.Add(aa);
            aa = new xdic
            {
                    {"name","m_provider_main"},
                    {"title","自动调整门店主供应商"}
            };
            ll.Add(aa);
            aa = new xdic
            {
                    {"name","m_setpicture"},
                    {"title","供应商证照及合同管理"}
            };
            ll.Add(aa);
            return ll;
        }
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first so that dwctrls and the data windows exist before their
            // find strings and menus are set below.
            base.OnLoad(e);
            dw_4.is_FindStr = "isnull(code)";//查询门店合同费用时只是显示合同费用项目，不需要显示合同全部的项目
            dw_4.is_FirstColumn = "code"; dw_4.is_LastColumn = "enddate"; //结束日期上回车到下一行费用
            dwctrls.Find(row => row.Name == "dw_8").is_FindStr = "isnull(id_no) or id_no=''"; //供应商证照: 最后一列上回车到下一行证照
            // Menu items are comma-separated with "-" as a separator; RightMoreMenu uses "&"
            // instead, and a chosen item's text reaches RightMenuClicked.
            dw_tree.RightMenu = "复制,选择,-,升序,降序,-,查找,导出,删除,打印,Excel导出";
            dw_tree.RightMoreMenu = "SQL高级检索&-&设置供应商属性";
            // The extra menu of dw_1 exposes "自动调整门店主供应商", which RightMenuClicked handles itself.
            dw_1.RightMoreMenu ="SQL高级检索&-&自动调整门店主供应商";

        }
        /// <summary>
        /// Adds to the inherited operator condition a limit for center windows: when
        /// HideOtherProvider of w_datum_provider is "YES", only contracts with a non-disabled
        /// contract_organ row for the operator's organ remain.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string SearchString = string.Empty;
            string LimitLine = string.Empty;
            SearchString = base.AddOperatorPurCondition(as_sql, as_operator);
            if (CenterID != string.Empty && GetWindowConfig("w_datum_provider", "HideOtherProvider", "message", "") == "YES")
            {
                // For organ 0102, for instance, the fragment requires a contract_organ row with
                // organ='0102' and a state other than '禁用' for the same contract id.
                LimitLine = string.Format(" and exists(select 1 from contract_organ where contract_organ.id=contract.id and contract_organ.state<>'禁用' and contract_organ.organ='{0}') ", SYS.organ_code);
                SearchString = base_function.gf_add_where(SearchString, LimitLine);
            }
            return SearchString;
        }
        /// <summary>
        /// After the base creates a new contract, dw_3 is filled with one row for each active organ
        /// not yet linked to the bill, valid from today until 2099-12-31.
        /// </summary>
        public override bool ue_addtive()
        {
            bool lb_return = false;
            string SearchString = string.Empty;
            lb_return = base.ue_addtive();
            //生成合同之前先把有效执行门店初始化
            if (!lb_return) return false;
            // With no bill id there is nothing to link organs to, so the method reports failure
            // even though the base call succeeded.
            if (is_billid == string.Empty) return false;

            // The bill id appears twice: once as the id column of each new row and once in the
            // not-exists test, which skips organs already in contract_organ for this bill so that
            // repeated calls add no duplicates.
            SearchString = string.Format(
            @"select 
				corpid,
				'{0}' as id,
				code as organ,
				date_format(now(),'%Y-%m-%d') as startdate,
				'2099-12-31' as enddate
			from sys_organ 
			where state='正常' and not exists(select 1 from contract_organ where contract_organ.id='{0}' and contract_organ.organ=sys_organ.code)",is_billid );
			var organ_array = zg.GetSQLJSon(SearchString) as List<xdic>;
			dw_3.DeleteEmptyRow("isnull(organ) or organ=''");			//将之前遗留的空记录删除
			// Imported rows take corpid, id, organ, startdate and enddate from the query's column
			// aliases.
			dw_3.ImportJson(organ_array);
            return lb_return;
        }
        /// <summary>
        /// Builds the custom controls and binds each detail tab to its data window object and
        /// title; the check box is attached to dw_4 and the organ picker group to dw_6.
        /// </summary>
        public void ue_Setdwctrs()
        {
            #region //复选框
            string str = string.Empty;
            // The check box starts checked only when the ContractFeeOption config has checked set
            // to "true" or "yes", in any letter case; a missing or non-xdic config leaves it
            // unchecked.
            object feeoption = GetControlConfig(appconfig, "ContractFeeOption");
            if (feeoption is xdic) str = (feeoption as xdic)?.GetString("checked")?.ToLower();

            chk1 = new CheckBox();
            chk1.Text = "仅显示有效合同费用";
            chk1.Padding = new Padding(60, 0, 0, 0);
            chk1.Name = "ContractFeeOption";
            chk1.Checked = (str == "true" || str == "yes");


			#region /门店选择
			// Organ picker shown with the per-organ price tab; its items read "[code]name", and
			// cbx_SelectedIndexChanged parses the code back out of the brackets.
			GroupBox gp2 = new GroupBox();
			Label lb2 = new Label();
			lb2.Text = "门店选择:";
			lb2.Height = 12;
			lb2.Top = 18;
			gp2.Controls.Add(lb2);
			ComboBox cmb2 = new ComboBox();
			cmb2.Height = 12;
			cmb2.Left = lb2.Right + 5;
			cmb2.Width = 300;
			cmb2.Top = 18;
			string SearchString = "select * from sys_organ where state='正常'";
			var ll2=zg.GetSQLJSon(SearchString) as List<xdic>;
			foreach(xdic org in ll2)
			{
				// An organ with code 0102 and name Store appears as "[0102]Store".
				cmb2.Items.Add("["+ org.GetString("code")+ "]"+ org.GetString("name"));
			}

			// Both events run the same filtering, so typing a code filters dw_6 just as picking an
			// item does.
			cmb2.TextChanged += new EventHandler(cbx_TextChanged);
			cmb2.SelectedIndexChanged += new EventHandler(cbx_SelectedIndexChanged);
			gp2.Controls.Add(cmb2);
			// The group is four label heights tall, 48 pixels with the 12-pixel label.
			gp2.Height = lb2.Height * 4;
			#endregion /*结束*/
			#endregion


			// chk1 is registered as a custom control here; the organ group reaches its tab only
			// through SetDataWindowObject.
			CustomControls.Add(chk1);
			//供应商资料
			SetDataWindowObject("dw_2", "dw_datum_provider");
			SetTabPageText("2", "供应商资料");
			// Set again after the data window object is assigned, keeping dw_2 non-updatable once
			// it is bound.
			dw_2.is_UpdateStatus = "no";
			//合同执行门店
			SetDataWindowObject("dw_3", "dw_contract_organ");
			SetTabPageText("3", "执行门店");
			//合同费用
			SetDataWindowObject("dw_4", "dw_contract_fee", chk1);
			SetTabPageText("4", "合同费用");
			//合同商品
			SetDataWindowObject("dw_5", "dw_provider_price");
			SetTabPageText("5", "合同商品");
			//门店进价表
			SetDataWindowObject("dw_6", "dw_provider_price_fd", gp2);
			SetTabPageText("6", "门店进价表");
			//合同条款备注
			SetDataWindowObject("dw_7", "dw_contract_remark");
			SetTabPageText("7", "合同条款备注");
			//供应商证照
			SetDataWindowObject("dw_8", "dw_datum_provider_license");
			SetTabPageText("8", "供应商证照");
			dw_1.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出";//不要选择  刷新
        }

        /// <summary>
        /// Turns master row ai_row into an xdic; the detail hooks in this class read its "id" and
        /// "provider" values. An out-of-range row or an empty export raises a WarningException
        /// instead of returning null.
        /// </summary>
        public override object GetCorrelationData(int ai_row)
        {
            xdic parentobjects = new xdic();
            List<xdic> ll = null;
            if (ai_row >= 0 && ai_row <= dw_main.RowCount) ll = dw_main.ExportJson(ai_row, ai_row);
            if (ll == null || ll.Count <= 0) throw new WarningException("数据读取失败！");
            return ll[0];
        }
        /// <summary>
        /// Returns the SQL fragment that limits a detail's retrieve to the master row: dw_2 and
        /// dw_8 are keyed by supplier code, dw_4 may be narrowed to an organ, and every other
        /// detail uses the base rule.
        /// </summary>
        public override string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
        {
            string result_condition = string.Empty;
            string where_condition = string.Empty;
            string DisplayFS = string.Empty;
            xdic master = obj as xdic;
            switch (dwDetail.Name)
            {
                case "dw_2":
                    result_condition = string.Format(" and provider.code='{0}' ", master.GetString("provider"));
                    break;
                case "dw_4":
                    //门店检索条件
                    where_condition = jquery?.GetString("organ");
                    if (where_condition == string.Empty)
                    {
                        result_condition = base.GetDetailRetrieveCondition(dwDetail, obj);
                        break;
                    }
                    DisplayFS = GetWindowConfig("", "DisplayFS", "message", "");
                    if (DisplayFS != "查询门店合同费用")
                    {
                        result_condition = base.GetDetailRetrieveCondition(dwDetail, obj);
                        break;
                    }
                    // For contract C001 and organ 01 this gives " and contract_fee.id='C001' and
                    // contract_fee.organ like '01%' ", a prefix match, so codes starting with 01
                    // also match.
                    result_condition = string.Format(" and contract_fee.id='{0}' and contract_fee.organ like '{1}%'  ", master.GetString("id"), EscapeSql(where_condition));

                    //仅显示有效合同费用
                    if (chk1 is CheckBox && chk1.Checked) result_condition += " and contract_fee.enddate>=date_format(now(),'%Y-01-01') ";
                    break;
                case "dw_8":
                    result_condition = string.Format(" and provider_license.provider='{0}' ",master.GetString("provider"));
                    break;
                default:
                    result_condition = base.GetDetailRetrieveCondition(dwDetail, obj);
                    break;
            }
            return result_condition;
        }
        /// <summary>
        /// dw_2, dw_5 and dw_6 are never saved from this window; every other data window follows
        /// the base rule.
        /// </summary>
        public override bool GetDataWindowUpdateStatus(n_dwobject dwo)
        {
            bool lb_return = false;
            switch (dwo.Name)
            {
                case "dw_2":
                case "dw_5":
                case "dw_6":
                    lb_return = false;
                    break;
                default:
                    lb_return = base.GetDataWindowUpdateStatus(dwo);
                    break;
            }
            return lb_return;
        }
        /// <summary>
        /// Client-side filter for a detail: obj is either a contract id string or the master row
        /// xdic, from which MainId is taken through CorrelationKeyColumn.
        /// </summary>
        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
            string aa = string.Empty;
            string MainId = string.Empty;
            xdic objmain = null;
            if (obj is string)
            {
                MainId = obj as string;
            }
            else if (obj is xdic)
            {
                objmain = obj as xdic;
                if (dw_main.CorrelationKeyColumn != string.Empty && objmain.ContainsKey(dw_main.CorrelationKeyColumn)) MainId = objmain.GetString(dw_main.CorrelationKeyColumn);
            }
            switch (dwDetail.Name)
            {
                case "dw_2":
                    // The supplier data row is matched on its code against the contract's
                    // provider.
                    aa = string.Format("code='{0}'", objmain.GetString("provider"));
                    break;
                case "dw_8":
                    aa = string.Format("provider='{0}'", objmain.GetString("provider"));
                    break;
                case "dw_4":
                    // For a center window with HideOtherProvider set to "YES", dw_4 shows fee rows
                    // of this contract with no organ, which apply everywhere, or with the
                    // operator's own organ.
                    if (CenterID != string.Empty && GetWindowConfig("w_datum_provider", "HideOtherProvider", "",  "")=="YES")
                    {
                        // With contract C001 and organ 0102 the filter reads id='C001' and
                        // (organ='' or organ='0102').
                        aa = string.Format("id='{0}' and (organ='' or organ='{1}')", objmain.GetString("id"), SYS.organ_code);
                    }
                    else 
                        aa = base.GetDetailDataWindowFilter(dwDetail, obj);
                    break;
                default:
                    aa = base.GetDetailDataWindowFilter(dwDetail, obj);
                    break;
            }
            return aa;
        }
        /// <summary>
        /// Names the detail column that holds the master value: supplier data is linked through
        /// code and licenses through provider.
        /// </summary>
        public override string GetDetailDataColumn(n_dwobject dwDetail)
        {
            string aa = string.Empty;
            switch (dwDetail.Name)
            {
                case "dw_2":
                    aa = "code";
                    break;
                case "dw_8":
                    aa = "provider";
                    break;
                default:
                    aa = base.GetDetailDataColumn(dwDetail);
                    break;
            }
            return aa;
        }
        /// <summary>
        /// The key columns of dw_8 are the supplier plus the license number, so one supplier can
        /// hold several license rows.
        /// </summary>
        public override string GetDataWindowDataColumn(n_dwobject mdc)
        {
            string lret = string.Empty;
            if (mdc.Name == "dw_8")
            {
                lret = "provider,id_no";
            }
            else
            {
                lret = base.GetDataWindowDataColumn(mdc);
            }
            return lret;
        }
        /// <summary>
        /// After the base refresh, dw_2, dw_5 and dw_6 are set read-only again; data windows
        /// without a library or object are skipped, and an error from Modify is swallowed so the
        /// refresh result is still returned.
        /// </summary>
        public override  bool ue_refresh()
        {
            bool lb_retrun = false;
            lb_retrun = base.ue_refresh();
            foreach (n_dwobject mdc in dwctrls)       //物理门店修改供应商不允许修改
            {
                if (mdc.LibraryList == string.Empty || mdc.DataWindowObject == string.Empty) continue;
                if (mdc.Name == "dw_2" || mdc.Name == "dw_5" || mdc.Name == "dw_6")
                {
                    try
                    {
                        mdc.Modify("DataWindow.ReadOnly='yes'");
                    }
                    catch { }
                }
            }
            return lb_retrun;
        }
        /// <summary>
        /// Executing organ rows in dw_3 can never be deleted here; other names use the base rule.
        /// </summary>
        public override  bool CheckDataWindowDeleteStatus(string dwname)
        {
            if (dwname == "dw_3") return false;
            return base.CheckDataWindowDeleteStatus(dwname);
        }

        /// <summary>
        /// Tries to read the quick-search text in a fixed order, counting matches for each reading:
        /// supplier code, contract id, supplier name, goods code or main barcode, secondary barcode
        /// suffix, goods name, short numeric supplier code suffix or prefix, then goods code prefix
        /// or barcode suffix. The first reading with a non-zero count decides the returned contract
        /// condition.
        /// </summary>
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            string SearchString = string.Empty;
            string lastresult = string.Empty;
            // The default " and 1<>1 " matches no rows, so text that fits no reading returns an
            // empty result.
            string quickquerystring = " and 1<>1 ";
            // The text is escaped once here, and all the SQL below, including the count queries,
            // uses the escaped form.
            as_info = EscapeSql(as_info);

            //厂商编号
            SearchString = string.Format("select count(*) from provider where code='{0}'", as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            // GetSQLResult returns the count as text, and a result starting with "0" means that
            // reading matched nothing.
            if (!lastresult.StartsWith("0")) 
            {
                quickquerystring = string.Format(" and contract.provider='{0}' ", as_info);
                return quickquerystring;
            }

            //合同号码
            SearchString = string.Format("select count(*) from contract where id='{0}'", as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            if (!lastresult.StartsWith("0"))
            {
                quickquerystring = string.Format(" and contract.id='{0}' ", as_info);
                return quickquerystring;
            }

            //厂商名称
            SearchString = string.Format("select count(*) from provider where name like '%{0}%'", as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            if (!lastresult.StartsWith("0"))
            {
                // A supplier name hit is turned into a contract condition through the contract's
                // provider code.
                quickquerystring = string.Format(" and exists(select 1 from provider where provider.name like '%{0}%' and provider.code=contract.provider) ", as_info);
                return quickquerystring;
            }

            //商品编码条码
            SearchString = string.Format("select count(*) from commodity where code='{0}' or main_barcode='{0}'", as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            if (!lastresult.StartsWith("0"))
            {
                // A goods hit selects contracts that list the goods in provider_price.
                quickquerystring = string.Format(" and exists(select 1 from provider_price,commodity where commodity.code=provider_price.code and (commodity.code='{0}' or commodity.main_barcode='{0}') and provider_price.id=contract.id) ", as_info);
                return quickquerystring;
            }

            // Secondary barcodes are matched by suffix, and that search runs only for text of six
            // or more characters.
            if (as_info.Length >= 6)
            {
                //副条码
                SearchString = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", as_info);
                lastresult = zg1.GetSQLResult(SearchString);
                if (!lastresult.StartsWith("0"))
                {
                    quickquerystring = string.Format(" and exists(select 1 from provider_price,comm_barcode where comm_barcode.code=provider_price.code and comm_barcode.barcode like '%{0}' and provider_price.id=contract.id) ", as_info);
                    return quickquerystring;
                }
            }

            //商品名称
            SearchString = string.Format("select count(*) from commodity where name like '%{0}%'", as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            if (!lastresult.StartsWith("0"))
            {
                quickquerystring = string.Format(" and exists(select 1 from provider_price,commodity where commodity.name like '%{0}%' and provider_price.code=commodity.code and provider_price.id=contract.id) ", as_info);
                return quickquerystring;
            }

            //根据厂商编号后3或后2位查找
            if (as_info.Length >= 2 && as_info.Length < 6 && base_function.IsNumber(as_info))
            {
                // For numeric text of 2 to 5 characters, a supplier code ending in it is tried
                // first, then one starting with it.
                SearchString = string.Format("select count(*) from provider where code like '%{0}'", as_info);
                lastresult = zg1.GetSQLResult(SearchString);
                if (!lastresult.StartsWith("0"))
                {
                    quickquerystring = string.Format(" and exists(select 1 from provider where provider.code like '%{0}' and provider.code=contract.provider) ", as_info);
                    return quickquerystring;
                }
                //厂商编号搜索
                SearchString = string.Format("select count(*) from provider where code like '{0}%'", as_info);
                lastresult = zg1.GetSQLResult(SearchString);
                if (!lastresult.StartsWith("0"))
                {
                    quickquerystring = string.Format(" and exists(select 1 from provider where provider.code like '{0}%' and provider.code=contract.provider) ", as_info);
                    return quickquerystring;
                }
            }

            //商品编码搜索
            SearchString = string.Format(
            @"select count(*) from commodity left join comm_barcode on commodity.code=comm_barcode.code 
				where commodity.code like '{0}%' or comm_barcode.barcode like '%{0}'"
                , as_info);
            lastresult = zg1.GetSQLResult(SearchString);
            if (!lastresult.StartsWith("0"))
            {
                quickquerystring = string.Format(
                @" and exists(select 1 from provider_price left join comm_barcode on provider_price.code=comm_barcode.code  
					where (provider_price.code like '{0}%' or comm_barcode.barcode like '%{0}') and provider_price.id=contract.id ) "
                    , as_info);
            }
            // Reached only after every earlier reading failed; if the last count is also zero, the
            // match-nothing default is returned.
            return quickquerystring;
        }

        //转义SQL字符串中的特殊字符
        private static string EscapeSql(string value)
        {
            // Doubles backslashes and single quotes, so O'Brien\x becomes O''Brien\\x; a null
            // input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Chooses the retrieve column by data window object rather than by control name, so both
        /// price objects are keyed by provider_price.id.
        /// </summary>
        public override string GetDetailRetrieveColumn(n_dwobject dwDetail)
        {
            string ls_return = string.Empty;
            switch (dwDetail.DataWindowObject)
            {
                case "dw_provider_price":
                case "dw_provider_price_fd":
                    ls_return = "provider_price.id";
                    break;
                case "dw_datum_provider":
                    ls_return = "provider.code";
                    break;
                case "dw_datum_provider_license":
                    ls_return = "provider_license.provider";
                    break;
                default:
                    ls_return = base.GetDetailRetrieveColumn(dwDetail);
                    break;
            }
            return ls_return;
        }
        /// <summary>A typed supplier must be one of the suppliers this kind of contract takes (isProviderFilter).</summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // The check runs only for the provider column and only while a filter is set.
            if (e.ColumnName == "provider" && isProviderFilter != string.Empty)
            {
                DataWindowChild ldwc_provider = dw_1.GetChild("provider");
                // The dropdown is filtered first, so FindRow sees only the suppliers allowed by
                // isProviderFilter; the filter stays applied afterwards.
                ldwc_provider.SetFilter(isProviderFilter);
                ldwc_provider.Filter();
                // FindRow numbers rows from 1, so a result of 0 or less means the typed code is
                // not in the filtered list and the edit is rejected.
                if (ldwc_provider.FindRow("code='" + e.Data + "'", 1, ldwc_provider.RowCount) <= 0)
                {
                    MsgBox.ShowError("无效的供应商编号！");
                    e.Action = ItemChangedAction.Reject;
                    return;
                }
            }
            base.dw_1_ItemChanged(sender, e);
        }
        //dw_contract_fee
        public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            #region 合同费用项目ItemChanged
            string ContractId = string.Empty;
            string CommId = string.Empty;    //商品编码
            int Commrow = 0;
            string v = string.Empty;
            string ls_unit = string.Empty;
            string ls_no = string.Empty;
            double ldec_value = 0;
            // Fee rows can be edited only on a loaded bill that is not yet verified; otherwise
            // every change is rejected.
            if (is_billid == string.Empty || ib_verify)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // A row without a contract id takes the current bill id, so new fee rows belong to the
            // open contract.
            ContractId = dw_4.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_4.GetItemString(e.RowNumber, "id");
            if (ContractId == string.Empty) dw_4.SetItemString(e.RowNumber, "id", is_billid);
            //每个合同费用行有自己的kd (合同费用更正单按kd回写)
            if (dw_4.IsItemNull(e.RowNumber, "kd") || dw_4.GetItemString(e.RowNumber, "kd") == string.Empty) dw_4.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
            switch (e.ColumnName)
            {
                // A fee code must exist in the code dropdown; its name goes to item, and its unit
                // (only when the row has none), calculation target, amount and pay style are
                // copied to the row.
                case "code":
                    DataWindowChild dwchild = dw_4.GetChild("code");
                    CommId = e.Data;
                    Commrow = dwchild.FindRow("code='" + CommId + "'", 1, dwchild.RowCount);
                    if (Commrow <= 0)
                    {
                        MsgBox.Show("无效的费用代码!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    v = dwchild.GetItemString(Commrow, "name");
                    dw_4.SetItemString(e.RowNumber, "item", v);
                    ls_unit = dwchild.IsItemNull(Commrow, "unit") ? string.Empty : dwchild.GetItemString(Commrow, "unit");
                    v = dw_4.IsItemNull(e.RowNumber, "unit") ? string.Empty : dw_4.GetItemString(e.RowNumber, "unit");
                    if (v == string.Empty) dw_4.SetItemString(e.RowNumber, "unit", ls_unit);
                    // Units of "%" or starting with "元/" mark a rate fee (type 1), any other unit
                    // a fixed one (type 0); a unit of "元/箱" gives 1, a plain "元" gives 0.
                    if (ls_unit == "%" || ls_unit.StartsWith("元/")) dw_4.SetItemDouble(e.RowNumber, "type", 1); else dw_4.SetItemDouble(e.RowNumber, "type", 0);
                    //计算类型
                    v = dwchild.IsItemNull(Commrow, "counttarget") ? string.Empty : dwchild.GetItemString(Commrow, "counttarget");
                    dw_4.SetItemString(e.RowNumber, "counttarget", v);
                    //金额
                    ldec_value = dwchild.IsItemNull(Commrow, "amount") ? 0 : dwchild.GetItemDouble(Commrow, "amount");
                    dw_4.SetItemDouble(e.RowNumber, "amount", ldec_value);
                    //付款模式
                    v = dwchild.IsItemNull(Commrow, "paystyle") ? string.Empty : dwchild.GetItemString(Commrow, "paystyle");
                    dw_4.SetItemString(e.RowNumber, "paystyle", v);

                    //自动生成合同费用编号
                    ls_no = dw_4.IsItemNull(e.RowNumber, "no") ? string.Empty : dw_4.GetItemString(e.RowNumber, "no");
                    // A row without a fee number gets one above the current highest: Describe
                    // evaluates max(no) over all rows, and a numeric maximum of 007 gives 008.
                    if (ls_no == string.Empty)
                    {
                        v = dw_4.Describe("evaluate('max(no for all)',1)");
                        // When no row has a number yet, numbering starts at "001".
                        if (v == string.Empty)
                        {
                            v = "001";
                        }
                        else
                        {
                            if (base_function.IsNumber(v))
                            {
                                // PadLeft only fills up to three characters, so 999 becomes 1000.
                                v = (int.Parse(v) + 1).ToString().PadLeft(3, '0');
                            }
                            else
                            {
                                // When the maximum is not numeric, the rows are scanned for
                                // numeric numbers and the largest by string comparison is taken;
                                // if none is numeric, numbering starts at "001".
                                string ls_v2 = string.Empty;
                                for (int i = 1; i <= dw_4.RowCount; ++i)
                                {
                                    v = dw_4.IsItemNull(i, "no") ? string.Empty : dw_4.GetItemString(i, "no");
                                    if (v == string.Empty) continue;
                                    if (!base_function.IsNumber(v)) continue;
                                    if (string.Compare(v, ls_v2) > 0) ls_v2 = v;
                                }
                                if (ls_v2 == string.Empty)
                                {
                                    v = "001";
                                }
                                else
                                {
                                    v = (int.Parse(ls_v2) + 1).ToString().PadLeft(3, '0');
                                }
                            }
                        }
                        dw_4.SetItemString(e.RowNumber, "no", v);
                    }
                    break;
            }
            // Runs after every accepted change, including columns other than code, which also sets
            // dw_2, dw_5 and dw_6 read-only again; rejected edits return before this point.
            ue_refresh();
            #endregion
        }
        /// <summary>
        /// Sets display rules: unverified ids are highlighted in dw_tree, dw_1 gets the company
        /// name, a non-tabbable id and a page indicator, and dw_3 stops tabbing into the verifier
        /// column.
        /// </summary>
        public override void CreateDataWindowStyleColumn()
        {
            string ls_create = string.Empty;
            if (dw_tree.DataWindowColumnExists("id") && dw_tree.DataWindowColumnExists("verifier"))   //凭证
            {
                dw_tree.Modify("id.Background.Mode = 0");
                // The colour expression uses RGB(225,190,0) whenever verifier is null or empty and
                // the other value otherwise, so unverified contracts stand out.
                dw_tree.Modify("id.Background.Color= '536870912~tIF((isnull(verifier) or verifier=\"\"),RGB(225,190,0),553648127)'");
            }
            if (dw_1.LibraryList != string.Empty && dw_1.DataWindowObject != string.Empty)   //定义第一个界面
            {
                if (dw_1.DataWindowObjectExists("t_company")) dw_1.Modify("t_company.text='" + DisplayName + "'");
                if (dw_1.DataWindowObjectExists("id")) dw_1.Modify("id.tabsequence=0");
                // Creates the computed field t_pageinfo in the detail band, showing the current
                // row over the row count, for example "第 3 / 10 页".
                ls_create = "create compute(band=detail alignment=\"2\" expression=\"'第 ' + getrow() + ' / ' + rowcount() + ' 页'\"enabled=\"0\" border=\"0\" color=\"33554432\" x=\"100\" y=\"40\" height=\"68\" width=\"500\" format=\"[General]\" html.valueishtml=\"0\"  name=t_pageinfo visible=\"1\"  font.face=\"宋体\" font.height=\"-9\" font.weight=\"400\"  font.family=\"0\" font.pitch=\"2\" font.charset=\"134\" background.mode=\"1\" background.color=\"553648127\" background.transparency=\"0\" background.gradient.color=\"8421504\" background.gradient.transparency=\"0\" background.gradient.angle=\"0\" background.brushmode=\"0\" background.gradient.repetition.mode=\"0\" background.gradient.repetition.count=\"0\" background.gradient.repetition.length=\"100\" background.gradient.focus=\"0\" background.gradient.scale=\"100\" background.gradient.spread=\"100\" tooltip.backcolor=\"134217752\" tooltip.delay.initial=\"0\" tooltip.delay.visible=\"32000\" tooltip.enabled=\"0\" tooltip.hasclosebutton=\"0\" tooltip.icon=\"0\" tooltip.isbubble=\"0\" tooltip.maxwidth=\"0\" tooltip.textcolor=\"134217751\" tooltip.transparency=\"0\" transparency=\"0\" )\r\n";
                if (ls_create != string.Empty) dw_1.Modify(ls_create);
            }
            if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)   //定义第2个界面
            {
                if (dw_3.DataWindowObjectExists("verifier")) dw_3.Modify("verifier.tabsequence=0");
            }
        }
        /// <summary>
        /// Turns one query-panel field into an SQL fragment on contract or provider columns; an
        /// empty field or value adds nothing.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            String searchstring = string.Empty;
            string SearchString = string.Empty;
            // Full-width spaces are turned into ordinary spaces before trimming, so a value made
            // only of them counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim(); 
            if (ls_item == string.Empty || ls_value == string.Empty) return searchstring;
            // The base handles operator, verifier and unknown fields with the unescaped value,
            // while the cases below use the escaped one.
            string rawValue = ls_value;
            ls_value = EscapeSql(ls_value);
            switch (ls_item.ToLower())
            {
                case "id":
                    searchstring = string.Format(" and contract.id like '{0}%' ", ls_value);
                    break;
                case "organ":
                    searchstring = string.Format(" and contract.id in (select id from contract_organ where organ like '{0}%') ", ls_value);
                    break;
                case "provider":
                    // A value containing a comma is a supplier list: "P01,P02" becomes ",P01,P02,"
                    // and matches any contract whose provider, framed by commas, occurs inside it.
                    if (ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0)
                    {
                        searchstring = string.Format(" and '{1}' like concat('%,',contract.{0},',%') ", ls_item, "," + ls_value + ",");
                    }
                    else
                    {
                        searchstring = string.Format(" and contract.{0} like '{1}%' ", ls_item, ls_value);
                    }
                    break;
                case "jyfs":
                    searchstring = string.Format(" and provider.{0} like '{1}%' ", ls_item, ls_value);
                    break;
                case "depart":
                    searchstring = string.Format(" and contract.{0} like '{1}%' ", ls_item, ls_value);
                    break;
                case "balance":
                    searchstring = string.Format(" and contract.balance  like '{0}%' ", ls_value);
                    break;
                case "acctype":   //账户类型搜索
                    searchstring = string.Format(" and provider.disc_type='{0}' ", ls_value);
                    break;
                case "busdate1":
                    searchstring = string.Format(" and contract.busdate>='{0}' ", ls_value);
                    break;
                case "busdate2":
                    // The upper business date is made inclusive by adding a day and comparing with
                    // "<", so day D admits every time on D; the value must parse as a date.
                    searchstring = string.Format(" and contract.busdate<'{0}' ", DateTime.Parse(ls_value).AddDays(1).ToString("yyyy-MM-dd"));
                    break;
                case "startdate":
                    // startdate and enddate select contracts whose period overlaps the range: one
                    // that ends on or after the start and begins on or before the end.
                    searchstring = string.Format(" and contract.enddate>='{0}' ", ls_value);
                    break;
                case "enddate":
                    searchstring = string.Format(" and contract.startdate<='{0}' ", ls_value);
                    break;
                case "start_busdate":
                    searchstring = string.Format(" and contract.busdate>='{0}' ", ls_value);
                    break;
                case "end_busdate":
                    searchstring = string.Format(" and contract.busdate<='{0}' ", ls_value);
                    break;
                case "htstate":
                    if (ls_value == string.Empty) return null;
                    string Today = DateTime.Now.ToString("yyyy-MM-dd");
                    // "未过期" keeps contracts ending today or later; any other value keeps those
                    // that ended before today.
                    if (ls_value == "未过期") searchstring = string.Format(" and contract.enddate>='{0}' ", Today); else searchstring = string.Format(" and contract.enddate<'{0}' ", Today);
                    break;
                case "operator":
                case "verifier":
                default:
                    searchstring = base.AddCondition(ls_item, rawValue);
                    break;
            }
            return searchstring;
        }
        /// <summary>
        /// Double-clicking the bigsort column or its label opens a category chooser and writes the
        /// chosen code into the current row; a double-click anywhere else keeps the clipboard
        /// behaviour.
        /// </summary>
        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            #region 1、合同主表DoubleClick
            string ContractSort = string.Empty;
            string Searchstring = string.Empty;
            int ContractSortKey = 0;
            ObjectAtPointer oap = dw_1.ObjectUnderMouse;
            string ObjectName = oap.Gob.Name;
            //on double clicked
            if (ObjectName.ToUpper() == "DATAWINDOW") return;
            // edit sort
            if (ObjectName.ToLower() == "bigsort_t" || ObjectName.ToLower() == "bigsort")
            {
                // The chooser opens only on an unverified, editable contract whose bigsort tab
                // order is between 1 and 999; a tab order of 0 means the column is not editable.
                if (ib_verify) return;
                ContractSort = dw_1.Describe("DataWindow.Readonly").ToLower();
                if (ContractSort == "yes") return;
                ContractSort = dw_1.Describe("bigsort.tabsequence");
                if (!base_function.IsNumber(ContractSort)) return;
                try
                {
                    ContractSortKey = int.Parse(ContractSort);
                }
                catch
                {
                    return;
                }
                if (ContractSortKey <= 0 || ContractSortKey > 999) return;
                // Turned off so that this double-click opens the chooser instead of taking the
                // clipboard action.
                dw_1.OnDoubleClickClipboard = false;
                Searchstring = dw_1.IsItemNull(dw_1.il_CurrentRow, "bigsort") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "bigsort");
                System.Runtime.Remoting.ObjectHandle objHandle;
                try
                {
                    // The chooser type is created from the executing assembly; if it cannot be
                    // loaded, a notice is shown instead.
                    objHandle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_sort_tree_choose");
                }
                catch (TypeLoadException)
                {
                    MsgBox.ShowWarning("请稍待，此功能(" + WindowName + ")正在开发中。。。");
                    return;
                }
                object window = objHandle.Unwrap();
                (window as System.Windows.Forms.Form).Tag = Searchstring;
                DialogResult li_rtn = (window as System.Windows.Forms.Form).ShowDialog();
                if (li_rtn != DialogResult.OK) return;
                object objresult = (window as System.Windows.Forms.Form).Tag;
                if (objresult is xdic)
                {
                    Searchstring = (objresult as xdic).GetItem("code");
                    if (Searchstring != string.Empty)
                    {
                        dw_1.SetItemString(dw_1.il_CurrentRow, "bigsort", Searchstring);
                        // The row was changed in code, so saving is enabled explicitly.
                        SetMenuEnabled("m_save");
                    }
                }
            }
            else
            {
                dw_1.OnDoubleClickClipboard = true;
            }
            #endregion
        }
        /// <summary>
        /// Overridden with an empty body, so the inherited row-focus handling does not run for
        /// dw_3.
        /// </summary>
        public override void  dw_3_RowFocusChanged(object sender, RowFocusChangedEventArgs e)  
        { 
        }


		public override void SetDataWindowObject(string as_dwname, string as_dataobject, Control c=null)
		{
			base.SetDataWindowObject(as_dwname, as_dataobject,c);
		}
		//datawindow  value change message   select item from dropdown
		public override void DataWindowItemChanged(object sender, ItemChangedEventArgs e)
		{
			// Only data window senders are handled; dw_7 and dw_8 go to this class's handlers and
			// every other one to the base.
			n_dwobject dw=null;
			if(sender is n_dwobject) dw=sender as n_dwobject; else return;
			switch(dw.Name)
			{
				case "dw_7":
					dw_7_ItemChanged(sender, e);
					break;
				case "dw_8":
					dw_8_ItemChanged(sender, e);
					break;
				default:
					base.DataWindowItemChanged(sender, e);
					break;
			}
		}
        /// <summary>
        /// Every remark change stamps the current row with the company id and the open bill id,
        /// then refreshes and enables saving.
        /// </summary>
        public void dw_7_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            n_dwobject dw = null;
            string ls_custom = string.Empty;
            if (sender is n_dwobject)
            {
                dw = sender as n_dwobject;
                if (dw.Tag != null && dw.Tag is String) ls_custom = dw.Tag as String;
                dw.SetItemString(dw.CurrentRow, "corpid", is_corpid);
                dw.SetItemString(dw.CurrentRow, "id", is_billid);
            }
            ue_refresh();
            ue_setMenu("m_save", "enabled", "true");
        }
        /// <summary>
        /// Checks a new license number or account for duplicates within the contract's supplier,
        /// then stamps corpid, provider and a kd key on the current row.
        /// </summary>
        public void dw_8_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            n_dwobject dw = null;
            string ll_find = string.Empty;
            string customstring = string.Empty;
            int li_find = 0;
            if (sender is n_dwobject) dw = sender as n_dwobject; else return;
            // The supplier comes from the current contract row, so licenses always attach to the
            // contract's supplier.
            customstring = dw_1.GetItemString(dw_1.il_CurrentRow, "provider"); // the supplier of the contract shown
            // Supplier codes shorter than two characters stop the handler before any check or
            // stamping.
            if (customstring == string.Empty || customstring.Length < 2) return;
            switch (e.ColumnName)
            {
                case "id_no":
                    // For supplier P01 and license number 123 the search is provider='P01' and
                    // id_no='123'; any row found makes the edit a duplicate and it is rejected.
                    ll_find = "provider='" + customstring + "' and id_no='" + e.Data + "'";  
                    break;
                case "account":
                    ll_find = "provider='" + customstring + "' and account='" + e.Data + "'";
                    break;
            }
            if (ll_find != string.Empty && ll_find.Length > 5)
            {
                li_find = dw.FindRow(ll_find, 1, dw.RowCount);
                if (li_find > 0)
                {
                    System.Windows.Forms.MessageBox.Show("证照名称或证照号码重复！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    e.Action = ItemChangedAction.Reject;
                    return;
                }
            }
            dw.SetItemString(dw.CurrentRow, "corpid", is_corpid);
            dw.SetItemString(dw.CurrentRow, "provider", customstring);
            //每行证照有自己的kd (证照表的主键, 如供应商资料的证照)
            if (dw.IsItemNull(dw.CurrentRow, "kd") || dw.GetItemString(dw.CurrentRow, "kd") == string.Empty) dw.SetItemString(dw.CurrentRow, "kd", Guid.NewGuid().ToString().ToLower());
            ue_refresh();
            ue_setMenu("m_save", "enabled", "true");
        }
        /// <summary>
        /// The menu text comes from a string sender or from a ToolStripMenuItem, and that text
        /// picks the action; unknown texts go to the base.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
			string SearchString=string.Empty;
			string lastresult= string.Empty;
			DialogResult dlgResult=DialogResult.Cancel;
			string where_condition=string.Empty;
			//拼串
			string whereclasue=string.Empty;
			string actionsql=string.Empty;
			List<xdic> dt = null;
			String ls_menutext = string.Empty;

				if (sender is String)
				{
					ls_menutext = sender as String;
				}
				else if (sender is ToolStripMenuItem)
				{
					ToolStripMenuItem tsmiMenu = sender as ToolStripMenuItem;
					ls_menutext = tsmiMenu.Text;
				}
				switch (ls_menutext)
				{
					case "合同批量延期":
						#region /合同批量延期	设置截止日期，对选中行的合同批量延期
						// Batch extension is not offered in center windows.
						if( CenterID != String.Empty)	return;
                        xdic parameter2 = new xdic();
                        parameter2["list"] = new List<xdic> {
                            new xdic{
                                        {"text","批量全部延期"  },
                                        {"tips","将所有查询出来的合同全部延期" }
                                    },
                            new xdic{
                                        {"text","从Excel导入延期"  },
                                        {"tips","将供应商合同导出后,修改正确,再通过导入进行延期!" }
                                    }
                        };
                        parameter2["title"] = "选择延期方式";
                        parameter2["text"] = "根据实际需求,选择合适的方式";
                        parameter2["DefaultData"] = "默认哪个项目选中";
                        var choosew1 = new w_basic_choice();
                        choosew1.Tag = parameter2;
                        dlgResult = choosew1.ShowDialog();
                        if (dlgResult != DialogResult.OK) return;
                        parameter2=choosew1.Tag as xdic;
                        if (parameter2 is null) return;
                        actionsql = parameter2.GetString("text");
                        // Choosing the Excel option hands over to ImportContractEnddateFromExcel;
                        // otherwise every tree row with an id is extended to one new end date.
                        if (actionsql == "从Excel导入延期")
                        {
                            ImportContractEnddateFromExcel();
                            return;
                        }

            			#region 批量全部延期
            			dt=(dw_tree.ExportJson(1,dw_tree.RowCount,"id<>'' and (not isnull(id))"));
                        if (dt == null || dt.Count<=0) return;
                        var form1 = new w_invoice();
                        form1.Title = "请设置合同结束日期";
                        dlgResult = form1.ShowDialog(this);
                        if (dlgResult != System.Windows.Forms.DialogResult.OK) return;
						if (form1.Tag==null) return;
						actionsql=form1.Tag.ToString();
						// The end date entered in the dialog must parse as a date, or nothing
						// changes.
						if(!base_function.IsDate(actionsql)) return;
						//组成逗号隔开。然后再进行查询批量修改的操作
						where_condition=
						"'"+string.Join("','", dt.Select<xdic, string> (row => row.GetString("id")).ToArray())+"'";
						// All chosen contracts are updated by one statement in one transaction, so
						// either all get the new end date or the error message is shown.
						whereclasue=string.Format("update contract set enddate='{1}' where id in ({0});",where_condition,actionsql);
						if(zg.ExecuteSQLTransaction(whereclasue))
						{
							MsgBox.Show("合同批量延期成功!");
							//最后刷新sql
							SearchString=string.Format(" and contract.id in ({0})" ,where_condition);
							ue_query(SearchString);
						}else 
						{
							MsgBox.ShowError(zg.ErrorMessage);
						}						
						#endregion 
						#endregion
						break;
                    case "从Excel导入延期":
						ImportContractEnddateFromExcel();
						break;

					// Lets the user pick active suppliers and organs (the current organ and those
					// under it, excluding natures 4 and 9), then calls up_provider_process for
					// each pair and opens the adjustment bills it returns.
					case "自动调整门店主供应商":
						#region /自动调整门店主供应商	供应商自动调整门店主供应商，继续可以自定义选择供应商
                        SearchString = string.Format(@"select * from provider where state='正常'");
                        dt = zg.GetSQLJSon(SearchString) as List<xdic>;
                        var choosew = new w_basic_multiple_choose();
                        choosew.is_LibraryList = is_LibraryList;
                        choosew.dataobject = "dw_datum_provider_list";
                        choosew.SelectColumn = "ifchoosed";
                        choosew.Tag = dt;
                        if (choosew.ShowDialog() != System.Windows.Forms.DialogResult.OK) return ;
                        dt = choosew.Tag as List<xdic>;
                        if (dt == null || !(dt.Count > 0)) return;
						//任意门店自动调整供应商
                        SearchString = string.Format(@"select sys_organ.*,concat('[',code,']',sys_organ.name) as name from sys_organ where (code='{0}' or centerid='{0}') and state='正常' and nature not in (4,9) ", SYS.organ_code);
						var org_array = zg.GetSQLJSon(SearchString) as List<xdic>;
						var choosew2 = new w_basic_choose();
						choosew2.is_LibraryList = is_LibraryList;
						choosew2.dwobject = "dw_organ_choose";
						choosew2.Tag = org_array;
						choosew2.ReturnType = "json";
						dlgResult = choosew2.ShowDialog();
						if (dlgResult != DialogResult.OK) return;
						// Only organs ticked in the chooser (ifchoosed = 1) are processed.
						org_array = (choosew2.Tag as List<xdic>).FindAll(row => row.GetInt32("ifchoosed") == 1);

						// Ticked suppliers become a quoted list, for example 'P01','P02'.
						var jia_ids= "'"+string.Join("','", dt.FindAll(row => row.GetInt32("ifchoosed") == 1).Select<xdic, string> (row => row.GetString("code")).ToArray())+"'";
						try
						{
							foreach (var org in org_array)
							{
								// For each organ, the chosen suppliers whose contract is disabled
								// ('禁用') at that organ are picked out.
								SearchString =string.Format( @"select contract.provider from contract inner join contract_organ on contract_organ.organ='{0}' and contract_organ.state='禁用' and contract_organ.id=contract.id
							where contract.provider in ({1})",org.GetString("code"),jia_ids );
								if (org.GetString("code") == SYS.organ_code)
								{
									//总部查询供应商必须在总部有商品才存在
									SearchString += " and exists(select 1 from commodity where commodity.provider=contract.provider)";
								}
								else
								{
									SearchString += string.Format(" and exists(select 1 from sell_data where contract.provider=sell_data.provider and sell_data.organ='{0}' and sell_data.state<>'撤柜' )", org.GetString("code"));
								}
								dt = zg.GetSQLJSon(SearchString) as List<xdic>;
								foreach (var ven in dt)
								{
									// The organ row itself serves as the procedure's parameter
									// set, and its provider field is overwritten for each supplier
									// in turn.
									org["corpid"] = SYS.corpid;
									org["provider"] = ven["provider"];
									//调整是把组织机构`操作员同时传入过去
									org["operator"] = op_name;
									org["organ"] = org["code"];
									SearchString = "up_provider_process";
									// Each result is followed by a comma, so lastresult becomes a
									// comma-separated list of the ids returned.
									lastresult += zg.GetProcResult(SearchString, org) + ",";
								}
							}
							// A total shorter than ten characters is taken as no bill created, and
							// the method returns; the finally block still clears the info box.
							if (lastresult.Length < 10) return;
						}
						finally
						{
							u_infobox.setinfo("");
						}
						//最后生成单据
						//去除换行
						string[] lsarr = lastresult.Replace("\r\n", "").Replace("\n", "").Split(new char[] { ',' });
						var gcSearch = "'" + string.Join("','", lsarr) + "'";
						gcSearch = " and adjust_fath.id in (" + gcSearch + ") ";
						OpenChildWindow("w_bill_provider_adjust", "M", "主供应商调整单", gcSearch);
						#endregion
						break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
        }
		#region 从Excel导入延期
		/// <summary>
		/// Reads an Excel export of contracts and sets each row's end date from its 失效日期 column,
		/// running all updates in one transaction.
		/// </summary>
		private void ImportContractEnddateFromExcel()
		{
			string SearchString = string.Empty;
			string where_condition = string.Empty;
			string whereclasue = string.Empty;
			List<xdic> dt = null;
			//拼字符串
			StringBuilder sArr = new StringBuilder();

			OpenFileDialog dlg =new OpenFileDialog();
			// The dialog starts in the last folder used, or on the desktop when none is stored or
			// the folder no longer exists.
			if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
			{
				dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);//初始目录要改为用户桌面
			}
			else
			{
				dlg.InitialDirectory = Program.CurrentDirectory;
			}
			SearchString = "Excel文件)|*.xls;*.xlsx";
			dlg.Filter=SearchString;
			if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;
			where_condition = dlg.FileName;
			if (where_condition == string.Empty) return;
			// The folder is remembered before the file's existence is checked.
			Program.CurrentDirectory=base_function.GetFileInfo(where_condition).path;
			if (!File.Exists(where_condition))	return;
			spc.LoadDocument(where_condition);
			// The header list names the export's columns; only 合同号 and 失效日期 are used below.
			dt=ConvertExcelToJson(spc,"", null,"合同号,经营方式,厂商编码,结算地点,结算方式,结帐周期,帐期,部门,签约日期,品种数,生效日期,失效日期,录入人,审核人,录入日期");
			foreach (xdic row in dt)
			{
				var ls_value = row.GetString("失效日期");
				// Rows whose end date does not parse as a date are skipped rather than failing the
				// import.
				if(!base_function.IsDateTime(ls_value)) continue;
				whereclasue=string.Format("update contract set enddate='{1}' where id='{0}';",EscapeSql(row.GetString("合同号")),EscapeSql(ls_value));
				sArr.AppendLine(whereclasue);
			}
			// One statement per row, all in one transaction: either every valid row is extended or
			// the error message is shown.
			if(zg.ExecuteSQLTransaction(sArr.ToString()))
			{
				MsgBox.Show("合同批量延期成功!");
			}else 
			{
				MsgBox.ShowError(zg.ErrorMessage);
			}
		}
		#endregion 
		#region  合同项目处理
		private void cbx_TextChanged(object sender, EventArgs e)
		{
			// Typing runs the same filtering as picking an item.
			cbx_SelectedIndexChanged(sender, null);
		}
		/// <summary>
		/// Filters the first data window bound to dw_provider_price_fd down to the open bill and
		/// the organ typed or picked in the organ box.
		/// </summary>
		private void cbx_SelectedIndexChanged(object sender, EventArgs e)
		{
			string SearchString= string.Empty;
			string lastresult=string.Empty;
			int li_num=0;
			string sql= string.Empty;
			List<n_dwobject> aa=dwctrls.FindAll(row=>row.DataWindowObject=="dw_provider_price_fd");	
			if(aa==null|| !(aa.Count>0))return;
			var draw=aa.FirstOrDefault();
			if(draw==null) return;
			lastresult = (sender as ComboBox)?.Text;
			if(lastresult==null) lastresult="";
			SearchString =lastresult;
			li_num=lastresult.IndexOf("[");
			// The code is the text between "[" and "]": "[0102]Store" gives 0102. Without a "]"
			// the whole text is kept, so typing 0102 also works, and empty text filters by bill id
			// alone.
			if(li_num>=0) lastresult = lastresult.Substring(li_num+1);
			li_num=lastresult.IndexOf("]");
			if(li_num>=0) 
			{
				SearchString = lastresult.Substring(0,li_num);
			}
			sql="id='"+is_billid+"' ";
			// With bill B1 and organ 0102 the filter becomes id='B1' and organ='0102'.
			if (SearchString != string.Empty) sql = sql + "and organ='" + SearchString + "'";
			try
			{
				// Redraw is off while filtering and is turned back on in finally, even when the
				// filter fails and its error is shown.
				draw.SetRedrawOff();
				draw.SetFilter(sql);
				draw.Filter();
			}
			catch (Exception er)
			{
				MsgBox.ShowError(er.Message);
			}finally
			{
				draw.SetRedrawOn();
			}
		}
		#endregion 
	}
}
