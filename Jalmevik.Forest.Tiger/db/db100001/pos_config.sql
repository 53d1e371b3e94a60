-- 收银机参数 (organ ALL 为所有门店)
CREATE TABLE pos_config (
  organ varchar(20) NOT NULL DEFAULT 'ALL',
  code varchar(40) NOT NULL,
  title varchar(64) NOT NULL DEFAULT '',
  message varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
