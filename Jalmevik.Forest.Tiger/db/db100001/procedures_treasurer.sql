-- 票据复核 (记帐) 与取消记帐过程: 单头记复核人 treasurer/tre_date; 验收/退货单记入供应商往来应付 (account_prov), 客户批发销售单记入客户往来应收 (account_client)
DROP PROCEDURE IF EXISTS up_billdata_treasurer;
DROP PROCEDURE IF EXISTS up_billdata_deltreasurer;
DROP PROCEDURE IF EXISTS up_billdata_treasurer_prov;
DROP PROCEDURE IF EXISTS up_accept_treasurer;
DROP PROCEDURE IF EXISTS up_accept_deltreasurer;
DROP PROCEDURE IF EXISTS up_reced_treasurer;
DROP PROCEDURE IF EXISTS up_reced_deltreasurer;
DROP PROCEDURE IF EXISTS up_presend_acc_treasurer;
DROP PROCEDURE IF EXISTS up_presend_acc_deltreasurer;
DROP PROCEDURE IF EXISTS up_costadjust_treasurer;
DROP PROCEDURE IF EXISTS up_costadjust_deltreasurer;
DROP PROCEDURE IF EXISTS up_batchsale_treasurer;
DROP PROCEDURE IF EXISTS up_batchsale_trecancel;
DROP PROCEDURE IF EXISTS up_batchsale_deltreasurer;
DROP PROCEDURE IF EXISTS up_batchreced_treasurer;
DROP PROCEDURE IF EXISTS up_batchreced_deltreasurer;
DROP PROCEDURE IF EXISTS up_clientsell_treasurer;
DROP PROCEDURE IF EXISTS up_clientsell_trecancel;
DROP PROCEDURE IF EXISTS up_movein_treasurer;
DROP PROCEDURE IF EXISTS up_bill_treasurer;
DROP PROCEDURE IF EXISTS up_accept_pre_treasurer;
DROP PROCEDURE IF EXISTS up_costadjust_apply_treasurer;
DROP PROCEDURE IF EXISTS up_loseapply_fd_treasurer;
DROP PROCEDURE IF EXISTS up_spillapply_fd_treasurer;
DROP PROCEDURE IF EXISTS up_stockmodi_apply_fd_treasurer;
DROP PROCEDURE IF EXISTS up_batchmove_treasurer;
DROP PROCEDURE IF EXISTS up_movereced_treasurer;
DROP PROCEDURE IF EXISTS up_adjustcost_treasurer;
DROP PROCEDURE IF EXISTS up_adjustprov_treasurer;
DROP PROCEDURE IF EXISTS up_agio_treasurer;
DROP PROCEDURE IF EXISTS up_batchrate_treasurer;
DROP PROCEDURE IF EXISTS up_commodity_kjbh_treasurer;
DROP PROCEDURE IF EXISTS up_commodity_pos_treasurer;
DROP PROCEDURE IF EXISTS up_commodity_prop_treasurer;
DROP PROCEDURE IF EXISTS up_depart_modify_head_treasurer;
DROP PROCEDURE IF EXISTS up_depart_modify_treasurer;
DROP PROCEDURE IF EXISTS up_djagio_treasurer;
DROP PROCEDURE IF EXISTS up_djcomm_treasurer;
DROP PROCEDURE IF EXISTS up_dlcx_treasurer;
DROP PROCEDURE IF EXISTS up_dminfo_treasurer;
DROP PROCEDURE IF EXISTS up_dpcx_treasurer;
DROP PROCEDURE IF EXISTS up_dropdisc_treasurer;
DROP PROCEDURE IF EXISTS up_eshopcomm_treasurer;
DROP PROCEDURE IF EXISTS up_freshxs_treasurer;
DROP PROCEDURE IF EXISTS up_hgcx_treasurer;
DROP PROCEDURE IF EXISTS up_hmcx_treasurer;
DROP PROCEDURE IF EXISTS up_hycz_treasurer;
DROP PROCEDURE IF EXISTS up_integral_info_treasurer;
DROP PROCEDURE IF EXISTS up_integral_pay_treasurer;
DROP PROCEDURE IF EXISTS up_integral_set_treasurer;
DROP PROCEDURE IF EXISTS up_integral_sort_treasurer;
DROP PROCEDURE IF EXISTS up_kbcx_treasurer;
DROP PROCEDURE IF EXISTS up_msadjust_treasurer;
DROP PROCEDURE IF EXISTS up_nature_modify_treasurer;
DROP PROCEDURE IF EXISTS up_salecards_treasurer;
DROP PROCEDURE IF EXISTS up_shopagio_treasurer;
DROP PROCEDURE IF EXISTS up_specicost_treasurer;
DROP PROCEDURE IF EXISTS up_stock_set_treasurer;
DROP PROCEDURE IF EXISTS up_thk_treasurer;
DROP PROCEDURE IF EXISTS up_vippre_treasurer;
DROP PROCEDURE IF EXISTS up_zjcx_treasurer;
DROP PROCEDURE IF EXISTS up_sortfq_treasurer;
DROP PROCEDURE IF EXISTS up_work_treasurer;
DROP PROCEDURE IF EXISTS up_voucher_set_treasurer;
DELIMITER //
-- 记帐: 已审核、未记帐的单据单头记复核人与复核时间
CREATE PROCEDURE up_billdata_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核,不能记帐!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经记帐!';
  END IF;
  UPDATE billdata_fath SET treasurer = as_operator, tre_date = NOW() WHERE id = as_id;
