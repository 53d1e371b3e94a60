-- 商品内部退货单审核: 批发部门 (client, M3) 的商品退回发货部门 (export); 单头记审核人
DELIMITER //
CREATE PROCEDURE up_movereced_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_fath f INNER JOIN sys_depart d ON d.code = f.client AND d.nature = 'M3' AND d.organ_code = f.organ_code WHERE f.id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '无效的批发销售部门!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT client FROM billdata_fath WHERE id = as_id), -1, '内部调出');
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), 1, '内部调入');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
