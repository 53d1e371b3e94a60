-- 产品目录调整单 (bill_043) 审核: 明细的新进价 cost_new 记为单头供应商 (全公司 organ='') 的进价, 合同号记入 id
DROP PROCEDURE IF EXISTS up_provider_price_verify;
DELIMITER //
CREATE PROCEDURE up_provider_price_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有供应商!';
  END IF;
  INSERT INTO provider_price (code, provider, organ, costprice, id, state)
    SELECT adjust_chi.code, adjust_fath.provider, '', adjust_chi.cost_new, IFNULL(adjust_fath.contractid, ''), '正常'
    FROM adjust_fath INNER JOIN adjust_chi ON adjust_chi.id = adjust_fath.id WHERE adjust_fath.id = as_id
  ON DUPLICATE KEY UPDATE costprice = VALUES(costprice), id = VALUES(id), state = '正常';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
