-- 付款帐户 (现金帐户/银行帐户)
CREATE TABLE sys_finance (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  bank varchar(64) NOT NULL DEFAULT '',
  corporation varchar(64) NOT NULL DEFAULT '',
  account varchar(64) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  crdate date DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid, code)
) DEFAULT CHARSET=utf8mb4;
