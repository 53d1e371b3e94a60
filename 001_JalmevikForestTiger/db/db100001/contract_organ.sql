-- 合同适用的门店 (xprc=0 为有效)
CREATE TABLE contract_organ (
  id varchar(32) NOT NULL,
  organ varchar(20) NOT NULL,
  xprc int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, organ)
) DEFAULT CHARSET=utf8mb4;
