-- 票据明细 (每张票据的商品行)
CREATE TABLE billdata_chi (
  id varchar(20) NOT NULL,
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  acceptid varchar(20) NOT NULL DEFAULT '',
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, nd),
  KEY nd (nd)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS makedate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS validate date DEFAULT NULL;
