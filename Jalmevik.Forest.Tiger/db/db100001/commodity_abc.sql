-- 商品ABC分类 (数据刷新时由 up_commodity_setabc 生成): 每店每部门商品按销售额、毛利、销量的ABC类
DROP TABLE IF EXISTS commodity_abc;
CREATE TABLE commodity_abc (
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  profit decimal(14,2) NOT NULL DEFAULT 0,
  saleabc char(1) NOT NULL DEFAULT '',
  profitabc char(1) NOT NULL DEFAULT '',
  amountabc char(1) NOT NULL DEFAULT '',
  PRIMARY KEY (organ, depart, code)
) DEFAULT CHARSET=utf8mb4;
