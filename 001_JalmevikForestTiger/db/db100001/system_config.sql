-- 公司参数: MS 为本店的 branch_id; GetSystemConfig(code, 列名) 读这里
CREATE TABLE system_config (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(40) NOT NULL,
  status int NOT NULL DEFAULT 0,
  message varchar(255) NOT NULL DEFAULT '',
  automatism_len int NOT NULL DEFAULT 0,
  table_name varchar(64) NOT NULL DEFAULT '',
  title varchar(64) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (nd),
  KEY code (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO system_config (corpid, code, message, title) VALUES
  ('100001', 'MS', '0001', '本店'),
  ('100001', 'Version_DB', '1088', '数据库版本');
INSERT INTO system_config (corpid, code, message, title) VALUES
  ('100001', 'bill_041', 'TJ', '商品售价变更单单号前缀');
