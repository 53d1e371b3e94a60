-- 商品销售数量 (w_commodity_xssl) 与商品销售对比 (w_commodity_xsdb): 窗口不带参数调用, 统计本月 (对比为本月与上月同期) 各商品的销售 (account 销售/销售退货):
-- 数量、成本、金额、毛利与毛利率 (对比另有上月同期的数量、金额与金额增长率)
DROP PROCEDURE IF EXISTS up_repo_commodity_xssl;
DROP PROCEDURE IF EXISTS up_repo_commodity_xsdb;
DELIMITER //
CREATE PROCEDURE up_repo_commodity_xssl()
BEGIN
  SELECT a.code, c.name, c.spec, c.unit, SUM(a.amount) AS amount, SUM(a.sum_cost) AS sum_cost, SUM(a.sum_price) AS sum_price, SUM(a.sum_price - a.sum_cost) AS sum_ml,
      IF(SUM(a.sum_price) = 0, 0, ROUND(SUM(a.sum_price - a.sum_cost) * 100 / SUM(a.sum_price), 2)) AS mlv
    FROM account a INNER JOIN commodity c ON c.code = a.code
    WHERE a.resume IN ('销售', '销售退货') AND a.busdate >= DATE_FORMAT(CURDATE(), '%Y-%m-01') AND a.busdate <= CURDATE()
    GROUP BY a.code, c.name, c.spec, c.unit ORDER BY sum_price DESC, a.code;
END //
CREATE PROCEDURE up_repo_commodity_xsdb()
BEGIN
  DECLARE ld_start date DEFAULT DATE_FORMAT(CURDATE(), '%Y-%m-01');
  SELECT a.code, c.name, c.spec, c.unit,
      SUM(IF(a.busdate >= ld_start, a.amount, 0)) AS amount, SUM(IF(a.busdate >= ld_start, a.sum_cost, 0)) AS sum_cost, SUM(IF(a.busdate >= ld_start, a.sum_price, 0)) AS sum_price,
      SUM(IF(a.busdate >= ld_start, a.sum_price - a.sum_cost, 0)) AS sum_ml,
      IF(SUM(IF(a.busdate >= ld_start, a.sum_price, 0)) = 0, 0, ROUND(SUM(IF(a.busdate >= ld_start, a.sum_price - a.sum_cost, 0)) * 100 / SUM(IF(a.busdate >= ld_start, a.sum_price, 0)), 2)) AS mlv,
      SUM(IF(a.busdate < ld_start, a.amount, 0)) AS amount_db, SUM(IF(a.busdate < ld_start, a.sum_price, 0)) AS sum_price_db,
      IF(SUM(IF(a.busdate < ld_start, a.sum_price, 0)) = 0, 0, ROUND((SUM(IF(a.busdate >= ld_start, a.sum_price, 0)) - SUM(IF(a.busdate < ld_start, a.sum_price, 0))) * 100 / SUM(IF(a.busdate < ld_start, a.sum_price, 0)), 2)) AS rate
    FROM account a INNER JOIN commodity c ON c.code = a.code
    WHERE a.resume IN ('销售', '销售退货') AND (a.busdate >= ld_start AND a.busdate <= CURDATE() OR a.busdate >= ld_start - INTERVAL 1 MONTH AND a.busdate <= CURDATE() - INTERVAL 1 MONTH)
    GROUP BY a.code, c.name, c.spec, c.unit ORDER BY sum_price DESC, a.code;
END //
DELIMITER ;
