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
ALTER TABLE provider ADD COLUMN IF NOT EXISTS email varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS disc_type varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS spell varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS bank varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS account varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS credit varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS order_type varchar(20) NOT NULL DEFAULT '';
-- 结算单打印的供应商抬头
ALTER TABLE provider ADD COLUMN IF NOT EXISTS corporation varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS linkman varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS bp varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS taxnum varchar(32) NOT NULL DEFAULT '';
