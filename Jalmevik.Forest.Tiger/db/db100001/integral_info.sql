-- 积分兑换商品: 门店在起止日期内按积分 (spec_price) 兑换的商品
CREATE TABLE integral_info (
  organ varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  billid varchar(20) NOT NULL DEFAULT '',
  spec_price decimal(12,2) NOT NULL DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
