-- 门店部门商品库存 (当前库存按部门、商品汇总)
CREATE OR REPLACE VIEW shop_stock AS
  SELECT organ, depart, code, SUM(amount) AS amount, SUM(sum_cost) AS sum_cost, SUM(sum_price) AS sum_price FROM cur_stock GROUP BY organ, depart, code;
