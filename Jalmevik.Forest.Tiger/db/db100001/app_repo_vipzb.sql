-- 会员占比图: 日期段内按日/周/月汇总的会员 (x) 与散客 (y) 销售额、毛利和来客数 (当日与已登帐流水)
DELIMITER //
CREATE PROCEDURE app_repo_vipzb(IN ad_start varchar(30), IN ad_end varchar(30), IN as_organ varchar(20), IN as_item varchar(8), IN as_operator varchar(20))
BEGIN
  SELECT p.period, SUM(IF(p.vip, p.sum_sell, 0)) AS sell_x, SUM(IF(p.vip, 0, p.sum_sell)) AS sell_y, SUM(IF(p.vip, p.ml, 0)) AS ml_x, SUM(IF(p.vip, 0, p.ml)) AS ml_y,
      COUNT(DISTINCT IF(p.vip, p.rec, NULL)) AS kds_x, COUNT(DISTINCT IF(p.vip, NULL, p.rec)) AS kds_y
    FROM (SELECT (CASE as_item WHEN '周' THEN DATE_FORMAT(s.selldate, '%x-%v') WHEN '月' THEN DATE_FORMAT(s.selldate, '%Y-%m') ELSE DATE_FORMAT(s.selldate, '%Y-%m-%d') END) AS period,
          IFNULL(s.cardid, '') <> '' AS vip, s.sum_sell, s.sum_sell - s.amount * IFNULL(c.costprice, 0) AS ml, CONCAT(s.posid, '/', s.receipt) AS rec
        FROM (SELECT selldate, posid, receipt, type, depart, code, amount, sum_sell, cardid FROM sell_waste_day
              UNION ALL SELECT selldate, posid, receipt, type, depart, code, amount, sum_sell, cardid FROM sell_waste_all) s
          JOIN sys_depart d ON d.code = s.depart LEFT JOIN commodity c ON c.code = s.code
        WHERE s.selldate >= DATE(ad_start) AND s.selldate < DATE_ADD(DATE(ad_end), INTERVAL 1 DAY) AND d.organ LIKE as_organ
          AND s.type IN ('单品销售', '退货', '更正', '磨损折扣')) p
    GROUP BY p.period ORDER BY p.period;
END //
DELIMITER ;
