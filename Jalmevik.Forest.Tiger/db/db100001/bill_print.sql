-- 单据打印日志
CREATE TABLE bill_print (
  kd varchar(40) NOT NULL,
  busdate datetime DEFAULT NULL,
  type varchar(64) DEFAULT '',
  style varchar(64) DEFAULT '',
  id varchar(40) DEFAULT '',
  organ varchar(20) DEFAULT '',
  workstation varchar(64) DEFAULT '',
  opname varchar(20) DEFAULT '',
  degree int NOT NULL DEFAULT 1,
  PRIMARY KEY (kd)
) DEFAULT CHARSET=utf8mb4;
