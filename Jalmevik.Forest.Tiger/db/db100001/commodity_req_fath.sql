-- 商品建档/删除申请单单头 (bill_001/003)
CREATE TABLE commodity_req_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(32) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) NOT NULL DEFAULT '',
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 建档申请单: 申请类型, 大类, 合同
ALTER TABLE commodity_req_fath ADD COLUMN IF NOT EXISTS type varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS sort varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS contractid varchar(32) NOT NULL DEFAULT '';
