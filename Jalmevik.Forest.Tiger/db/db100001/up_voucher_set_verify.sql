-- 凭证分录设置单审核: 分录须有借方也有贷方; 取消审核清空审核人
DROP PROCEDURE IF EXISTS up_voucher_set_verify;
DROP PROCEDURE IF EXISTS up_voucher_set_rollback;
DELIMITER //
CREATE PROCEDURE up_voucher_set_verify(IN as_corpid varchar(20), IN as_id varchar(40), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM kd_voucher_set_chi WHERE id = as_id AND fdc = 'D') OR NOT EXISTS (SELECT 1 FROM kd_voucher_set_chi WHERE id = as_id AND fdc = 'C') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '分录须有借方和贷方!';
  END IF;
  UPDATE kd_voucher_set_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_voucher_set_rollback(IN as_corpid varchar(20), IN as_id varchar(40), IN as_operator varchar(20))
BEGIN
  UPDATE kd_voucher_set_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
