-- ABC分类数据刷新 (w_repo_abc): 门店 (为空时全部) 期间内 (日期为空时近 90 天) 各部门商品的销售 (account 销售/销售退货) 重写商品ABC分类;
-- 每部门内按销售额、毛利、销量从高到低累计, 前面商品累计不到 70% 的为 A 类, 不到 90% 的为 B 类, 其余为 C 类; 销量类写入库存 (畅销商品报表读)
DROP PROCEDURE IF EXISTS up_commodity_setabc;
DELIMITER //
CREATE PROCEDURE up_commodity_setabc(IN as_corpid varchar(20), IN as_organ varchar(20), IN ad_startdate date, IN ad_enddate date)
BEGIN
  DECLARE ld_start date DEFAULT IFNULL(ad_startdate, CURDATE() - INTERVAL 90 DAY);
  DECLARE ld_end date DEFAULT IFNULL(ad_enddate, CURDATE());
  DELETE FROM commodity_abc WHERE IFNULL(as_organ, '') = '' OR organ = as_organ;
  INSERT INTO commodity_abc (organ, depart, code, amount, sum_price, profit)
    SELECT a.organ, a.depart, a.code, SUM(a.amount), SUM(a.sum_price), SUM(a.sum_price - a.sum_cost) FROM account a
    WHERE a.resume IN ('销售', '销售退货') AND a.busdate >= ld_start AND a.busdate <= ld_end AND (IFNULL(as_organ, '') = '' OR a.organ = as_organ)
    GROUP BY a.organ, a.depart, a.code;
  UPDATE commodity_abc c INNER JOIN (SELECT organ, depart, code,
        (SUM(sum_price) OVER (PARTITION BY organ, depart ORDER BY sum_price DESC, code) - sum_price) / NULLIF(SUM(sum_price) OVER (PARTITION BY organ, depart), 0) AS r_price,
        (SUM(profit) OVER (PARTITION BY organ, depart ORDER BY profit DESC, code) - profit) / NULLIF(SUM(profit) OVER (PARTITION BY organ, depart), 0) AS r_profit,
        (SUM(amount) OVER (PARTITION BY organ, depart ORDER BY amount DESC, code) - amount) / NULLIF(SUM(amount) OVER (PARTITION BY organ, depart), 0) AS r_amount
      FROM commodity_abc WHERE IFNULL(as_organ, '') = '' OR organ = as_organ) r ON r.organ = c.organ AND r.depart = c.depart AND r.code = c.code
    SET c.saleabc = CASE WHEN IFNULL(r.r_price, 0) < 0.7 THEN 'A' WHEN r.r_price < 0.9 THEN 'B' ELSE 'C' END,
        c.profitabc = CASE WHEN IFNULL(r.r_profit, 0) < 0.7 THEN 'A' WHEN r.r_profit < 0.9 THEN 'B' ELSE 'C' END,
        c.amountabc = CASE WHEN IFNULL(r.r_amount, 0) < 0.7 THEN 'A' WHEN r.r_amount < 0.9 THEN 'B' ELSE 'C' END;
  UPDATE cur_stock s LEFT JOIN commodity_abc c ON c.organ = s.organ AND c.depart = s.depart AND c.code = s.code
    SET s.amountabc = IFNULL(c.amountabc, '') WHERE IFNULL(as_organ, '') = '' OR s.organ = as_organ;
END //
DELIMITER ;
