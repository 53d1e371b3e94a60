-- 联营成本对帐单明细: 销售额 sum_source, 扣率 rate (合同扣率 contractrate), 成本 sum_cost
DROP TABLE IF EXISTS shopsell_chi;
CREATE TABLE shopsell_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_source decimal(14,2) NOT NULL DEFAULT 0,
  contractrate decimal(6,2) NOT NULL DEFAULT 0,
  rate decimal(6,2) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
-- 收银日期调整单的明细: 调整的销售流水 (acckd 为其 kd) 与原销售时间 selldate; 一个商品可有多条, 以 kd 区分
ALTER TABLE shopsell_chi ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS selldate datetime DEFAULT NULL, ADD COLUMN IF NOT EXISTS depart varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS type varchar(16) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS price decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS sum_price decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS acckd varchar(40) NOT NULL DEFAULT '', DROP PRIMARY KEY, ADD PRIMARY KEY (id, code, kd);
