-- 商品
CREATE TABLE commodity (
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  main_barcode varchar(20) DEFAULT '',
  sort varchar(20) NOT NULL DEFAULT '',
  spec varchar(32) NOT NULL DEFAULT '',
  unit varchar(8) NOT NULL DEFAULT '',
  nature varchar(8) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  price decimal(12,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS memprice decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS producer varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS grade varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS keepday int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS mark varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS jjfs int NOT NULL DEFAULT 1, ADD COLUMN IF NOT EXISTS rash decimal(6,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS rash_sj decimal(6,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS conversion decimal(12,3) NOT NULL DEFAULT 1, ADD COLUMN IF NOT EXISTS operator varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS recdate datetime NULL;
-- 进项税率 (要货申请的快捷补货读)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS incometax decimal(6,2) NOT NULL DEFAULT 0;
-- 主批发价 (批发销售取价)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS batchprice decimal(12,2) NOT NULL DEFAULT 0;
-- 最小配送量与商品样式 (销售周转、滞销报表)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS minsend decimal(12,3) NOT NULL DEFAULT 1, ADD COLUMN IF NOT EXISTS style int NOT NULL DEFAULT 0;
-- 销项税率 (空时销售报表取帐表税率)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS saletax decimal(6,2) NULL;
-- 助记码 (商品卡片的整件/组成明细读)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS spell varchar(20) NOT NULL DEFAULT '';
-- 修改时间 (特价终止时记下商品的变动)
ALTER TABLE commodity ADD COLUMN IF NOT EXISTS moditime datetime DEFAULT NULL;
