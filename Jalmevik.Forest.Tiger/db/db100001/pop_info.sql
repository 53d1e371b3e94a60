-- 促销(特价)商品: 部门、商品、起止日期
CREATE TABLE pop_info (
  id varchar(20) NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  price decimal(12,2) NOT NULL DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  PRIMARY KEY (id, depart, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS bill_type varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS organ varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
-- 特价促销的特价与折扣 (销售报表显示特价信息)
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS spec_price decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS agio decimal(6,2) NOT NULL DEFAULT 0;
-- 促销的单据号 (特价查询按单号查询与延期)
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS billid varchar(20) AS (id) VIRTUAL;
-- 手工终止等说明与公司 (特价终止记入操作日志)
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS remark varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '';
-- 会员价 (商品会员特价等) 与按量促销的最低购买数量
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS memprice decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS minamou_buy decimal(12,3) NOT NULL DEFAULT 0;
-- 会员卡类促销 (会员卡类折扣促销、会员卡类返利) 的卡类别: 单头卡类别, 空为所有顾客
ALTER TABLE pop_info ADD COLUMN IF NOT EXISTS vip_type varchar(255) NOT NULL DEFAULT '';
