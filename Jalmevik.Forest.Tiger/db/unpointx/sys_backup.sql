-- 数据库备份记录 (登录时提醒超过 10/3 天未备份)
CREATE TABLE sys_backup (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  appname varchar(32) NOT NULL DEFAULT '',
  busdate datetime NOT NULL,
  filename varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
