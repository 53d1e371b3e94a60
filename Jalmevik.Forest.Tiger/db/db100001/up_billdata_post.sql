-- 记帐: 单据各行按 ai_sign 增减部门 as_depart 的库存 (按进价记成本, 按售价记售价金额), 记 as_resume 流水 (库存与流水的供应商为 主供应商 或空时, 如库存修正单、移库单, 记各商品的主供应商; 批发单的单头供应商是客户门店, 流水记各行的供应商)
DELIMITER //
CREATE PROCEDURE up_billdata_post(IN as_corpid varchar(20), IN as_id varchar(20), IN as_depart varchar(20), IN ai_sign int, IN as_resume varchar(20))
BEGIN
  IF IFNULL(as_depart, '') = '' THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入部门!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND (amount > 0 OR (as_resume = '库存修正' AND amount <> 0))) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品数量!';
  END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = IF(sum_sell = 0, ROUND(amount * price, 2), sum_sell) WHERE id = as_id;
  INSERT INTO cur_stock (corpid, organ, depart, code, acceptid, provider, busdate, amount, sum_cost, sum_price)
    SELECT as_corpid, IFNULL(d.organ, ''), as_depart, c.code, c.acceptid, IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), f.busdate, ai_sign * c.amount, ai_sign * c.sum_cost, ai_sign * c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = as_depart LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id;
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, acceptid, code, provider, amount, sum_cost, sum_price)
    SELECT as_corpid, f.busdate, IFNULL(d.organ, ''), as_depart, as_resume, as_id, c.acceptid, c.code, IF(f.provider IN ('', '主供应商') OR as_resume IN ('批发配送', '批发退货'), IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), f.provider), ai_sign * c.amount, ai_sign * c.sum_cost, ai_sign * c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = as_depart LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id;
END //
DELIMITER ;
