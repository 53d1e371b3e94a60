DROP TABLE IF EXISTS billapply_fath;
-- 申请单单头 (调拨申请、拣货单 bill_353 等)
CREATE TABLE billapply_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  export varchar(20) NOT NULL DEFAULT '',
  import varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  appid varchar(255) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE billapply_fath ADD COLUMN IF NOT EXISTS moreorgan varchar(255) NOT NULL DEFAULT '';
-- 要货处理(旧) 生成的商品分货单: 所分的订货单 billid, 结算方式 acctype, 经营方式 jyfs, 记帐标记 acc
ALTER TABLE billapply_fath ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acctype varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS jyfs varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acc int NOT NULL DEFAULT 0;
