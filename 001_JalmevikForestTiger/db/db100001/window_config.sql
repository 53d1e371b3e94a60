-- 窗口参数 (PerOnlyLogin, Oper_Nature, datamove ...)
CREATE TABLE window_config (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  appname varchar(32) NOT NULL DEFAULT '',
  `window` varchar(64) NOT NULL DEFAULT '',
  code varchar(40) NOT NULL,
  title varchar(64) NOT NULL DEFAULT '',
  message varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
