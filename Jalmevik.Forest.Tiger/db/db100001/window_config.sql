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
-- 设置人 (SYSTEM 为系统级)、状态 (收银机、自助收银设置)
ALTER TABLE window_config ADD COLUMN IF NOT EXISTS operator varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS status int NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS type varchar(16) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
-- 一个窗口的一个选项一行 (选项 replace into)
ALTER TABLE window_config ADD UNIQUE KEY IF NOT EXISTS window_code (`window`, code, operator);
