-- 软件收费单单头 (bill_163)
CREATE TABLE fee_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  feecode varchar(20) NOT NULL DEFAULT '',
  feestart date DEFAULT NULL,
  feeend date DEFAULT NULL,
  busdate date DEFAULT NULL,
  manager varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) NOT NULL DEFAULT '',
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 单据类型与合同 (现金费用收取确认单 bill_167)
ALTER TABLE fee_fath ADD COLUMN IF NOT EXISTS bill_type varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '';
-- 厂商费用登记单: 记帐标记 acc 与标记 mark
ALTER TABLE fee_fath ADD COLUMN IF NOT EXISTS acc int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS mark varchar(20) NOT NULL DEFAULT '';
