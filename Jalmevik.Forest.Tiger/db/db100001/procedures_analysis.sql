-- 报表过程 (库存与销售分析): 库存周转天数, 未销售/不动销商品, 时段类别销售, 毛利分析; 参数为查询条件的列, 未给的条件为 null
DROP PROCEDURE IF EXISTS up_repo_zzts;
DROP PROCEDURE IF EXISTS up_repo_spbdx;
DROP PROCEDURE IF EXISTS up_repo_sdsell_sortzb;
DROP PROCEDURE IF EXISTS up_repo_shopml;
DROP PROCEDURE IF EXISTS up_repo_shopml_comm;
DROP PROCEDURE IF EXISTS up_repo_stockfx;
DELIMITER //
-- 库存周转天数: 各门店部门商品在期间 (默认前三个月到昨天) 的销售, 现库存按期间日均销量可销的天数 (sale_days), 库存已无时的断档日期 (期间最后销售日)
CREATE PROCEDURE up_repo_zzts(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20))
BEGIN
  DECLARE ld_end date DEFAULT IFNULL(as_enddate, DATE_SUB(CURDATE(), INTERVAL 1 DAY));
  DECLARE ld_start date DEFAULT IFNULL(as_startdate, DATE_SUB(ld_end, INTERVAL 3 MONTH));
  SELECT t.code, c.name, c.spec, c.unit, t.amount, t.sum_cost, t.sum_price,
    IF(IFNULL(k.amount, 0) <= 0, t.lastdate, NULL) AS date_dd, t.depart, ld_end AS maxdate, ld_start AS mindate, t.organ,
    IF(IFNULL(k.amount, 0) > 0 AND t.amount > 0, ROUND(k.amount / (t.amount / (DATEDIFF(ld_end, ld_start) + 1))), 0) AS sale_days
  FROM (SELECT s.organ, s.depart, s.code, SUM(s.amount) AS amount, SUM(ROUND(s.amount * s.costprice, 2)) AS sum_cost, SUM(s.sellmoney) AS sum_price, MAX(s.busdate) AS lastdate
      FROM sell_data s JOIN commodity m ON m.code = s.code
      WHERE s.busdate BETWEEN ld_start AND ld_end AND s.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND s.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
        AND m.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND s.code LIKE CONCAT(IFNULL(as_code, ''), '%')
      GROUP BY s.organ, s.depart, s.code) t
    JOIN commodity c ON c.code = t.code
    LEFT JOIN (SELECT organ, depart, code, SUM(amount) AS amount FROM cur_stock GROUP BY organ, depart, code) k ON k.organ = t.organ AND k.depart = t.depart AND k.code = t.code
  ORDER BY t.code, t.organ, t.depart;
END //
-- 未销售/不动销商品: 有库存记录的商品中期间 (截止日默认今天, 起始日默认截止日前 as_days 天, 不动销默认 90 天) 没有销售的, 合计其现库存
CREATE PROCEDURE up_repo_spbdx(IN ai_days int, IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20))
BEGIN
  DECLARE ld_end date DEFAULT IFNULL(as_enddate, CURDATE());
  DECLARE ld_start date DEFAULT IFNULL(as_startdate, DATE_SUB(ld_end, INTERVAL IFNULL(ai_days, 90) - 1 DAY));
  SELECT c.code, c.name, c.spec, c.unit, SUM(k.amount) AS amount, SUM(k.sum_cost) AS sum_cost, ROUND(SUM(k.amount) * c.price, 2) AS sum_price, c.nature
  FROM cur_stock k JOIN commodity c ON c.code = k.code
  WHERE k.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND k.depart LIKE CONCAT(IFNULL(as_depart, ''), '%')
    AND c.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND k.code LIKE CONCAT(IFNULL(as_code, ''), '%')
    AND NOT EXISTS (SELECT 1 FROM sell_data s WHERE s.organ = k.organ AND s.depart = k.depart AND s.code = k.code AND s.busdate BETWEEN ld_start AND ld_end AND s.amount <> 0)
  GROUP BY c.code ORDER BY c.code;
