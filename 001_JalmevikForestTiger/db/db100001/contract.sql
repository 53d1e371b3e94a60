-- 供应商合同
CREATE TABLE contract (
  id varchar(32) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  begindate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
