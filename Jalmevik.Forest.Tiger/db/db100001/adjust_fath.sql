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
-- 特价终止延期单 (w_repo_tjxx、w_bill_salefq 终止或延期时从原单复制) 的单头列
ALTER TABLE adjust_fath ADD COLUMN IF NOT EXISTS starttime varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS endtime varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS amount decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS sum_cost decimal(14,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS sum_price decimal(14,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS spec_price decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS manager varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS head_tre varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS hea_date datetime DEFAULT NULL;
