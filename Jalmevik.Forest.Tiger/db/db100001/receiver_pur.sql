-- 收银员权限: 收银员 code 可用的收银机功能 (key_function.code, 逗号分隔), 由收银员权限设置单审核写入
DROP TABLE IF EXISTS receiver_pur;
CREATE TABLE receiver_pur (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  pur_grade varchar(255) NOT NULL DEFAULT '',
  remark varchar(64) NOT NULL DEFAULT '',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (corpid, code)
) DEFAULT CHARSET=utf8mb4;
