-- 总部下发的操作员权限 (Operator_Ctrl 时复制到 operator_pur)
CREATE TABLE operator_pur_fd (
  appname varchar(32) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  subapp_id varchar(64) NOT NULL DEFAULT '',
  sub_name varchar(64) NOT NULL DEFAULT '',
  funct varchar(255) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (appname, type, organ, operator, subapp_id)
) DEFAULT CHARSET=utf8mb4;
