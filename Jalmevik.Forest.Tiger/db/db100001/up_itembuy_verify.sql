-- 商品采货单审核: 采购商品入库 (入库部门加库存), 记进货流水; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_itembuy_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_accept_verify(as_corpid, as_id, as_operator);
END //
DELIMITER ;
