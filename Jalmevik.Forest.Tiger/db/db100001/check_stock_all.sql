-- 盘点库存历史: 每次盘点 (busdate) 审核后从 check_stock_cur 移来的帐面、实盘和差异
DROP TABLE IF EXISTS check_stock_all;
CREATE TABLE check_stock_all (
  corpid varchar(20) NOT NULL DEFAULT '',
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL DEFAULT '',
  degree int NOT NULL DEFAULT 0,
  stock_amou decimal(14,3) NOT NULL DEFAULT 0,
  check_amou decimal(14,3) NOT NULL DEFAULT 0,
  acc_amou decimal(14,3) NOT NULL DEFAULT 0,
  dif_amou decimal(14,3) NOT NULL DEFAULT 0,
  stock_price decimal(14,4) NOT NULL DEFAULT 0,
  stock_sum decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (busdate, depart, code)
) DEFAULT CHARSET=utf8mb4;
