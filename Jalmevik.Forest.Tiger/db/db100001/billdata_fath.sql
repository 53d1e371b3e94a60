-- 票据主表 (验收、退货、批发、销售等单据的表头)
CREATE TABLE billdata_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  busdate date NOT NULL,
  recdate datetime DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  import varchar(20) NOT NULL DEFAULT '',
  export varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  client varchar(20) NOT NULL DEFAULT '',
  jyfs varchar(8) NOT NULL DEFAULT '',
  acctype varchar(8) NOT NULL DEFAULT '',
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  targetid varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  treasurer varchar(20) DEFAULT NULL,
  tre_date datetime DEFAULT NULL,
  manager varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id),
  KEY busdate (busdate)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE billdata_fath ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS sourceid varchar(20) NOT NULL DEFAULT '';
ALTER TABLE billdata_fath ADD COLUMN IF NOT EXISTS acc int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sort varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS sell_day int NOT NULL DEFAULT 0;
-- 调拨失败重发 重传时记修改时间, 单据再次传送
ALTER TABLE billdata_fath ADD COLUMN IF NOT EXISTS moditime datetime DEFAULT NULL;
