-- 厂商费用登记单 (bill_155/160/175) 与费用多厂商登记单 (bill_156) 审核: 每个费用明细记一行供应商费用流水 account_fee, 各供应商各门店的费用合计记入供应商往来的费用 (现金费用登记单现金收取, 不记往来); 已付款或已结算的不能取消审核
DROP PROCEDURE IF EXISTS up_fee_prov_verify;
DROP PROCEDURE IF EXISTS up_fee_prov_rollback;
DROP PROCEDURE IF EXISTS up_fee_item_verify;
DELIMITER //
CREATE PROCEDURE up_fee_prov_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM fee_chi WHERE id = as_id AND money <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有费用金额的明细!';
  END IF;
  INSERT INTO account_fee (acckd, id, corpid, busdate, provider, contractid, organ, feecode, money)
    SELECT IF(fee_chi.kd = '', UUID(), fee_chi.kd), fee_fath.id, as_corpid, IFNULL(fee_fath.busdate, CURDATE()),
      IF(fee_chi.provider = '', fee_fath.provider, fee_chi.provider), IF(fee_chi.contractid = '', fee_fath.contractid, fee_chi.contractid),
      IF(fee_chi.organ = '', fee_fath.organ, fee_chi.organ), fee_chi.feecode, fee_chi.money
    FROM fee_fath INNER JOIN fee_chi ON fee_chi.id = fee_fath.id WHERE fee_fath.id = as_id AND fee_chi.money <> 0;
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, sum_fee, remark)
    SELECT as_corpid, as_id, f.bill_type, MAX(a.busdate), a.organ, a.provider, MAX(a.contractid), '费用', SUM(a.money), f.remark
    FROM account_fee a INNER JOIN fee_fath f ON f.id = a.id WHERE a.id = as_id AND f.bill_type <> '现金费用登记单' GROUP BY a.provider, a.organ;
  UPDATE fee_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_fee_prov_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM account_fee WHERE id = as_id AND payid <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '费用已付款,不能取消审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id AND (sum_paid <> 0 OR resu <> 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '费用已经结算,不能取消审核!';
  END IF;
  DELETE FROM account_fee WHERE id = as_id;
  DELETE FROM account_prov WHERE voucher = as_id;
  UPDATE fee_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
CREATE PROCEDURE up_fee_item_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  UPDATE fee_chi INNER JOIN fee_fath ON fee_fath.id = fee_chi.id LEFT JOIN code_list ON code_list.class = '55' AND code_list.code = fee_fath.feecode
    SET fee_chi.code = fee_fath.feecode, fee_chi.feecode = IFNULL(code_list.name, fee_fath.feecode) WHERE fee_chi.id = as_id AND IFNULL(fee_chi.feecode, '') = '';
  CALL up_fee_prov_verify(as_corpid, as_id, as_operator);
END //
DELIMITER ;
