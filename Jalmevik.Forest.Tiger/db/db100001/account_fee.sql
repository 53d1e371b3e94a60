DROP TABLE IF EXISTS account_fee;
-- 供应商费用流水: 每张费用单 (id) 每个费用项目一行; 现金费用收取确认单审核后记 payid
CREATE TABLE account_fee (
  acckd varchar(40) NOT NULL,
  id varchar(20) NOT NULL DEFAULT '',
  corpid varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  feecode varchar(20) NOT NULL DEFAULT '',
  money decimal(14,2) NOT NULL DEFAULT 0,
  payid varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (acckd)
) DEFAULT CHARSET=utf8mb4;
