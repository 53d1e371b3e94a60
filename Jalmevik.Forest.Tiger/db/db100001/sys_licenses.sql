-- 绑定的计算机 (NeedBindMac): state 正常 才能登录
CREATE TABLE sys_licenses (
  corpid varchar(20) NOT NULL DEFAULT '',
  workstation varchar(64) NOT NULL DEFAULT '',
  ipaddress varchar(64) NOT NULL DEFAULT '',
  mac varchar(32) NOT NULL,
  loginid varchar(20) NOT NULL DEFAULT '',
  loginname varchar(32) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '禁用',
  recdate datetime DEFAULT NULL,
  moditime datetime DEFAULT NULL,
  login_time datetime DEFAULT NULL,
  PRIMARY KEY (mac)
) DEFAULT CHARSET=utf8mb4;
