-- 盘盈成本处理: 一次盘点 (日期、部门) 的盘盈商品按所选方法定进价 (1 最近进货进价, 2 商品资料进价, 3 库存平均成本; 取不到时用商品资料进价), 重算盈亏成本
DELIMITER //
CREATE PROCEDURE up_check_proc(IN as_busdate date, IN as_depart varchar(20), IN as_method varchar(8))
BEGIN
  UPDATE check_balance b INNER JOIN commodity c ON c.code = b.code
    SET b.costprice = IFNULL(CASE as_method
        WHEN '1' THEN (SELECT a.sum_cost / a.amount FROM account a WHERE a.code = b.code AND a.depart = b.depart AND a.resume = '进货' AND a.amount <> 0 AND a.busdate <= b.busdate ORDER BY a.busdate DESC, a.nd DESC LIMIT 1)
        WHEN '3' THEN (SELECT SUM(s.sum_cost) / SUM(s.amount) FROM cur_stock s WHERE s.code = b.code AND s.depart = b.depart HAVING SUM(s.amount) <> 0)
        END, c.costprice)
    WHERE b.busdate = as_busdate AND b.depart = as_depart AND b.state = 0 AND b.dif_amou > 0;
  UPDATE check_balance SET dif_cost = ROUND(dif_amou * costprice, 2) WHERE busdate = as_busdate AND depart = as_depart AND state = 0;
END //
DELIMITER ;
