-- 费用报销单/经营费用登记单审核: 选中明细的本次金额合计为报销金额 sell_cost; 无报销明细不能审核. 取消审核清空审核人
DROP PROCEDURE IF EXISTS up_fee_verify;
DROP PROCEDURE IF EXISTS up_fee_rollback;
DROP PROCEDURE IF EXISTS up_expenses_verify;
DROP PROCEDURE IF EXISTS up_expenses_rollback;
DELIMITER //
CREATE PROCEDURE up_fee_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM balance_chi WHERE id = as_id AND reced_sum <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有报销金额的明细!';
  END IF;
  UPDATE balance_fath SET sell_cost = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id),
      verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_fee_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已记帐,不能取消审核!';
  END IF;
  UPDATE balance_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
CREATE PROCEDURE up_expenses_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_verify(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_expenses_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_rollback(as_corpid, as_id, as_operator);
END //
DELIMITER ;
