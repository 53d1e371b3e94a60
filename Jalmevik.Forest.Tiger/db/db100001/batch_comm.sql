-- 批发配送加点: 按门店 (provider) 的商品或类别加价率, 批发配送单按它计批发价
DROP TABLE IF EXISTS batch_comm;
CREATE TABLE batch_comm (
  bill_type varchar(32) NOT NULL,
  type varchar(20) NOT NULL,
  provider varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  rate decimal(8,2) NOT NULL DEFAULT 0,
  billid varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (bill_type, type, provider, code)
) DEFAULT CHARSET=utf8mb4;
