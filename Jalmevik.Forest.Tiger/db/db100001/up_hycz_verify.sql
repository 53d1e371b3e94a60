-- 会员充值规则设定单审核: 每档充值金额 (costprice) 须大于 0 且赠送金额 (price) 不得超过充值金额, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_hycz_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id) OR EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND (IFNULL(costprice, 0) <= 0 OR IFNULL(price, 0) < 0 OR price > costprice)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '充值金额或赠送金额无效!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
