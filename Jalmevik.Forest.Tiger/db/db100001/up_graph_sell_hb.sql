-- 销售环比: 最近 as_nums 个日/周/月 (as_type) 的销售额 (商品行, 不计付款行), hb 为比上一期增长的百分比; as_organ/as_depart 为空时不限门店 (部门所属门店)/部门
DROP PROCEDURE IF EXISTS up_graph_sell_hb;
DELIMITER //
CREATE PROCEDURE up_graph_sell_hb(IN as_type varchar(8), IN as_nums int, IN as_organ varchar(20), IN as_depart varchar(20))
BEGIN
  WITH RECURSIVE seq(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM seq WHERE n < as_nums),
  p AS (SELECT n, CASE as_type WHEN '日' THEN CURDATE() - INTERVAL n DAY
                               WHEN '周' THEN CURDATE() - INTERVAL WEEKDAY(CURDATE()) DAY - INTERVAL n WEEK
                               ELSE CAST(DATE_FORMAT(CURDATE(), '%Y-%m-01') AS date) - INTERVAL n MONTH END AS d1 FROM seq),
  q AS (SELECT n, d1, CASE as_type WHEN '日' THEN d1 + INTERVAL 1 DAY WHEN '周' THEN d1 + INTERVAL 1 WEEK ELSE d1 + INTERVAL 1 MONTH END AS d2 FROM p),
  s AS (SELECT n, d1, (SELECT IFNULL(SUM(sum_sell), 0) FROM sell_waste_all WHERE selldate >= q.d1 AND selldate < q.d2 AND type IN ('单品销售', '退货', '更正')
                      AND (IFNULL(as_organ, '') = '' OR depart IN (SELECT code FROM sys_depart WHERE organ = as_organ)) AND (IFNULL(as_depart, '') = '' OR depart = as_depart))
                    + (SELECT IFNULL(SUM(sum_sell), 0) FROM sell_waste_day WHERE selldate >= q.d1 AND selldate < q.d2 AND type IN ('单品销售', '退货', '更正')
                      AND (IFNULL(as_organ, '') = '' OR depart IN (SELECT code FROM sys_depart WHERE organ = as_organ)) AND (IFNULL(as_depart, '') = '' OR depart = as_depart)) AS sum_sell FROM q)
  SELECT DATE_FORMAT(a.d1, '%Y-%m-%d') AS period, a.sum_sell, IFNULL(b.sum_sell, 0) AS sum_last,
         CASE WHEN IFNULL(b.sum_sell, 0) = 0 THEN 0 ELSE ROUND((a.sum_sell - b.sum_sell) * 100 / b.sum_sell, 2) END AS hb
    FROM s a LEFT JOIN s b ON b.n = a.n + 1 WHERE a.n < as_nums ORDER BY a.n DESC;
END //
DELIMITER ;
