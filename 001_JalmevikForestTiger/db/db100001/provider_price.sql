-- 供应商进价 (organ='' 为全公司价)
CREATE TABLE provider_price (
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (code, provider, organ)
) DEFAULT CHARSET=utf8mb4;
