-- 报表过程: 品牌销售趋势 (每月每品牌销售额), 客单分析 (每张小票按日期、门店、时段、收银机、收银员、消费等级汇总); 参数为查询条件 dw_acc_sell_query 的列
DROP PROCEDURE IF EXISTS up_r_make_sale_trend;
DROP PROCEDURE IF EXISTS up_repo_account_shop;
DELIMITER //
CREATE PROCEDURE up_r_make_sale_trend(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20))
BEGIN
  SELECT DATE_FORMAT(a.busdate, '%Y-%m') AS month, m.mark, '销售金额' AS item, SUM(a.sum_price) AS sum_sell
  FROM account a JOIN commodity m ON m.code = a.code
  WHERE a.resume IN ('销售', '销售退货') AND a.busdate >= IFNULL(as_startdate, '2000-01-01') AND a.busdate <= IFNULL(as_enddate, '2099-12-31')
    AND a.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND a.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
    AND a.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND a.code LIKE CONCAT(IFNULL(as_code, ''), '%')
  GROUP BY 1, 2 ORDER BY 1, 2;
END //
CREATE PROCEDURE up_repo_account_shop(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20))
BEGIN
  SELECT r.busdate, r.organ, r.hour, r.posid, r.receid, FLOOR(r.total / 50) * 50 AS startnum, FLOOR(r.total / 50) * 50 + 50 AS endnum,
    COUNT(*) AS nums, SUM(r.amount) AS amount, SUM(r.total) AS sum_sell
  FROM (SELECT DATE_FORMAT(MIN(w.selldate), '%Y-%m-%d') AS busdate, MIN(d.organ) AS organ, LPAD(HOUR(MIN(w.selldate)), 2, '0') AS hour, w.posid, MIN(w.receid) AS receid,
      SUM(w.amount) AS amount, SUM(w.sum_sell) AS total
    FROM sell_waste_all w JOIN sys_depart d ON d.code = w.depart JOIN commodity m ON m.code = w.code
    WHERE w.type IN ('单品销售', '退货', '更正', '赠送') AND w.selldate >= IFNULL(as_startdate, '2000-01-01') AND w.selldate < DATE_ADD(IFNULL(as_enddate, '2099-12-31'), INTERVAL 1 DAY)
      AND d.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND w.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
      AND m.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND w.code LIKE CONCAT(IFNULL(as_code, ''), '%')
    GROUP BY w.posid, w.receipt) r
  GROUP BY 1, 2, 3, 4, 5, 6, 7 ORDER BY 1, 2, 3, 4, 5, 6;
END //
DELIMITER ;
