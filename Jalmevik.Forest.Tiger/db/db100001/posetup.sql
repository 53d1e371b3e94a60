-- 收银机配置项
CREATE TABLE posetup (
  posid varchar(20) NOT NULL,
  item varchar(40) NOT NULL,
  value varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (posid, item)
) DEFAULT CHARSET=utf8mb4;
