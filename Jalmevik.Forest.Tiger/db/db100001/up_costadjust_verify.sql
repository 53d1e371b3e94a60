-- 成本调整单审核: 新进价写入商品资料, 有部门 (export) 时其库存按新进价调整成本、记进货成本调整流水 (up_costadjust_post), 单头记审核人; 取消审核退回原进价并冲回记帐
DELIMITER //
CREATE PROCEDURE up_costadjust_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN costadjust_chi ON costadjust_chi.code = commodity.code
    SET commodity.costprice = costadjust_chi.cost_new
    WHERE costadjust_chi.id = as_id;
  IF EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND export <> '') THEN
    CALL up_costadjust_post(as_corpid, as_id);
  END IF;
  UPDATE costadjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_costadjust_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE commodity INNER JOIN costadjust_chi ON costadjust_chi.code = commodity.code
    SET commodity.costprice = costadjust_chi.costprice
    WHERE costadjust_chi.id = as_id;
  CALL up_billdata_unpost(as_corpid, as_id);
  UPDATE costadjust_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
