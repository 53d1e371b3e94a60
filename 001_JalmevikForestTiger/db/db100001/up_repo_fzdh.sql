-- 辅助订货建议: 期间内各门店部门商品的销量与现库存, 建议订货量 = 销量 - 库存 (不小于 0); 门店、部门、供应商、类别、商品按前缀或 % 过滤; 后四个参数 (加载方式、数据来源) 只有缓存数据一种读法
DROP PROCEDURE IF EXISTS up_repo_fzdh;
DELIMITER //
CREATE PROCEDURE up_repo_fzdh(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_sort varchar(20), IN as_code varchar(20),
  IN as_load varchar(20), IN as_type varchar(20), IN as_source varchar(20), IN as_cache varchar(8))
BEGIN
  SELECT t.*, GREATEST(t.amou_sell - t.amou_stock, 0) AS amou_order, GREATEST(t.amou_sell - t.amou_stock, 0) / t.conversion AS pack_amount, '' AS contractid
  FROM (SELECT s.organ, s.depart, c.code, c.main_barcode AS barcode, c.name, c.unit, c.nature, c.provider, IF(c.conversion > 0, c.conversion, 1) AS conversion, c.minsend, MAX(s.coefficient) AS coefficient, c.costprice, c.price,
      IFNULL((SELECT SUM(k.amount) FROM cur_stock k WHERE k.code = c.code AND k.depart = s.depart), 0) AS amou_stock, SUM(s.amount) AS amou_sell
    FROM sell_data s INNER JOIN commodity c ON c.code = s.code
    WHERE s.busdate BETWEEN as_startdate AND as_enddate AND s.organ LIKE CONCAT(as_organ, '%') AND s.depart LIKE CONCAT(as_depart, '%')
      AND c.provider LIKE CONCAT(as_provider, '%') AND c.sort LIKE CONCAT(as_sort, '%') AND c.code LIKE CONCAT(as_code, '%')
    GROUP BY s.organ, s.depart, c.code) t
  ORDER BY t.organ, t.depart, t.code;
END //
DELIMITER ;
