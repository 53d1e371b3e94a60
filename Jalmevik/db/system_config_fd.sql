-- 系统参数 (卡号规则等): 每个公司、机构、代码一行
CREATE DATABASE IF NOT EXISTS unpointx DEFAULT CHARACTER SET utf8mb4;
CREATE TABLE IF NOT EXISTS unpointx.system_config_fd (
  nd int NOT NULL AUTO_INCREMENT,
  corpid int NOT NULL,
  organ varchar(32) NOT NULL,
  code varchar(32) NOT NULL,
  status int NOT NULL DEFAULT 0,
  message varchar(255) NOT NULL DEFAULT '',
  automatism_len int NOT NULL DEFAULT 0,
  table_name varchar(64) NOT NULL DEFAULT '',
  title varchar(64) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  PRIMARY KEY (nd),
  KEY corp_code (corpid, organ, code)
) DEFAULT CHARSET=utf8mb4;
