-- 销售积分流水 (按小票商品)
CREATE TABLE account_integral_comm (
  nd int NOT NULL AUTO_INCREMENT,
  busdate date DEFAULT NULL,
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  receipt varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  cardid varchar(32) NOT NULL DEFAULT '',
  card_face varchar(32) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  integral decimal(12,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
