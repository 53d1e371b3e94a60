-- 销售占比图: 日期段内按大类/部门/机构汇总的销售额、毛利和来客数 (当日与已登帐流水)
DELIMITER //
CREATE PROCEDURE app_repo_sell_cur(IN ad_start varchar(30), IN ad_end varchar(30), IN as_organ varchar(20), IN as_item varchar(8), IN as_operator varchar(20))
BEGIN
  SELECT (CASE as_item WHEN '部门' THEN MAX(d.name) WHEN '机构' THEN MAX(o.name) ELSE IFNULL(MAX(cs.name), '其它') END) AS item,
      SUM(s.sum_sell) AS sum_sell, SUM(s.sum_sell - s.amount * IFNULL(c.costprice, 0)) AS sum_ml, COUNT(DISTINCT s.posid, s.receipt) AS comer
    FROM (SELECT selldate, posid, receipt, type, depart, code, amount, sum_sell FROM sell_waste_day
          UNION ALL SELECT selldate, posid, receipt, type, depart, code, amount, sum_sell FROM sell_waste_all) s
      JOIN sys_depart d ON d.code = s.depart LEFT JOIN sys_organ o ON o.code = d.organ
      LEFT JOIN commodity c ON c.code = s.code LEFT JOIN comm_sort cs ON cs.code = LEFT(c.sort, 2)
    WHERE s.selldate >= DATE(ad_start) AND s.selldate < DATE_ADD(DATE(ad_end), INTERVAL 1 DAY) AND d.organ LIKE as_organ
      AND s.type IN ('单品销售', '退货', '更正', '磨损折扣')
    GROUP BY (CASE as_item WHEN '部门' THEN s.depart WHEN '机构' THEN d.organ ELSE LEFT(c.sort, 2) END)
    ORDER BY 2 DESC;
END //
DELIMITER ;
