-- 会员卡类 (卡类编码 type)
DROP TABLE IF EXISTS vip_type;
CREATE TABLE vip_type (
  type varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (type)
) DEFAULT CHARSET=utf8mb4;
