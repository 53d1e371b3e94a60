-- 供应商往来帐: 每张票据 voucher 每个供应商、门店一行, 发生额 occur_sum (应付), 已付 sum_paid; resu 为已结算标记
DROP TABLE IF EXISTS account_prov;
CREATE TABLE account_prov (
  corpid varchar(20) NOT NULL DEFAULT '',
  voucher varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(32) NOT NULL DEFAULT '',
  resume varchar(64) NOT NULL DEFAULT '',
  occur_sum decimal(14,2) NOT NULL DEFAULT 0,
  sum_fee decimal(14,2) NOT NULL DEFAULT 0,
  sum_paid decimal(14,2) NOT NULL DEFAULT 0,
  resu int NOT NULL DEFAULT 0,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (voucher, provider, organ)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE account_prov ADD COLUMN IF NOT EXISTS state int NOT NULL DEFAULT 1;
-- 堆头/专架陈列费分配给供应商时记的应付 (w_repo_frame_fee): 记帐日期、结算方式、付款日期、扣率、成本/售价金额、已预付、结算日期、货架、帐款类型、状态、门店、流水标识
ALTER TABLE account_prov ADD COLUMN IF NOT EXISTS accountdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS balance varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS paydate date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS rate decimal(6,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sum_cost decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sum_price decimal(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reced_sum decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS baladate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS zgcode varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS acctype varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS status varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS organ_code varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
