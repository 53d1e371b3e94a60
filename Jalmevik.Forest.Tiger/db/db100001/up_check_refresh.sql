-- 盘点结存刷新: 一次未入帐盘点 (日期、部门) 中类别合 as_sort 的商品, 帐面数取当前库存, 重算盈亏数
DELIMITER //
CREATE PROCEDURE up_check_refresh(IN as_corpid varchar(20), IN as_busdate date, IN as_sort varchar(20), IN as_depart varchar(20), IN as_operator varchar(20))
BEGIN
  UPDATE check_balance b INNER JOIN commodity c ON c.code = b.code
    SET b.stock_amou = IFNULL((SELECT SUM(s.amount) FROM cur_stock s WHERE s.depart = b.depart AND s.code = b.code), 0),
        b.dif_amou = b.check_amou - IFNULL((SELECT SUM(s.amount) FROM cur_stock s WHERE s.depart = b.depart AND s.code = b.code), 0)
    WHERE b.busdate = as_busdate AND b.depart = as_depart AND b.state = 0 AND c.sort LIKE as_sort;
END //
DELIMITER ;
