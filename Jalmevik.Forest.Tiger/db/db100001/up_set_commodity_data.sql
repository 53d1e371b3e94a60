-- 销售信息统计 (销售登帐后、重算日均销售): 门店 (organ 或 organ_code 为 as_organ) 各部门经营的商品 (销售数据) 在统计期间 (为空时近 30 天) 的销售数量、成本、金额与日均销量,
-- 以及最近一次进货的数量和日期、最近销售日期, 重写商品进销数据汇总 commodity_data (订货建议与库存上下限读)
DROP PROCEDURE IF EXISTS up_set_commodity_data;
DELIMITER //
CREATE PROCEDURE up_set_commodity_data(IN as_corpid varchar(20), IN as_organ varchar(20), IN as_type varchar(20), IN ad_startdate date, IN ad_enddate date)
BEGIN
  DECLARE ld_end date DEFAULT IFNULL(ad_enddate, CURDATE());
  DECLARE ld_start date DEFAULT IFNULL(ad_startdate, IFNULL(ad_enddate, CURDATE()) - INTERVAL 29 DAY);
  DELETE FROM commodity_data WHERE organ IN (SELECT organ FROM sys_depart WHERE organ = as_organ OR organ_code = as_organ);
  INSERT INTO commodity_data (organ, depart, code, startdate, enddate, amount, sum_cost, sum_price, day_sale, last_jamou, date_jh, date_xs)
    SELECT g.organ, g.depart, g.code, ld_start, ld_end, IFNULL(s.amount, 0), IFNULL(s.sum_cost, 0), IFNULL(s.sum_price, 0), ROUND(IFNULL(s.amount, 0) / (DATEDIFF(ld_end, ld_start) + 1), 3),
      IFNULL((SELECT a.amount FROM account a WHERE a.depart = g.depart AND a.code = g.code AND a.resume = '进货' ORDER BY a.busdate DESC, a.nd DESC LIMIT 1), 0),
      (SELECT MAX(a.busdate) FROM account a WHERE a.depart = g.depart AND a.code = g.code AND a.resume = '进货'),
      (SELECT MAX(a.busdate) FROM account a WHERE a.depart = g.depart AND a.code = g.code AND a.resume IN ('销售', '销售退货'))
    FROM (SELECT DISTINCT d.organ, sd.depart, sd.code FROM sell_data sd INNER JOIN sys_depart d ON d.code = sd.depart WHERE d.organ = as_organ OR d.organ_code = as_organ) g
      LEFT JOIN (SELECT depart, code, SUM(amount) AS amount, SUM(sum_cost) AS sum_cost, SUM(sum_price) AS sum_price FROM account
        WHERE resume IN ('销售', '销售退货') AND busdate >= ld_start AND busdate <= ld_end GROUP BY depart, code) s ON s.depart = g.depart AND s.code = g.code;
END //
DELIMITER ;
