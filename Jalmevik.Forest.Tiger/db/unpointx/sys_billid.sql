-- 单据号计数器 (应用服务器 GetServerBillid): 每个公司、前缀一个序号 (单据号在前缀内唯一, 同前缀的几种单据同一计数; bill_code 为首个取号的单据代码)
CREATE TABLE sys_billid (
  corpid varchar(20) NOT NULL,
  bill_code varchar(40) NOT NULL,
  prefix varchar(60) NOT NULL,
  num int NOT NULL DEFAULT 0,
  PRIMARY KEY (corpid, prefix)
) DEFAULT CHARSET=utf8mb4;
