-- 收银机 (type maxpos 为收银机; serverid 为所属门店; down/lastdate 标记数据下传)
CREATE TABLE poslist (
  corpid varchar(20) NOT NULL DEFAULT '',
  posid varchar(20) NOT NULL,
  type varchar(16) NOT NULL DEFAULT 'maxpos',
  remark varchar(64) NOT NULL DEFAULT '',
  serverid varchar(20) NOT NULL DEFAULT '',
  ipaddress varchar(40) NOT NULL DEFAULT '',
  statu varchar(8) NOT NULL DEFAULT '正常',
  down int NOT NULL DEFAULT 0,
  lastdate datetime DEFAULT NULL,
  PRIMARY KEY (posid)
) DEFAULT CHARSET=utf8mb4;
