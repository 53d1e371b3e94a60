-- 超级用户 (口令明文比较)
CREATE TABLE operator (
  code varchar(20) NOT NULL,
  name varchar(32) NOT NULL DEFAULT '',
  logid varchar(32) NOT NULL DEFAULT '',
  password varchar(64) DEFAULT NULL,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO operator (code, name, logid, password) VALUES ('admin', '系统管理员', 'admin', '8888');