END //
-- 时段类别销售: 期间内每天 as_starttime 到 as_endtime 的收银流水商品行, 按 as_type (部门, 厂商, 大类, 中类, 明细类, 商品) 合计; 成本按商品进价
CREATE PROCEDURE up_repo_sdsell_sortzb(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20),
  IN as_starttime varchar(8), IN as_endtime varchar(8), IN as_type varchar(20), IN as_mark varchar(20))
BEGIN
  DECLARE li_len int DEFAULT 0;
  IF as_type IN ('大类', '中类', '明细类') THEN
    SELECT IFNULL(MAX(g.len), 0) INTO li_len FROM (SELECT grade, MAX(LENGTH(code)) AS len, ROW_NUMBER() OVER (ORDER BY grade) AS n, COUNT(*) OVER () AS cnt FROM comm_sort GROUP BY grade) g
      WHERE g.n = CASE as_type WHEN '大类' THEN 1 WHEN '中类' THEN LEAST(2, g.cnt) ELSE g.cnt END;
  END IF;
  SELECT t.item AS sort,
    CASE as_type WHEN '部门' THEN (SELECT name FROM sys_depart WHERE code = t.item) WHEN '厂商' THEN (SELECT name FROM provider WHERE code = t.item)
      WHEN '商品' THEN (SELECT name FROM commodity WHERE code = t.item) ELSE (SELECT name FROM comm_sort WHERE code = t.item) END AS sort_name,
    SUM(t.amount) AS amount, SUM(t.sum_sell) AS sum_price, SUM(t.sum_cost) AS sum_cost, SUM(t.sum_sell) - SUM(t.sum_cost) AS profit
  FROM (SELECT CASE as_type WHEN '部门' THEN w.depart WHEN '厂商' THEN c.provider WHEN '商品' THEN w.code ELSE LEFT(c.sort, li_len) END AS item,
        w.amount, w.sum_sell, ROUND(w.amount * c.costprice, 2) AS sum_cost
      FROM (SELECT selldate, type, depart, code, amount, sum_sell FROM sell_waste_all UNION ALL SELECT selldate, type, depart, code, amount, sum_sell FROM sell_waste_day) w
        JOIN commodity c ON c.code = w.code JOIN sys_depart d ON d.code = w.depart
      WHERE w.type IN ('单品销售', '退货', '更正') AND w.selldate >= IFNULL(as_startdate, '2000-01-01') AND w.selldate < DATE_ADD(IFNULL(as_enddate, '2099-12-31'), INTERVAL 1 DAY)
        AND TIME_FORMAT(w.selldate, '%H:%i') BETWEEN IFNULL(NULLIF(as_starttime, ''), '00:00') AND IFNULL(NULLIF(as_endtime, ''), '23:59')
        AND d.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND w.depart LIKE CONCAT(IFNULL(as_depart, ''), '%') AND c.provider LIKE CONCAT(IFNULL(as_provider, ''), '%')
        AND w.code LIKE CONCAT(IFNULL(as_code, ''), '%') AND c.mark LIKE CONCAT(IFNULL(as_mark, ''), '%')) t
  GROUP BY t.item ORDER BY t.item;
END //
-- 毛利分析: 期间销售数据按 as_style (门店, 部门, 供应商, 类别 (大类), 商品; 其他按门店) 合计; organ 列是分组的编码, organ_name 其名称, provider 列同为分组编码 (双击查明细用)
CREATE PROCEDURE up_repo_shopml(IN as_style varchar(20), IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20),
  IN as_code varchar(20), IN as_sort varchar(20))
