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
