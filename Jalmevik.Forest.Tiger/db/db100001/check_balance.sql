-- 盘点结存: 每次盘点每个商品的帐面数、实盘数、盈亏数与盈亏成本 (盘盈成本处理按所选方法定进价); state 1 为已入帐 (同一天同一部门可再次盘点, 各次一行)
DROP TABLE IF EXISTS check_balance;
CREATE TABLE check_balance (
  corpid varchar(20) NOT NULL DEFAULT '',
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL DEFAULT '',
  stock_amou decimal(14,3) NOT NULL DEFAULT 0,
  check_amou decimal(14,3) NOT NULL DEFAULT 0,
  dif_amou decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  dif_cost decimal(14,2) NOT NULL DEFAULT 0,
  state int NOT NULL DEFAULT 0,
  nd int NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (nd),
  KEY (busdate, depart, code)
) DEFAULT CHARSET=utf8mb4;
