-- 商品快速盘点单审核: 同实盘单, 盘点商品的库存改为实盘数量
DELIMITER //
CREATE PROCEDURE up_quickcheck_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_check_verify(as_corpid, as_id, as_operator);
END //
DELIMITER ;
