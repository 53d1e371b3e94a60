-- 调价单单头 (商品售价变更单 bill_041 等)
CREATE TABLE adjust_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  moreitem varchar(255) DEFAULT '',
  provider varchar(20) DEFAULT '',
  busdate date DEFAULT NULL,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  agio decimal(6,2) DEFAULT NULL,
  type varchar(20) DEFAULT '',
  operator varchar(20) DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT '',
  ver_date datetime DEFAULT NULL,
  remark varchar(255) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE adjust_fath ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS bill_type varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS vip_type varchar(255) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS organ varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS depart varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS spfw varchar(255) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '';
ALTER TABLE adjust_fath ADD COLUMN IF NOT EXISTS treasurer varchar(20) DEFAULT '', ADD COLUMN IF NOT EXISTS tre_date datetime DEFAULT NULL;
