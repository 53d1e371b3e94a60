-- 销售计划单明细: 每个机构/部门/类别 (code) 的计划销售、成本, 与实际达成 act_sell、act_ml
DROP TABLE IF EXISTS plan_chi;
CREATE TABLE plan_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  act_sell decimal(14,2) NOT NULL DEFAULT 0,
  act_ml decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE plan_chi ADD COLUMN IF NOT EXISTS state int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS act_sh decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS end_man varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS end_date datetime NULL, ADD COLUMN IF NOT EXISTS result_remark varchar(255) NOT NULL DEFAULT '';
