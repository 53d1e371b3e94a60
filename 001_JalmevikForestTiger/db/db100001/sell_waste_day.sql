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
