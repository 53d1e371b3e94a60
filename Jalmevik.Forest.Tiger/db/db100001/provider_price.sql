-- 供应商进价 (organ='' 为全公司价)
CREATE TABLE provider_price (
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (code, provider, organ)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE provider_price ADD COLUMN IF NOT EXISTS id varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
