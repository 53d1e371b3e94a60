-- 报表过程: 品牌销售趋势 (每月每品牌销售额), 客单分析 (每张小票按日期、门店、时段、收银机、收银员、消费等级汇总), 消费档次 (小票按所给分级计数); 参数为查询条件的列; 销售计划设置单的审核与取消审核
DROP PROCEDURE IF EXISTS up_r_make_sale_trend;
DROP PROCEDURE IF EXISTS up_repo_account_shop;
DROP PROCEDURE IF EXISTS up_repo_kdjgrade;
DROP PROCEDURE IF EXISTS up_plansell_verify;
DROP PROCEDURE IF EXISTS up_plansell_rollback;
DELIMITER //
CREATE PROCEDURE up_r_make_sale_trend(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20), IN as_sort varchar(20))
BEGIN
  SELECT DATE_FORMAT(a.busdate, '%Y-%m') AS month, m.mark, '销售金额' AS item, SUM(a.sum_price) AS sum_sell
  FROM account a JOIN commodity m ON m.code = a.code
  WHERE a.resume IN ('销售', '销售退货') AND a.busdate >= IFNULL(as_startdate, '2000-01-01') AND a.busdate <= IFNULL(as_enddate, '2099-12-31')
    AND a.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND a.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
    AND a.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND a.code LIKE CONCAT(IFNULL(as_code, ''), '%') AND m.sort LIKE CONCAT(IFNULL(as_sort, ''), '%')
  GROUP BY 1, 2 ORDER BY 1, 2;
END //
CREATE PROCEDURE up_repo_account_shop(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20), IN as_sort varchar(20))
BEGIN
  SELECT r.busdate, r.organ, r.hour, r.posid, r.receid, FLOOR(r.total / 50) * 50 AS startnum, FLOOR(r.total / 50) * 50 + 50 AS endnum,
    COUNT(*) AS nums, SUM(r.amount) AS amount, SUM(r.total) AS sum_sell
  FROM (SELECT DATE_FORMAT(MIN(w.selldate), '%Y-%m-%d') AS busdate, MIN(d.organ) AS organ, LPAD(HOUR(MIN(w.selldate)), 2, '0') AS hour, w.posid, MIN(w.receid) AS receid,
      SUM(w.amount) AS amount, SUM(w.sum_sell) AS total
    FROM sell_waste_all w JOIN sys_depart d ON d.code = w.depart JOIN commodity m ON m.code = w.code
    WHERE w.type IN ('单品销售', '退货', '更正', '赠送') AND w.selldate >= IFNULL(as_startdate, '2000-01-01') AND w.selldate < DATE_ADD(IFNULL(as_enddate, '2099-12-31'), INTERVAL 1 DAY)
      AND d.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND w.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
      AND m.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND w.code LIKE CONCAT(IFNULL(as_code, ''), '%') AND m.sort LIKE CONCAT(IFNULL(as_sort, ''), '%')
    GROUP BY w.posid, w.receipt) r
  GROUP BY 1, 2, 3, 4, 5, 6, 7 ORDER BY 1, 2, 3, 4, 5, 6;
END //
-- as_grade: 分级界限, 逗号在过程串里已变成 #; 每两个相邻界限为一档 [下限, 上限)
CREATE PROCEDURE up_repo_kdjgrade(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_grade varchar(255), IN as_type varchar(20))
BEGIN
  SELECT IF(as_type = '汇总', NULL, t.busdate) AS busdate, CONCAT(CAST(g1.v AS DOUBLE), '-', CAST(g2.v AS DOUBLE)) AS grade, g1.v AS startnum, g2.v AS endnum,
    COUNT(*) AS coms, SUM(t.total) AS sum_sell, ROUND(SUM(t.total) / COUNT(*), 2) AS kdj
  FROM (SELECT DATE(MIN(w.selldate)) AS busdate, SUM(w.sum_sell) AS total
      FROM sell_waste_all w JOIN sys_depart d ON d.code = w.depart
      WHERE w.type IN ('单品销售', '退货', '更正', '赠送') AND w.selldate >= IFNULL(as_startdate, '2000-01-01') AND w.selldate < DATE_ADD(IFNULL(as_enddate, '2099-12-31'), INTERVAL 1 DAY)
        AND d.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND w.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
      GROUP BY w.posid, w.receipt) t
    JOIN JSON_TABLE(CONCAT('[', REPLACE(as_grade, '#', ','), ']'), '$[*]' COLUMNS (n FOR ORDINALITY, v decimal(14,2) PATH '$')) g1
    JOIN JSON_TABLE(CONCAT('[', REPLACE(as_grade, '#', ','), ']'), '$[*]' COLUMNS (n FOR ORDINALITY, v decimal(14,2) PATH '$')) g2 ON g2.n = g1.n + 1
  WHERE t.total >= g1.v AND t.total < g2.v
  GROUP BY 1, 2, 3, 4 ORDER BY 1, 3;
END //
-- 销售计划设置单审核: 有明细的未审核计划记审核人; 取消审核: 已有结束 (state=1) 的计划行时不能取消
CREATE PROCEDURE up_plansell_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM plan_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM plan_chi WHERE id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有计划明细,不能审核!';
  END IF;
  UPDATE plan_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_plansell_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM plan_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM plan_chi WHERE id = as_id AND state = 1) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '计划已有结束的任务,不能取消审核!';
  END IF;
  UPDATE plan_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
