-- 当日销售流水 (登帐后移走; 超过 3 天未登帐时登录提醒)
CREATE TABLE sell_waste_day (
  nd int NOT NULL AUTO_INCREMENT,
  selldate datetime NOT NULL,
  posid varchar(20) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sellmoney decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
-- 收银员, 小票号, 付款方式与金额 (收银员对帐表、时段图表要用)
ALTER TABLE sell_waste_day ADD COLUMN IF NOT EXISTS receid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS receipt varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS payment varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS sum_sell decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS selltime datetime DEFAULT NULL;
-- 销售类型 (31 改价) 与流水批次号 kd
ALTER TABLE sell_waste_day ADD COLUMN IF NOT EXISTS selltype int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
-- 折扣金额, 折扣率, 营业员, 条码, 卡号/卡面, 客户, 价格状态, 区域 (小票改价、当日流水)
ALTER TABLE sell_waste_day ADD COLUMN IF NOT EXISTS discount decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS agio decimal(6,2) NOT NULL DEFAULT 100, ADD COLUMN IF NOT EXISTS seller varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS barcode varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS cardid varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS card_face varchar(32) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS client varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS price_statu varchar(16) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS region varchar(20) NOT NULL DEFAULT '';
-- 按销售时间查流水 (实时销售强制走此索引)
ALTER TABLE sell_waste_day ADD INDEX IF NOT EXISTS selldate (selldate);
ALTER TABLE sell_waste_day ADD COLUMN IF NOT EXISTS busdate date AS (date(selldate)) VIRTUAL;
