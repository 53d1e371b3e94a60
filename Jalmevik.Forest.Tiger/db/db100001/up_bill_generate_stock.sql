-- 库存修正 (出库类单据 w_bill_stockout): 单据出货部门 (export) 库存不足的商品按不足数量生成一张未审核的库存修正单 (来源单号为本单, 修正数量为不足数量, 审核即补足库存), 返回 ,新单号, (窗口据此列出修正单);
-- 本单已有未审核的库存修正单时不再生成
DROP PROCEDURE IF EXISTS up_bill_generate_stock;
DELIMITER //
CREATE PROCEDURE up_bill_generate_stock(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_bill_type varchar(32))
BEGIN
  DECLARE ls_prefix, ls_id varchar(60);
  DROP TEMPORARY TABLE IF EXISTS tmp_stock_short;
  CREATE TEMPORARY TABLE tmp_stock_short AS
    SELECT c.code, SUM(c.amount) - IFNULL((SELECT SUM(s.amount) FROM cur_stock s WHERE s.depart = f.export AND s.code = c.code), 0) AS short, MAX(c.price) AS price, MAX(c.costprice) AS costprice
    FROM billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id WHERE c.id = as_id AND f.export <> '' GROUP BY f.export, c.code;
  DELETE FROM tmp_stock_short WHERE short <= 0;
  IF EXISTS (SELECT 1 FROM tmp_stock_short) AND NOT EXISTS (SELECT 1 FROM billdata_fath WHERE sourceid = as_id AND bill_type = '库存修正单' AND IFNULL(verifier, '') = '') THEN
    SET ls_prefix = CONCAT(SUBSTRING((SELECT organ_code FROM billdata_fath WHERE id = as_id), 3), LEFT(IFNULL((SELECT message FROM system_config WHERE code = 'bill_159'), ''), 2), DATE_FORMAT(CURDATE(), '%y%m%d'));
    SET ls_id = uf_get_billid(as_corpid, 'bill_159', ls_prefix, CHAR_LENGTH(ls_prefix) + 4);
    INSERT INTO billdata_fath (id, corpid, bill_type, busdate, recdate, organ, organ_code, export, operator, sourceid, remark)
      SELECT ls_id, as_corpid, '库存修正单', CURDATE(), NOW(), organ, organ_code, export, as_operator, as_id, CONCAT(as_bill_type, as_id, '库存不足') FROM billdata_fath WHERE id = as_id;
    INSERT INTO billdata_chi (id, corpid, code, amount, price, costprice) SELECT ls_id, as_corpid, code, short, price, costprice FROM tmp_stock_short;
    SELECT CONCAT(',', ls_id, ',');
  END IF;
  DROP TEMPORARY TABLE tmp_stock_short;
END //
DELIMITER ;
