-- 结算单手工同步 (w_bill_balance ue_costom): 结算单 as_id 的明细改为结算对象 (客户结算单为客户往来, 其余为供应商往来) 截至 as_enddate 未结算、未付清的票据,
-- 按合同 (供应商往来另含未填合同的票据) 与门店 (为空时不限) 过滤, 供应商往来一张票据的各门店行合为一行; 发生额为扣除费用后的应付 (应收), 本次结算为未付金额并选中
DROP PROCEDURE IF EXISTS up_balance_genarate;
DELIMITER //
CREATE PROCEDURE up_balance_genarate(IN as_corpid varchar(20), IN as_id varchar(20), IN as_provider varchar(20), IN as_contractid varchar(32), IN ad_enddate date,
  IN as_organ varchar(20), IN as_bill_type varchar(20), IN as_operator varchar(20), IN as_organ_code varchar(20), IN as_time varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  DELETE FROM balance_chi WHERE id = as_id;
  IF as_bill_type = '客户结算单' THEN
    INSERT INTO balance_chi (id, voucher, bill_type, accountdate, occur_sum, sum_paid, reced_sum, resu, remark)
      SELECT as_id, a.voucher, a.bill_type, a.busdate, a.occur_sum + a.sum_fee, a.sum_paid, a.occur_sum + a.sum_fee - a.sum_paid, '1', LEFT(a.remark, 64)
      FROM account_client a WHERE a.client = as_provider AND a.resu = 0 AND IFNULL(a.busdate, ad_enddate) <= ad_enddate
        AND (IFNULL(as_contractid, '') = '' OR a.contractid = as_contractid) AND (IFNULL(as_organ, '') = '' OR a.organ = as_organ) AND a.occur_sum + a.sum_fee <> a.sum_paid;
  ELSE
    INSERT INTO balance_chi (id, voucher, bill_type, accountdate, occur_sum, sum_paid, reced_sum, resu, remark)
      SELECT as_id, a.voucher, MAX(a.bill_type), MAX(a.busdate), SUM(a.occur_sum - a.sum_fee), SUM(a.sum_paid), SUM(a.occur_sum - a.sum_fee - a.sum_paid), '1', LEFT(MAX(a.remark), 64)
      FROM account_prov a WHERE a.provider = as_provider AND a.resu = 0 AND IFNULL(a.busdate, ad_enddate) <= ad_enddate
        AND (IFNULL(as_contractid, '') = '' OR a.contractid IN (as_contractid, '')) AND (IFNULL(as_organ, '') = '' OR a.organ = as_organ) AND a.occur_sum - a.sum_fee <> a.sum_paid GROUP BY a.voucher;
  END IF;
END //
DELIMITER ;
