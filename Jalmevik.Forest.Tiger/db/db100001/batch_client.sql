-- 批发客户 (4 位编码) 与其分支 (客户编码后加 2 位)
CREATE TABLE batch_client (
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL DEFAULT '',
  branch_id varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  rate decimal(8,2) DEFAULT NULL,
  shop_code varchar(20) NOT NULL DEFAULT '',
  contact varchar(32) NOT NULL DEFAULT '',
  phone varchar(32) NOT NULL DEFAULT '',
  address varchar(128) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
