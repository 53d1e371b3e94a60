-- 商品报损单审核: 报损部门减库存, 记报损流水; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_lose_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '报损');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
