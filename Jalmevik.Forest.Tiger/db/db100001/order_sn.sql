-- 在线支付订单 (对帐单下载或导入): order_sn 为本系统订单号, online_sn 为支付平台流水号
CREATE TABLE order_sn (
  order_sn varchar(64) NOT NULL,
  online_sn varchar(64) NOT NULL DEFAULT '',
  busdate datetime DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  receipt varchar(40) NOT NULL DEFAULT '',
  payment varchar(20) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  returngoods int NOT NULL DEFAULT 1,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  sum_paid decimal(14,2) NOT NULL DEFAULT 0,
  sum_fee decimal(14,2) NOT NULL DEFAULT 0,
  income decimal(14,2) NOT NULL DEFAULT 0,
  store_id varchar(40) NOT NULL DEFAULT '',
  paytime datetime DEFAULT NULL,
  status int NOT NULL DEFAULT 0,
  pay_type int NOT NULL DEFAULT 0,
  PRIMARY KEY (order_sn),
  KEY busdate (busdate)
) DEFAULT CHARSET=utf8mb4;
