-- 进行中的盘点: 每次盘点 (日期、部门) 每个商品一行, 帐面数、实盘数与差异; degree<0 的行待腾挪核实
DROP TABLE IF EXISTS check_stock_cur;
CREATE TABLE check_stock_cur (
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
ALTER TABLE check_stock_cur ADD COLUMN IF NOT EXISTS costprice decimal(14,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS price decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
-- 商品取消盘点时的标记 (盘点复核 w_repo_check_commodity 按 kd 标记)
ALTER TABLE check_stock_cur ADD COLUMN IF NOT EXISTS state int NOT NULL DEFAULT 0;
