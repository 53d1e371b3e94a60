-- 结算单审核: 选中明细的本次结算合计为结算金额 (实付由付款记录单记入), 结算的往来票据记已结算; 无结算明细不能审核
DELIMITER //
CREATE PROCEDURE up_balance_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM balance_chi WHERE id = as_id AND reced_sum <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有本次结算的票据!';
  END IF;
  UPDATE account_prov a INNER JOIN balance_chi c ON c.voucher = a.voucher INNER JOIN balance_fath f ON f.id = c.id AND f.provider = a.provider AND (f.organ = '' OR a.organ = f.organ)
    SET a.resu = 1 WHERE c.id = as_id AND c.reced_sum <> 0;
  UPDATE balance_fath SET sum_bala = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id),
      verifier = as_operator, ver_date = NOW()
    WHERE id = as_id;
END //
DELIMITER ;
