-- 综购码下的商品 (按门店)
CREATE TABLE zgcode_comm (
  organ varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  zgcode varchar(20) NOT NULL DEFAULT '',
  corpid varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