END //
-- 取消记帐: 已记帐的单据, 其往来未付款、未结算时删除本单往来, 清除复核人
CREATE PROCEDURE up_billdata_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未记帐!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id AND (sum_paid <> 0 OR resu <> 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消记帐!';
  END IF;
  DELETE FROM account_prov WHERE voucher = as_id;
  UPDATE billdata_fath SET treasurer = NULL, tre_date = NULL WHERE id = as_id;
END //
-- 记帐并按 ai_sign 把单据成本金额记入供应商往来应付
CREATE PROCEDURE up_billdata_treasurer_prov(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN ai_sign int, IN as_resume varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, occur_sum, remark)
    SELECT as_corpid, f.id, f.bill_type, f.busdate, IF(f.organ = '', f.organ_code, f.organ), f.provider, f.contractid, as_resume, ai_sign * ABS(IFNULL(SUM(c.sum_cost), 0)), f.remark
    FROM billdata_fath f LEFT JOIN billdata_chi c ON c.id = f.id WHERE f.id = as_id GROUP BY f.id;
END //
CREATE PROCEDURE up_accept_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer_prov(as_corpid, as_id, as_operator, 1, '进货');
END //
CREATE PROCEDURE up_accept_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_reced_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer_prov(as_corpid, as_id, as_operator, -1, '退货');
END //
CREATE PROCEDURE up_reced_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
END //
-- 赠品入库单、成本调整单记帐: 不产生往来, 只记复核人
CREATE PROCEDURE up_presend_acc_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_presend_acc_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_costadjust_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_costadjust_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
END //
-- 批发出库/退货单记帐: 客户往来已在审核时记入, 只记复核人; 取消时往来已收款的不能取消
CREATE PROCEDURE up_batchsale_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_batchsale_trecancel(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM account_client WHERE voucher = as_id AND (sum_paid <> 0 OR resu <> 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消记帐!';
  END IF;
  CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_batchsale_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_batchsale_trecancel(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_batchreced_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_batchreced_deltreasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_batchsale_trecancel(as_corpid, as_id, as_operator);
END //
-- 客户批发销售单记帐: 记复核人, 售价金额记入客户往来应收; 取消时未收款的删除这笔应收
CREATE PROCEDURE up_clientsell_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
  CALL up_batch_client_post(as_corpid, as_id, 1, '客户销售');
END //
CREATE PROCEDURE up_clientsell_trecancel(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_batchsale_trecancel(as_corpid, as_id, as_operator);
  DELETE FROM account_client WHERE voucher = as_id;
END //
-- 调拨单调入复核 (库存已在审核时调入): as_option 为 cancel 时取消复核, 否则记复核人
CREATE PROCEDURE up_movein_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_organ_code varchar(20), IN as_option varchar(20))
BEGIN
  IF as_option = 'cancel' THEN
    CALL up_billdata_deltreasurer(as_corpid, as_id, as_operator);
  ELSE
    CALL up_billdata_treasurer(as_corpid, as_id, as_operator);
  END IF;
END //
-- 记帐 (单头不在 billdata_fath 的单据): as_table 中已审核、未记帐的单据记复核人与复核时间
CREATE PROCEDURE up_bill_treasurer(IN as_table varchar(64), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  SET @ls_id = as_id, @ls_op = as_operator, @li_ver = NULL, @li_tre = NULL;
  SET @ls_sql = CONCAT('SELECT SUM(IFNULL(verifier, '''') <> ''''), SUM(IFNULL(treasurer, '''') <> '''') INTO @li_ver, @li_tre FROM ', as_table, ' WHERE id = ?');
  PREPARE ls_stmt FROM @ls_sql; EXECUTE ls_stmt USING @ls_id; DEALLOCATE PREPARE ls_stmt;
  IF IFNULL(@li_ver, 0) = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核,不能记帐!';
  END IF;
  IF @li_tre > 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经记帐!';
  END IF;
  SET @ls_sql = CONCAT('UPDATE ', as_table, ' SET treasurer = ?, tre_date = NOW() WHERE id = ?');
  PREPARE ls_stmt FROM @ls_sql; EXECUTE ls_stmt USING @ls_op, @ls_id; DEALLOCATE PREPARE ls_stmt;
END //
-- 申请单、验收通知单复核: 只记复核人
CREATE PROCEDURE up_accept_pre_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_billdata_treasurer(as_corpid, as_id, as_operator); END //
CREATE PROCEDURE up_costadjust_apply_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_billdata_treasurer(as_corpid, as_id, as_operator); END //
CREATE PROCEDURE up_loseapply_fd_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_billdata_treasurer(as_corpid, as_id, as_operator); END //
CREATE PROCEDURE up_spillapply_fd_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_billdata_treasurer(as_corpid, as_id, as_operator); END //
CREATE PROCEDURE up_stockmodi_apply_fd_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_billdata_treasurer(as_corpid, as_id, as_operator); END //
-- 批发配送、调拨退回单复核: 同调入复核
CREATE PROCEDURE up_batchmove_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_organ_code varchar(20), IN as_option varchar(20)) BEGIN CALL up_movein_treasurer(as_corpid, as_id, as_operator, as_organ_code, as_option); END //
CREATE PROCEDURE up_movereced_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_organ_code varchar(20), IN as_option varchar(20)) BEGIN CALL up_movein_treasurer(as_corpid, as_id, as_operator, as_organ_code, as_option); END //
-- 调价、促销、资料变更类单据 (adjust_fath)、分期/销售方案 (salefq_fath)、排班 (work_fath) 复核: 只记复核人
CREATE PROCEDURE up_adjustcost_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_adjustprov_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_agio_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_batchrate_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_commodity_kjbh_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_commodity_pos_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_commodity_prop_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_depart_modify_head_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_depart_modify_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_djagio_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_djcomm_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_dlcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_dminfo_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_dpcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_dropdisc_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_eshopcomm_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_freshxs_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_hgcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_hmcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_hycz_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_integral_info_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_integral_pay_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_integral_set_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_integral_sort_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_kbcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_msadjust_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_nature_modify_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_salecards_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_shopagio_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_specicost_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_stock_set_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_thk_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_vippre_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_zjcx_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('adjust_fath', as_id, as_operator); END //
CREATE PROCEDURE up_sortfq_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('salefq_fath', as_id, as_operator); END //
CREATE PROCEDURE up_work_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('work_fath', as_id, as_operator); END //
CREATE PROCEDURE up_voucher_set_treasurer(IN as_corpid varchar(20), IN as_id varchar(40), IN as_operator varchar(20)) BEGIN CALL up_bill_treasurer('kd_voucher_set_fath', as_id, as_operator); END //
DELIMITER ;
