-- 商品建档申请单校验: 条码已有的商品行取其编码 (修改), 其余行取新编码 (新增, 数字编码的最大值加一)
DROP PROCEDURE IF EXISTS up_bill_commodity_process;
DELIMITER //
CREATE PROCEDURE up_bill_commodity_process(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  UPDATE commodity_req_chi INNER JOIN commodity ON commodity.main_barcode = commodity_req_chi.main_barcode AND commodity_req_chi.main_barcode <> ''
    SET commodity_req_chi.code = commodity.code, commodity_req_chi.state = '修改'
    WHERE commodity_req_chi.id = as_id AND commodity_req_chi.state = '';
  SET @ll_code = (SELECT IFNULL(MAX(CAST(code AS UNSIGNED)), 0) FROM commodity WHERE code REGEXP '^[0-9]+$');
  UPDATE commodity_req_chi SET code = LPAD(@ll_code := @ll_code + 1, 6, '0'), state = '新增'
    WHERE id = as_id AND state = '' ORDER BY tick, kd;
END //
DELIMITER ;
