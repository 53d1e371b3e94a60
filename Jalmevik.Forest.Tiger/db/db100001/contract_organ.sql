-- 合同适用的门店 (xprc=0 为有效)
CREATE TABLE contract_organ (
  id varchar(32) NOT NULL,
  organ varchar(20) NOT NULL,
  xprc int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, organ)
) DEFAULT CHARSET=utf8mb4;
-- 合同执行门店的有效期
ALTER TABLE contract_organ ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS startdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS enddate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
-- 供应商属性 (门店合同): 订货方式 (1 订货)、改价、按进价结算、配置数、结算、备注
ALTER TABLE contract_organ ADD COLUMN IF NOT EXISTS style int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS modiprice int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS accprice int NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pzs int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS balance varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS remark varchar(255) NOT NULL DEFAULT '';
