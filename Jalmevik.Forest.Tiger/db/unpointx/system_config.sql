-- 共用参数: corpid='SYSTEM', code='CORPID' 指明本服务器的公司
CREATE TABLE system_config (
  corpid varchar(20) NOT NULL,
  code varchar(40) NOT NULL,
  status int NOT NULL DEFAULT 0,
  message varchar(255) NOT NULL DEFAULT '',
  title varchar(64) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid, code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO system_config (corpid, code, message, title) VALUES ('SYSTEM', 'CORPID', '100001', '公司ID');
