-- 财务凭证分录: id 为凭证号, 一行一个科目
CREATE TABLE kd_voucher_chi (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(40) NOT NULL,
  inid int NOT NULL,
  billid varchar(40) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  ccode varchar(40) NOT NULL DEFAULT '',
  cdigest varchar(255) NOT NULL DEFAULT '',
  md decimal(16,2) NOT NULL DEFAULT 0,
  mc decimal(16,2) NOT NULL DEFAULT 0,
  Fclsname1 varchar(20) NOT NULL DEFAULT '',
  Fobjid1 varchar(40) NOT NULL DEFAULT '',
  Fobjname1 varchar(80) NOT NULL DEFAULT '',
  Fclsname2 varchar(20) NOT NULL DEFAULT '',
  Fobjid2 varchar(40) NOT NULL DEFAULT '',
  Fobjname2 varchar(80) NOT NULL DEFAULT '',
  Fclsname3 varchar(20) NOT NULL DEFAULT '',
  Fobjid3 varchar(40) NOT NULL DEFAULT '',
  Fobjname3 varchar(80) NOT NULL DEFAULT '',
  PRIMARY KEY (id, inid)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE kd_voucher_chi ADD COLUMN IF NOT EXISTS iperiod int DEFAULT NULL, ADD COLUMN IF NOT EXISTS csign varchar(8) DEFAULT NULL, ADD COLUMN IF NOT EXISTS isignseq int DEFAULT NULL, ADD COLUMN IF NOT EXISTS ino_id int DEFAULT NULL, ADD COLUMN IF NOT EXISTS dbill_date datetime DEFAULT NULL, ADD COLUMN IF NOT EXISTS cbill varchar(20) DEFAULT NULL, ADD COLUMN IF NOT EXISTS cexch_name varchar(80) DEFAULT NULL, ADD COLUMN IF NOT EXISTS csup_id varchar(20) DEFAULT NULL, ADD COLUMN IF NOT EXISTS iyear int DEFAULT NULL, ADD COLUMN IF NOT EXISTS iYPeriod int DEFAULT NULL; -- the gl_accvouch columns the make fills and the T3/U8+ senders pass on
