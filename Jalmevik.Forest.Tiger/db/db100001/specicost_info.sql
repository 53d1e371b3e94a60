-- 特供价 (供应商在门店的特殊进价): 有效期内最低的 spec_costprice 用于促销单的新进价
CREATE TABLE specicost_info (
  id varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL,
  spec_costprice decimal(14,4) NOT NULL DEFAULT 0,
  startdate date NOT NULL,
  enddate date NOT NULL,
  PRIMARY KEY (organ, code, provider, startdate)
) DEFAULT CHARSET=utf8mb4;
-- 柜组特供价 (报表按柜组取特供价)
ALTER TABLE specicost_info ADD COLUMN IF NOT EXISTS depart varchar(20) NOT NULL DEFAULT '';
-- 特供价通知单的行键与单号 (报表终止、延期按 kd 改结束日期)
ALTER TABLE specicost_info ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '';
-- 供应商合同 (客户验收单按供应商与合同取特供价)
ALTER TABLE specicost_info ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '';
