-- 辅助订货建议: 期间内各门店部门商品的销量与现库存, 建议订货量 = 销量 - 库存 (不小于 0); 门店、部门、供应商、类别、商品按前缀或 % 过滤; 后四个参数 (加载方式、数据来源) 只有缓存数据一种读法; 列依表格 dw_repo_fzdh 的次序
DROP PROCEDURE IF EXISTS up_repo_fzdh;
DELIMITER //
CREATE PROCEDURE up_repo_fzdh(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_sort varchar(20), IN as_code varchar(20),
  IN as_load varchar(20), IN as_type varchar(20), IN as_source varchar(20), IN as_cache varchar(8))
BEGIN
  SELECT t.code, t.name, NULL AS spec, t.unit, t.conversion, t.minsend, t.coefficient, t.costprice, t.price, NULL AS sort, t.provider, t.barcode, NULL AS startdate, NULL AS style, NULL AS amount, NULL AS sum_price, NULL AS sum_profit,
    NULL AS amou_ave, t.amou_stock, NULL AS day_zzts, NULL AS day_sale, NULL AS amou_onway, GREATEST(t.amou_sell - t.amou_stock, 0) AS amou_order, NULL AS date_xs, NULL AS day_kxs, NULL AS date_jh, NULL AS amou_last,
    NULL AS send_type, NULL AS cost_statu, NULL AS price_statu, t.depart, NULL AS organ_code, '' AS contractid, GREATEST(t.amou_sell - t.amou_stock, 0) / t.conversion AS pack_amount, NULL AS store, NULL AS amou_store,
    NULL AS store_onway, NULL AS amou_move, NULL AS cost_store, NULL AS safeday, NULL AS leadtime, NULL AS period, NULL AS max_stock, NULL AS min_stock, t.nature, t.organ, NULL AS recdate, NULL AS abc, t.amou_sell
  FROM (SELECT s.organ, s.depart, c.code, c.main_barcode AS barcode, c.name, c.unit, c.nature, c.provider, IF(c.conversion > 0, c.conversion, 1) AS conversion, c.minsend, MAX(s.coefficient) AS coefficient, c.costprice, c.price,
      IFNULL((SELECT SUM(k.amount) FROM cur_stock k WHERE k.code = c.code AND k.depart = s.depart), 0) AS amou_stock, SUM(s.amount) AS amou_sell
    FROM sell_data s INNER JOIN commodity c ON c.code = s.code
    WHERE s.busdate BETWEEN as_startdate AND as_enddate AND s.organ LIKE CONCAT(as_organ, '%') AND s.depart LIKE CONCAT(as_depart, '%')
      AND c.provider LIKE CONCAT(as_provider, '%') AND c.sort LIKE CONCAT(as_sort, '%') AND c.code LIKE CONCAT(as_code, '%')
    GROUP BY s.organ, s.depart, c.code) t
  ORDER BY t.organ, t.depart, t.code;
END //
DELIMITER ;
