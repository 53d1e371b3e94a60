-- 商品建档申请单审核: 新增行建商品资料与条码, 修改行改商品资料, 单头记审核人
DROP PROCEDURE IF EXISTS up_bill_commodity_verify;
DELIMITER //
CREATE PROCEDURE up_bill_commodity_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM commodity_req_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM commodity_req_chi WHERE id = as_id AND (state = '' OR code = '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据还有未校验的商品!';
  END IF;
  INSERT INTO commodity(code, corpid, name, main_barcode, sort, spec, unit, nature, provider, price, memprice, costprice, operator, recdate, state)
    SELECT c.code, as_corpid, c.name, c.main_barcode, c.sort, c.spec, c.unit, c.nature, IF(c.provider = '', f.provider, c.provider), c.price, c.memprice, c.costprice, as_operator, NOW(), '正常'
    FROM commodity_req_chi c INNER JOIN commodity_req_fath f ON f.id = c.id WHERE c.id = as_id
    ON DUPLICATE KEY UPDATE name = VALUES(name), spec = VALUES(spec), unit = VALUES(unit), price = VALUES(price), memprice = VALUES(memprice), costprice = VALUES(costprice);
  INSERT IGNORE INTO comm_barcode(code, barcode, corpid) SELECT code, main_barcode, as_corpid FROM commodity_req_chi WHERE id = as_id AND state = '新增' AND main_barcode <> '';
  UPDATE commodity_req_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
