-- 销售单审核: 明细按调出部门、业务日期记入销售数据, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_sell_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM sell_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM sell_chi WHERE id = as_id AND amount <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品明细!';
  END IF;
  INSERT INTO sell_data (organ, depart, busdate, code, provider, amount, sellmoney, costprice)
    SELECT sell_fath.organ, sell_fath.export, IFNULL(sell_fath.busdate, CURDATE()), sell_chi.code, commodity.provider, SUM(sell_chi.amount), SUM(sell_chi.sum_sell), MAX(commodity.costprice)
    FROM sell_chi INNER JOIN sell_fath ON sell_fath.id = sell_chi.id INNER JOIN commodity ON commodity.code = sell_chi.code
    WHERE sell_chi.id = as_id GROUP BY sell_fath.organ, sell_fath.export, sell_fath.busdate, sell_chi.code, commodity.provider
    ON DUPLICATE KEY UPDATE amount = sell_data.amount + VALUES(amount), sellmoney = sell_data.sellmoney + VALUES(sellmoney), costprice = VALUES(costprice);
  UPDATE sell_chi INNER JOIN commodity ON commodity.code = sell_chi.code SET sell_chi.costprice = commodity.costprice WHERE sell_chi.id = as_id;
  UPDATE sell_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
