-- 销售流水备份: 登帐后移出当日流水的历史小票 (列同 sell_waste_day)
CREATE TABLE sell_waste_bak (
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
  sellmoney decimal(14,2) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  selltype int NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
