-- 卖场补货单审核: 补货数量须大于零, 不记库存; 明细按进价与售价记金额, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_stockapply_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND amount > 0) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有补货数量!'; END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = IF(sum_sell = 0, ROUND(amount * price, 2), sum_sell) WHERE id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
