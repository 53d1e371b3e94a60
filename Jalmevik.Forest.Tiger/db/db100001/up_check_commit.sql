-- 盘点入帐: 一次盘点 (日期、部门) 的盘亏按库存平均成本 (无库存时商品资料进价) 计成本, 盘盈盘亏 (售价按商品资料售价) 记进销存流水并调整库存, 结存记已入帐, 盘点行移入盘点库存历史并记入部门盘点 (盘点差异按其日期列出)
DELIMITER //
CREATE PROCEDURE up_check_commit(IN as_corpid varchar(20), IN as_busdate date, IN as_depart varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM check_balance WHERE busdate = as_busdate AND depart = as_depart AND state = 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '盘点不存在或已入帐!';
  END IF;
  UPDATE check_balance b INNER JOIN commodity c ON c.code = b.code
    SET b.costprice = IFNULL((SELECT SUM(s.sum_cost) / SUM(s.amount) FROM cur_stock s WHERE s.code = b.code AND s.depart = b.depart HAVING SUM(s.amount) > 0), c.costprice)
    WHERE b.busdate = as_busdate AND b.depart = as_depart AND b.state = 0 AND b.dif_amou < 0;
  UPDATE check_balance SET dif_cost = ROUND(dif_amou * costprice, 2) WHERE busdate = as_busdate AND depart = as_depart AND state = 0 AND dif_amou < 0;
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, code, provider, amount, sum_cost, sum_price)
    SELECT as_corpid, busdate, organ, depart, IF(dif_amou > 0, '盘盈', '盘亏'), CONCAT('PD', DATE_FORMAT(busdate, '%Y%m%d')), code, provider, dif_amou, dif_cost, ROUND(dif_amou * IFNULL((SELECT price FROM commodity WHERE commodity.code = check_balance.code), 0), 2)
    FROM check_balance WHERE busdate = as_busdate AND depart = as_depart AND state = 0 AND dif_amou <> 0;
  INSERT INTO cur_stock (corpid, organ, depart, code, provider, busdate, amount, sum_cost, sum_price)
    SELECT as_corpid, organ, depart, code, provider, busdate, dif_amou, dif_cost, ROUND(dif_amou * IFNULL((SELECT price FROM commodity WHERE commodity.code = check_balance.code), 0), 2)
    FROM check_balance WHERE busdate = as_busdate AND depart = as_depart AND state = 0 AND dif_amou <> 0;
  UPDATE check_balance SET state = 1 WHERE busdate = as_busdate AND depart = as_depart;
  REPLACE INTO check_stock_all (corpid, busdate, organ, depart, code, provider, degree, stock_amou, check_amou, acc_amou, dif_amou, stock_price, stock_sum)
    SELECT s.corpid, s.busdate, IFNULL(d.organ, s.organ), s.depart, s.code, s.provider, s.degree, s.stock_amou, s.check_amou, s.acc_amou, s.dif_amou, s.stock_price, s.stock_sum
    FROM check_stock_cur s LEFT JOIN sys_depart d ON d.code = s.depart WHERE s.busdate = as_busdate AND s.depart = as_depart;
  REPLACE INTO depart_check (busdate, organ, depart, code, stock_amount, check_amount, costprice, price)
    SELECT s.busdate, IFNULL(d.organ, s.organ), s.depart, s.code, s.stock_amou, s.check_amou, s.costprice, s.price
    FROM check_stock_cur s LEFT JOIN sys_depart d ON d.code = s.depart WHERE s.busdate = as_busdate AND s.depart = as_depart;
  DELETE FROM check_stock_cur WHERE busdate = as_busdate AND depart = as_depart;
END //
DELIMITER ;
