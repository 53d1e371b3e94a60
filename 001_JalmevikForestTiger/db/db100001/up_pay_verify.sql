-- 付款记录单审核: 所付金额记入结算单的实付, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_pay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE balance_fath INNER JOIN pay_record ON pay_record.balaid = balance_fath.id
    SET balance_fath.sum_pay = balance_fath.sum_pay + pay_record.sum_paid
    WHERE pay_record.id = as_id;
  UPDATE pay_record SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
