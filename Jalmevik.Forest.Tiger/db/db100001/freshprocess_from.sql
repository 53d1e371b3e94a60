DROP TABLE IF EXISTS freshprocess_from;
-- 加工转换单来源商品 (原料出库, 按批次)
CREATE TABLE freshprocess_from (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  acceptid varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  date_1 decimal(14,4) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code, acceptid)
) DEFAULT CHARSET=utf8mb4;
