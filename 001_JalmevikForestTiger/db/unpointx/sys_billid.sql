-- 单据号计数器 (应用服务器 GetServerBillid): 每个公司、单据代码、前缀一个序号
CREATE TABLE sys_billid (
  corpid varchar(20) NOT NULL,
  bill_code varchar(40) NOT NULL,
  prefix varchar(60) NOT NULL,
  num int NOT NULL DEFAULT 0,
  PRIMARY KEY (corpid, bill_code, prefix)
) DEFAULT CHARSET=utf8mb4;
