-- 部门盘点: 每次盘点 (busdate) 每个部门商品的帐面数和实盘数
DROP TABLE IF EXISTS depart_check;
CREATE TABLE depart_check (
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  stock_amount decimal(14,3) NOT NULL DEFAULT 0,
  check_amount decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (busdate, depart, code)
) DEFAULT CHARSET=utf8mb4;
