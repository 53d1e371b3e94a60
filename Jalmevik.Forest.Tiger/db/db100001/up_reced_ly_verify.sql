-- 联营商品退货单审核: 未填进价的行按售价和供应商扣率定进价, 退货部门减库存, 记退货流水; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_reced_ly_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商!';
  END IF;
  CALL up_ly_costprice(as_id);
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '退货');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
