DROP TABLE IF EXISTS freshprocess_to;
-- 加工转换单成品 (产成品入库)
CREATE TABLE freshprocess_to (
  id varchar(20) NOT NULL,
  nd decimal(12,2) NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  tick bigint NOT NULL DEFAULT 0,
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, kd)
) DEFAULT CHARSET=utf8mb4;
