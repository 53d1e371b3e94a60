-- 销售数据 (按日、部门、商品)
CREATE TABLE sell_data (
  organ varchar(20) NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  busdate date NOT NULL,
  code varchar(20) NOT NULL,
  provider varchar(20) DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sellmoney decimal(14,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (organ, depart, busdate, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE sell_data ADD COLUMN IF NOT EXISTS style varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS modiprice varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS ordersite varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS ordertype varchar(20) NOT NULL DEFAULT '';
ALTER TABLE sell_data ADD COLUMN IF NOT EXISTS coefficient decimal(12,4) DEFAULT 1, ADD COLUMN IF NOT EXISTS safeday int DEFAULT 0, ADD COLUMN IF NOT EXISTS max_stock decimal(12,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS min_stock decimal(12,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS accdate date NULL;
ALTER TABLE sell_data ADD COLUMN IF NOT EXISTS mast_stock int DEFAULT 0;
-- 商品在门店的经营状态 (正常 ...), 系列设置 counts the goods 正常 in both
ALTER TABLE sell_data ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
