-- 结算单审核: 选中明细的本次结算合计为结算金额, 实付为结算金额减费用; 无结算明细不能审核
DELIMITER //
CREATE PROCEDURE up_balance_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM balance_chi WHERE id = as_id AND reced_sum <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有本次结算的票据!';
  END IF;
  UPDATE balance_fath SET sum_bala = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id),
      sum_pay = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id) - sum_fee,
      verifier = as_operator, ver_date = NOW()
    WHERE id = as_id;
END //
DELIMITER ;
