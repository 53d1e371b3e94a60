-- 销售登帐 (w_sell_acc / w_sell_verify): 某日某店 (部门清单 ',D1,D2,' 或 '%') 的收银流水先登退货 (up_sell_reced) 再登销售 (up_sell_acc): 商品行按部门记入销售数据、进销存流水 (销售/销售退货, 按进价记成本) 并减库存, 流水移入已登帐流水 sell_waste_all
DROP PROCEDURE IF EXISTS up_sell_reced;
DROP PROCEDURE IF EXISTS up_sell_acc;
DELIMITER //
CREATE PROCEDURE up_sell_reced(IN as_corpid varchar(20), IN ad_busdate date, IN as_organ varchar(20), IN as_departs varchar(2000))
BEGIN
  CALL up_sell_post(as_corpid, ad_busdate, as_organ, as_departs, '退货');
END //
CREATE PROCEDURE up_sell_acc(IN as_corpid varchar(20), IN ad_busdate date, IN as_organ varchar(20), IN as_departs varchar(2000))
BEGIN
  CALL up_sell_post(as_corpid, ad_busdate, as_organ, as_departs, '');
END //
DROP PROCEDURE IF EXISTS up_sell_post //
-- as_type '退货': only the return lines; '': every other line of the day (goods lines 单品销售/更正 go to the sales data)
CREATE PROCEDURE up_sell_post(IN as_corpid varchar(20), IN ad_busdate date, IN as_organ varchar(20), IN as_departs varchar(2000), IN as_type varchar(20))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS tmp_sell_post;
  CREATE TEMPORARY TABLE tmp_sell_post AS
    SELECT s.* FROM sell_waste_day s INNER JOIN sys_depart d ON d.code = s.depart
    WHERE s.selldate >= ad_busdate AND s.selldate < DATE_ADD(ad_busdate, INTERVAL 1 DAY) AND d.organ = as_organ
      AND (as_departs = '%' OR as_departs LIKE CONCAT('%,', s.depart, ',%')) AND IF(as_type = '', s.type <> '退货', s.type = as_type);
  CALL up_sell_book(as_corpid, ad_busdate, as_organ, CONCAT('XS', DATE_FORMAT(ad_busdate, '%Y%m%d')), '', '');
  INSERT INTO sell_waste_all (selldate, selltime, posid, receid, receipt, type, payment, depart, code, amount, sum_sell, kd, seller, selltype, barcode, cardid, card_face, region, discount, agio)
    SELECT selldate, selltime, posid, receid, receipt, type, payment, depart, code, amount, sum_sell, kd, seller, selltype, barcode, cardid, card_face, region, discount, agio FROM tmp_sell_post;
  DELETE s FROM sell_waste_day s INNER JOIN tmp_sell_post t ON t.nd = s.nd;
  DROP TEMPORARY TABLE tmp_sell_post;
END //
DROP PROCEDURE IF EXISTS up_sell_book //
-- 销售记帐 (登帐与销售单审核共用): 临时表 tmp_sell_post 的商品行 (单品销售/退货/更正) 按部门记入销售数据 (新一日的行带上该商品在部门已有行的系数与库存上下限)、进销存流水 (单号 as_billid, 商品类别, 客户 as_client; 摘要 as_resume, 为空时退货记销售退货、其余记销售, 不为空时如其他出库记为负数; 按进价记成本, 每行一个流水标识 kd) 并减库存
CREATE PROCEDURE up_sell_book(IN as_corpid varchar(20), IN ad_busdate date, IN as_organ varchar(20), IN as_billid varchar(20), IN as_client varchar(20), IN as_resume varchar(20))
BEGIN
  INSERT INTO sell_data (organ, depart, busdate, code, provider, amount, sellmoney, costprice, coefficient, min_stock, max_stock, mast_stock)
    SELECT as_organ, t.depart, ad_busdate, t.code, MAX(c.provider), SUM(t.amount), SUM(t.sum_sell), MAX(c.costprice), IFNULL(MAX(l.coefficient), 1), IFNULL(MAX(l.min_stock), 0), IFNULL(MAX(l.max_stock), 0), IFNULL(MAX(l.mast_stock), 0)
    FROM tmp_sell_post t INNER JOIN commodity c ON c.code = t.code
      LEFT JOIN (SELECT depart, code, MAX(coefficient) AS coefficient, MAX(min_stock) AS min_stock, MAX(max_stock) AS max_stock, MAX(mast_stock) AS mast_stock FROM sell_data WHERE organ = as_organ GROUP BY depart, code) l ON l.depart = t.depart AND l.code = t.code
    WHERE t.type IN ('单品销售', '退货', '更正') GROUP BY t.depart, t.code
    ON DUPLICATE KEY UPDATE amount = sell_data.amount + VALUES(amount), sellmoney = sell_data.sellmoney + VALUES(sellmoney), costprice = VALUES(costprice);
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, code, sort, provider, client, jyfs, price_statu, amount, sum_cost, sum_price, kd)
    SELECT as_corpid, ad_busdate, as_organ, t.depart, IF(as_resume <> '', as_resume, IF(t.type = '退货', '销售退货', '销售')), as_billid, t.code, MAX(c.sort), MAX(c.provider), as_client, IFNULL(MAX(p.jyfs), ''),
      t.price_statu, IF(as_resume = '', 1, -1) * SUM(t.amount), IF(as_resume = '', 1, -1) * ROUND(SUM(t.amount) * MAX(c.costprice), 2), IF(as_resume = '', 1, -1) * SUM(t.sum_sell), UUID()
    FROM tmp_sell_post t INNER JOIN commodity c ON c.code = t.code LEFT JOIN provider p ON p.code = c.provider
    WHERE t.type IN ('单品销售', '退货', '更正') GROUP BY t.depart, t.code, IF(t.type = '退货', '销售退货', '销售'), t.price_statu;
  INSERT INTO cur_stock (corpid, organ, depart, code, provider, busdate, amount, sum_cost, sum_price)
    SELECT as_corpid, as_organ, t.depart, t.code, MAX(c.provider), ad_busdate, -SUM(t.amount), -ROUND(SUM(t.amount) * MAX(c.costprice), 2), -SUM(t.sum_sell)
    FROM tmp_sell_post t INNER JOIN commodity c ON c.code = t.code
    WHERE t.type IN ('单品销售', '退货', '更正') GROUP BY t.depart, t.code;
END //
DELIMITER ;
