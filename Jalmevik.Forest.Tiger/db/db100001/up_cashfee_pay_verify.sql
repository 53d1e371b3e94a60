-- 现金费用收取确认单审核: 所收费用流水记上本单号 (已被别的单收取时不能审核), 单头记审核人
DELIMITER //
CREATE PROCEDURE up_cashfee_pay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM fee_chi c INNER JOIN account_fee a ON a.acckd = c.acckd WHERE c.id = as_id AND a.payid <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '费用已经收取,不能重复确认!';
  END IF;
  UPDATE account_fee INNER JOIN fee_chi ON fee_chi.acckd = account_fee.acckd SET account_fee.payid = as_id WHERE fee_chi.id = as_id;
  UPDATE fee_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
