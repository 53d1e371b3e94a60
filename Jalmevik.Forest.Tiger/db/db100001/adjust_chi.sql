-- 调价单明细: 原售价、新售价、新会员价、毛利率
CREATE TABLE adjust_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  name varchar(64) DEFAULT '',
  nature varchar(8) DEFAULT '',
  costprice decimal(14,4) DEFAULT 0,
  price_old decimal(12,2) DEFAULT 0,
  price_new decimal(12,2) DEFAULT 0,
  memp_new decimal(12,2) DEFAULT 0,
  memp_old decimal(12,2) DEFAULT 0,
  agio decimal(6,2) DEFAULT NULL,
  cost_new decimal(14,4) DEFAULT NULL,
  provider varchar(20) DEFAULT '',
  minamou_buy decimal(12,3) DEFAULT 0,
  integral decimal(8,2) DEFAULT 0,
  mlv decimal(8,2) DEFAULT NULL,
  hymlv decimal(8,2) DEFAULT NULL,
  rate decimal(8,2) DEFAULT NULL,
  stock_amou decimal(14,3) NOT NULL DEFAULT 0,
  stock_cost decimal(14,2) NOT NULL DEFAULT 0,
  spec_costprice decimal(14,4) NOT NULL DEFAULT 0,
  item_source varchar(16) NOT NULL DEFAULT '',
  remark varchar(64) DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE adjust_chi ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS barcode varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS price decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS amount decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS type varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS nd int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS tick int NOT NULL DEFAULT 0;
ALTER TABLE adjust_chi ADD COLUMN IF NOT EXISTS item_target varchar(255) NOT NULL DEFAULT '';
ALTER TABLE adjust_chi ADD COLUMN IF NOT EXISTS provider_list varchar(255) NOT NULL DEFAULT '';
-- 特价终止延期单 (w_repo_tjxx、w_bill_salefq 终止或延期时从原单复制) 的明细列
ALTER TABLE adjust_chi ADD COLUMN IF NOT EXISTS memprice decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS spec_price decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS cost_old decimal(12,4) DEFAULT NULL, ADD COLUMN IF NOT EXISTS bprice_old decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS bprice_new decimal(12,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS sum_sell decimal(14,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS maxamou_buy decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS coefficient_old decimal(10,4) DEFAULT NULL, ADD COLUMN IF NOT EXISTS coefficient_new decimal(10,4) DEFAULT NULL, ADD COLUMN IF NOT EXISTS min_stock_old decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS min_stock_new decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS max_stock_old decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS max_stock_new decimal(14,3) DEFAULT NULL, ADD COLUMN IF NOT EXISTS status varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS style int DEFAULT NULL, ADD COLUMN IF NOT EXISTS jyfs varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acctype varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS jsdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS jedate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS ssdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS sedate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS isplu int DEFAULT NULL;
