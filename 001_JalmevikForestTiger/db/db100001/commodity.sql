-- 商品
CREATE TABLE commodity (
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  main_barcode varchar(20) DEFAULT '',
  sort varchar(20) NOT NULL DEFAULT '',
  spec varchar(32) NOT NULL DEFAULT '',
  unit varchar(8) NOT NULL DEFAULT '',
  nature varchar(8) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  price decimal(12,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
