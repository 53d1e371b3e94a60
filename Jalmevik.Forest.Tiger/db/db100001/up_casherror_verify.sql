-- 收银员缴款单 (bill_029) 审核: 要有缴款明细, 单头实交 sum_act 取明细已交加本次缴款; 取消审核清空审核人
DROP PROCEDURE IF EXISTS up_casherror_verify;
DROP PROCEDURE IF EXISTS up_casherror_rollback;
DELIMITER //
CREATE PROCEDURE up_casherror_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM casherror_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM casherror_chi WHERE id = as_id AND payment <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有缴款明细!';
  END IF;
  UPDATE casherror_fath SET sum_act = (SELECT SUM(sum_act + sum_sell) FROM casherror_chi WHERE casherror_chi.id = as_id),
      verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_casherror_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  UPDATE casherror_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
