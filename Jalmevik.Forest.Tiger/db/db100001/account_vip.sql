-- 储值卡流水: 充值 (sum_supply 实收, sum_give 赠送) 与存零
CREATE TABLE account_vip (
  nd int NOT NULL AUTO_INCREMENT,
  busdate date DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  receipt varchar(20) NOT NULL DEFAULT '',
  type varchar(8) NOT NULL DEFAULT '',
  cardid varchar(32) NOT NULL DEFAULT '',
  card_face varchar(32) NOT NULL DEFAULT '',
  sum_supply decimal(14,2) NOT NULL DEFAULT 0,
  sum_give decimal(14,2) NOT NULL DEFAULT 0,
  payment varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
