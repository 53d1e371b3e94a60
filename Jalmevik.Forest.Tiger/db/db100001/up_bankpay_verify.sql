-- 厂商付款确认登记单审核: 各行本次付款 reced_sum 记入所付结算单 voucher 的已付 sum_pay, 并如付款记录单 (up_pay_verify) 记入供应商往来的已付 (按结算单的供应商、门店与合同, 已结算); 超过未付金额不能审核. 取消审核退回
DROP PROCEDURE IF EXISTS up_bankpay_verify;
DROP PROCEDURE IF EXISTS up_bankpay_rollback;
DELIMITER //
CREATE PROCEDURE up_bankpay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM balance_chi WHERE id = as_id AND reced_sum <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有付款的结算单!';
  END IF;
  IF EXISTS (SELECT 1 FROM balance_chi c JOIN balance_fath b ON b.id = c.voucher WHERE c.id = as_id
               AND c.reced_sum > b.sum_bala - b.sum_fee - b.sum_pay) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '付款金额超过结算单未付金额!';
  END IF;
  UPDATE balance_fath b JOIN balance_chi c ON c.voucher = b.id AND c.id = as_id SET b.sum_pay = b.sum_pay + c.reced_sum;
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, sum_paid, resu, remark)
    SELECT as_corpid, h.id, h.bill_type, IFNULL(h.busdate, CURDATE()), IF(b.organ = '', b.organ_code, b.organ), IF(b.provider = '', h.provider, b.provider),
      MAX(IF(b.contractid = '', h.contractid, b.contractid)), '付款', SUM(c.reced_sum), 1, h.remark
    FROM balance_chi c JOIN balance_fath b ON b.id = c.voucher JOIN balance_fath h ON h.id = c.id
    WHERE c.id = as_id AND c.reced_sum <> 0 GROUP BY IF(b.organ = '', b.organ_code, b.organ), IF(b.provider = '', h.provider, b.provider);
  UPDATE balance_fath SET sum_pay = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id),
      verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_bankpay_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  UPDATE balance_fath b JOIN balance_chi c ON c.voucher = b.id AND c.id = as_id SET b.sum_pay = b.sum_pay - c.reced_sum;
  DELETE FROM account_prov WHERE voucher = as_id;
  UPDATE balance_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
