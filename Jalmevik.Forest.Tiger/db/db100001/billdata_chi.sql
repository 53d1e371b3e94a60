-- 票据明细 (每张票据的商品行)
CREATE TABLE billdata_chi (
  id varchar(20) NOT NULL,
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  acceptid varchar(20) NOT NULL DEFAULT '',
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, nd),
  KEY nd (nd)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS makedate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS validate date DEFAULT NULL;
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS tick bigint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS conversion decimal(12,3) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS stock_amou decimal(14,3) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS stock_cost decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sell_amou decimal(14,3) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS memprice decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS spec_price decimal(12,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS tax decimal(6,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS acctype varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS jyfs varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS cost_statu varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS provider_list varchar(255) NOT NULL DEFAULT '';
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS client_price decimal(14,4) NOT NULL DEFAULT 0;
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS batch_price decimal(14,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sent_amou decimal(14,3) NOT NULL DEFAULT 0;
-- 要货处理(旧) 生成的配送单行: 合同 contractid, 批发加点率 min_stock
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS min_stock decimal(14,3) NOT NULL DEFAULT 0;
-- 分货单从要货单带入的行 (w_bill_fhd): 部门 drugcode, 帐目 acckd, 称重商品 isplu
ALTER TABLE billdata_chi ADD COLUMN IF NOT EXISTS drugcode varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acckd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS isplu int DEFAULT NULL;
