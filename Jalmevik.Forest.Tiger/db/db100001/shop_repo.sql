-- 门店日报: 每天每店各统计口径 (type: 门店/部门/类别/供应商, depart 为该口径的编码) 的来客数 cover 和销售额
DROP TABLE IF EXISTS shop_repo;
CREATE TABLE shop_repo (
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '门店',
  depart varchar(20) NOT NULL DEFAULT '',
  cover int NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (busdate, organ, type, depart)
) DEFAULT CHARSET=utf8mb4;
-- 门店日报的销售金额
ALTER TABLE shop_repo ADD COLUMN IF NOT EXISTS sum_price decimal(14,2) NOT NULL DEFAULT 0;
