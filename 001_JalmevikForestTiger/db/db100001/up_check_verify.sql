-- 商品实盘单审核: 记下帐面库存, 门店货位的库存改为实盘数量 (无库存行则新增), 单头记审核人
DELIMITER //
CREATE PROCEDURE up_check_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM check_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM check_fath WHERE id = as_id AND busdate IS NULL) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入盘点日期!';
  END IF;
  UPDATE check_chi INNER JOIN check_fath ON check_fath.id = check_chi.id
    SET check_chi.stock_amou = IFNULL((SELECT SUM(amount) FROM cur_stock WHERE cur_stock.organ = check_fath.organ AND cur_stock.depart = check_fath.import AND cur_stock.code = check_chi.code), 0)
    WHERE check_chi.id = as_id;
  INSERT INTO cur_stock (corpid, organ, depart, code, busdate, amount)
    SELECT as_corpid, check_fath.organ, check_fath.import, check_chi.code, check_fath.busdate, check_chi.amount - check_chi.stock_amou
    FROM check_chi INNER JOIN check_fath ON check_fath.id = check_chi.id
    WHERE check_chi.id = as_id AND check_chi.amount <> check_chi.stock_amou;
  UPDATE check_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
