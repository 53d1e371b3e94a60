-- 已登帐的销售流水 (从 sell_waste_day 移来)
CREATE TABLE sell_waste_all (
  nd int NOT NULL AUTO_INCREMENT,
  selldate datetime NOT NULL,
  selltime datetime DEFAULT NULL,
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  receipt varchar(20) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT '',
  payment varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
-- 流水批次号 kd
ALTER TABLE sell_waste_all ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '';
-- 营业日期 (取销售时间的日期), 营业员, 销售类型, 条码, 卡号/卡面, 成本, 区域 (收银流水与付款报表)
ALTER TABLE sell_waste_all ADD COLUMN IF NOT EXISTS busdate date AS (date(selldate)) VIRTUAL, ADD COLUMN IF NOT EXISTS seller varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS selltype int NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS barcode varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS cardid varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS card_face varchar(32) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS sum_cost decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS region varchar(20) NOT NULL DEFAULT '';
ALTER TABLE sell_waste_all ADD INDEX IF NOT EXISTS selldate (selldate);
-- 折扣金额与折扣率 (改价记录营业后查询, 登帐时从当日流水带过来)
ALTER TABLE sell_waste_all ADD COLUMN IF NOT EXISTS discount decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS agio decimal(6,2) NOT NULL DEFAULT 100;
