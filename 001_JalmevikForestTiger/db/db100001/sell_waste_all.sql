-- 已登帐的销售流水 (从 sell_waste_day 移来)
CREATE TABLE sell_waste_all (
  nd int NOT NULL AUTO_INCREMENT,
  selldate datetime NOT NULL,
  selltime datetime DEFAULT NULL,
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  receipt varchar(20) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  payment varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
