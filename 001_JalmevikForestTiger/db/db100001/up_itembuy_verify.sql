-- 商品采货单审核: 采购商品入库 (入库部门加库存), 记进货流水; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_itembuy_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '进货');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
