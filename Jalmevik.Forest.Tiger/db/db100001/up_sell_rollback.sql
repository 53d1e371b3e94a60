-- 销售单取消审核: 从销售数据减回明细, 冲回本单的进销存流水与库存 (up_billdata_unpost), 清除审核人
DELIMITER //
CREATE PROCEDURE up_sell_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM sell_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE sell_data INNER JOIN (SELECT sell_fath.organ, sell_fath.export, IFNULL(sell_fath.busdate, CURDATE()) AS busdate, sell_chi.code, SUM(sell_chi.amount) AS amount, SUM(sell_chi.sum_sell) AS sum_sell
      FROM sell_chi INNER JOIN sell_fath ON sell_fath.id = sell_chi.id WHERE sell_chi.id = as_id GROUP BY sell_fath.organ, sell_fath.export, sell_fath.busdate, sell_chi.code) s
    ON s.organ = sell_data.organ AND s.export = sell_data.depart AND s.busdate = sell_data.busdate AND s.code = sell_data.code
    SET sell_data.amount = sell_data.amount - s.amount, sell_data.sellmoney = sell_data.sellmoney - s.sum_sell;
  CALL up_billdata_unpost(as_corpid, as_id);
  UPDATE sell_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