BEGIN
  DECLARE li_len int DEFAULT (SELECT IFNULL(MAX(LENGTH(code)), 0) FROM comm_sort WHERE grade = (SELECT MIN(grade) FROM comm_sort));
  SELECT t.item AS organ,
    CASE as_style WHEN '部门' THEN (SELECT name FROM sys_depart WHERE code = t.item) WHEN '供应商' THEN (SELECT name FROM provider WHERE code = t.item)
      WHEN '类别' THEN (SELECT name FROM comm_sort WHERE code = t.item) WHEN '商品' THEN (SELECT name FROM commodity WHERE code = t.item)
      ELSE (SELECT name FROM sys_organ WHERE code = t.item) END AS organ_name,
    SUM(t.amount) AS amount, SUM(t.sum_price) AS sum_price, SUM(t.sum_cost) AS sum_cost, SUM(t.sum_price) - SUM(t.sum_cost) AS profit,
    IF(as_style = '商品', t.item, '') AS code, IF(as_style = '商品', MAX(t.provider), t.item) AS provider
  FROM (SELECT CASE as_style WHEN '部门' THEN s.depart WHEN '供应商' THEN c.provider WHEN '类别' THEN LEFT(c.sort, li_len) WHEN '商品' THEN s.code ELSE s.organ END AS item,
        c.provider, s.amount, s.sellmoney AS sum_price, ROUND(s.amount * s.costprice, 2) AS sum_cost
      FROM sell_data s JOIN commodity c ON c.code = s.code
      WHERE s.busdate >= IFNULL(as_startdate, '2000-01-01') AND s.busdate <= IFNULL(as_enddate, '2099-12-31')
        AND s.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND s.depart LIKE CONCAT(IFNULL(as_depart, ''), '%') AND c.provider LIKE CONCAT(IFNULL(as_provider, ''), '%')
        AND s.code LIKE CONCAT(IFNULL(as_code, ''), '%') AND c.sort LIKE CONCAT(IFNULL(as_sort, ''), '%')) t
  GROUP BY t.item ORDER BY t.item;
END //
-- 商品毛利: 毛利分析按商品
CREATE PROCEDURE up_repo_shopml_comm(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_code varchar(20), IN as_sort varchar(20))
BEGIN
  CALL up_repo_shopml('商品', as_startdate, as_enddate, as_organ, as_depart, as_provider, as_code, as_sort);
END //
-- 库存综合分析: 各商品的现库存与期间销售、可销天数; as_type 滞销商品统计 (库存大于0的 C 类商品), 断档商品分析 (期间有销售而已无库存的), 畅销商品库存 (A 类商品, 空同此),
-- 必备商品库存分析 (常备商品), 销售库存分析 (有库存或期间有销售的全部商品)
CREATE PROCEDURE up_repo_stockfx(IN as_type varchar(20), IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_provider varchar(20))
BEGIN
  DECLARE ld_end date DEFAULT IFNULL(as_enddate, CURDATE());
  DECLARE ld_start date DEFAULT IFNULL(as_startdate, DATE_SUB(ld_end, INTERVAL 29 DAY));
  SELECT t.code, c.name, c.spec, c.unit, c.provider, SUM(t.amount) AS amount, SUM(t.sum_cost) AS sum_cost, SUM(t.sell_amount) AS sell_amount, SUM(t.sellmoney) AS sellmoney,
    ROUND(SUM(t.amount) / NULLIF(SUM(t.sell_amount) / (DATEDIFF(ld_end, ld_start) + 1), 0), 2) AS kxts
  FROM (SELECT organ, code, amount, sum_cost, 0 AS sell_amount, 0 AS sellmoney FROM cur_stock
      UNION ALL SELECT organ, code, 0, 0, amount, sellmoney FROM sell_data WHERE busdate BETWEEN ld_start AND ld_end) t
    JOIN commodity c ON c.code = t.code
  WHERE t.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND c.provider LIKE CONCAT(IFNULL(as_provider, ''), '%')
    AND (IFNULL(as_type, '') NOT IN ('', '滞销商品统计', '畅销商品库存')
      OR EXISTS (SELECT 1 FROM commodity_abc a WHERE a.code = t.code AND a.organ = t.organ AND a.amountabc = IF(as_type = '滞销商品统计', 'C', 'A')))
    AND (IFNULL(as_type, '') <> '必备商品库存分析' OR EXISTS (SELECT 1 FROM sell_data m WHERE m.code = t.code AND m.organ = t.organ AND m.mast_stock = 1))
  GROUP BY t.code
  HAVING (IFNULL(as_type, '') <> '滞销商品统计' OR SUM(t.amount) > 0) AND (IFNULL(as_type, '') <> '断档商品分析' OR SUM(t.sell_amount) <> 0 AND SUM(t.amount) <= 0)
  ORDER BY t.code;
END //
DELIMITER ;
