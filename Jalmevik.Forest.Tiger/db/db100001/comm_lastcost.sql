-- 商品最后进货: 每店每个商品最近一次进货的日期和进价
DROP TABLE IF EXISTS comm_lastcost;
CREATE TABLE comm_lastcost (
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  busdate date DEFAULT NULL,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE comm_lastcost ADD COLUMN IF NOT EXISTS nd int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS provider varchar(20) NOT NULL DEFAULT '';
