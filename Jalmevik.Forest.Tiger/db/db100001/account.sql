-- 商品进销存流水: 每张记帐单据每个商品一行 (resume 为业务类型)
CREATE TABLE account (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  resume varchar(20) NOT NULL DEFAULT '',
  billid varchar(20) NOT NULL DEFAULT '',
  acceptid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  sort varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  client varchar(20) NOT NULL DEFAULT '',
  jyfs varchar(8) NOT NULL DEFAULT '',
  acctype varchar(8) NOT NULL DEFAULT '',
  tax decimal(6,2) NOT NULL DEFAULT 0,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  price_statu varchar(8) NOT NULL DEFAULT '',
  cost_statu varchar(8) NOT NULL DEFAULT '',
  PRIMARY KEY (nd),
  KEY busdate (busdate, organ)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE account ADD COLUMN IF NOT EXISTS icdisc decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
