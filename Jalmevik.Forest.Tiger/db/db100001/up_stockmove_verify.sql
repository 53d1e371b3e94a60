-- 商品移库单审核: 移出部门减库存, 移入部门加库存; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_stockmove_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND export = import) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '移出部门与移入部门相同!'; END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '内部调出');
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '内部调入');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
