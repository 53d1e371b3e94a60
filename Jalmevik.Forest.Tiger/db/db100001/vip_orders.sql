-- 会员线上订单: billid 为订单号, proresult 为支付平台的返回
CREATE TABLE vip_orders (
  billid varchar(64) NOT NULL,
  busdate datetime DEFAULT NULL,
  payment varchar(20) NOT NULL DEFAULT '',
  status int NOT NULL DEFAULT 0,
  proresult text,
  PRIMARY KEY (billid)
) DEFAULT CHARSET=utf8mb4;
