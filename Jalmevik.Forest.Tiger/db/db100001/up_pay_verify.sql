-- 付款记录单审核: 所付金额记入结算单的实付与供应商往来的已付 (付所选结算单的记已结算, 否则为预付待结算), 付款帐户 (bank_code) 记一笔支出, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_pay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE balance_fath INNER JOIN pay_record ON pay_record.balaid = balance_fath.id
    SET balance_fath.sum_pay = balance_fath.sum_pay + pay_record.sum_paid
    WHERE pay_record.id = as_id;
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, sum_paid, resu, remark)
    SELECT as_corpid, p.id, p.bill_type, IFNULL(p.busdate, CURDATE()), IF(p.organ = '', p.organ_code, p.organ), IF(p.provider = '', IFNULL(b.provider, ''), p.provider),
      IF(p.contractid = '', IFNULL(b.contractid, ''), p.contractid), '付款', p.sum_paid, IF(p.balaid = '', 0, 1), p.remark
    FROM pay_record p LEFT JOIN balance_fath b ON b.id = p.balaid WHERE p.id = as_id;
  INSERT INTO account_bank (corpid, organ, code, busdate, bill_type, billid, resume, sum_in, sum_out, remark)
    SELECT as_corpid, organ_code, bank_code, IFNULL(busdate, CURDATE()), bill_type, id, bill_type, 0, sum_paid, remark FROM pay_record WHERE id = as_id AND bank_code <> '';
  UPDATE pay_record SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
