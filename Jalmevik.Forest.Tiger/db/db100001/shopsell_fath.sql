-- 联营成本对帐单单头 (bill_025): 供应商 provider 在门店 organ 一天 busdate 的联营销售
DROP TABLE IF EXISTS shopsell_fath;
CREATE TABLE shopsell_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(32) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  moreitem varchar(255) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 关联单号 billid (联营成本对帐报表按它查询)
ALTER TABLE shopsell_fath ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '';
