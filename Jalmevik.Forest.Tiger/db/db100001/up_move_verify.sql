-- 商品调拨单审核: 调出部门减库存、调入部门加库存 (按进价记成本, 按售价记售价金额), 记内部调出/调入流水 (库存与流水记行的供应商, 为空或 主供应商 时记商品的主供应商), 单头记审核人
DELIMITER //
CREATE PROCEDURE up_move_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND (export = '' OR import = '' OR export = import)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '调出部门与调入部门无效!';
  END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = IF(sum_sell = 0, ROUND(amount * price, 2), sum_sell) WHERE id = as_id;
  INSERT INTO cur_stock (corpid, organ, depart, code, provider, busdate, amount, sum_cost, sum_price)
    SELECT as_corpid, IFNULL(d.organ, ''), f.export, c.code, IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), f.busdate, -c.amount, -c.sum_cost, -c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.export LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id
    UNION ALL
    SELECT as_corpid, IFNULL(d.organ, ''), f.import, c.code, IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), f.busdate, c.amount, c.sum_cost, c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.import LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id;
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, code, provider, amount, sum_cost, sum_price)
    SELECT as_corpid, f.busdate, IFNULL(d.organ, ''), f.export, '内部调出', as_id, c.code, IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), -c.amount, -c.sum_cost, -c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.export LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id
    UNION ALL
    SELECT as_corpid, f.busdate, IFNULL(d.organ, ''), f.import, '内部调入', as_id, c.code, IF(c.provider IN ('', '主供应商'), IFNULL(m.provider, ''), c.provider), c.amount, c.sum_cost, c.sum_sell
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.import LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
