-- 操作日志
CREATE TABLE operator_log (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  oprtime datetime DEFAULT NULL,
  oprcode varchar(20) DEFAULT '',
  oprname varchar(20) DEFAULT '',
  workstation varchar(64) DEFAULT '',
  oprinfo varchar(2000) DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
