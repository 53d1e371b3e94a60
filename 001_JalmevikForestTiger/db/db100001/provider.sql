-- 供应商
CREATE TABLE provider (
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  jyfs varchar(8) DEFAULT '',
  ent_nature varchar(16) DEFAULT '',
  phone varchar(32) DEFAULT '',
  handset varchar(32) DEFAULT '',
  fax varchar(32) DEFAULT '',
  address varchar(128) DEFAULT '',
  state varchar(8) DEFAULT '正常',
  operator varchar(20) DEFAULT '',
  recdate datetime DEFAULT NULL,
  busdate datetime DEFAULT NULL,
  remark varchar(255) DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
