-- 合同适用的门店 (xprc=0 为有效)
CREATE TABLE contract_organ (
  id varchar(32) NOT NULL,
  organ varchar(20) NOT NULL,
  xprc int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, organ)
) DEFAULT CHARSET=utf8mb4;
-- 合同执行门店的有效期
ALTER TABLE contract_organ ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS startdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS enddate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
