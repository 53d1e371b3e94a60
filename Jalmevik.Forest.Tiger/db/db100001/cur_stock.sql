-- 当前库存 (按门店、部门、商品和验收批次)
CREATE TABLE cur_stock (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  acceptid varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  makedate date DEFAULT NULL,
  validate date DEFAULT NULL,
  jyfs varchar(8) NOT NULL DEFAULT '',
  acctype varchar(8) NOT NULL DEFAULT '',
  tax decimal(6,2) NOT NULL DEFAULT 0,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  cost_statu varchar(8) NOT NULL DEFAULT '',
  PRIMARY KEY (nd),
  KEY code (organ, depart, code)
) DEFAULT CHARSET=utf8mb4;
-- 销量 ABC 分类 (A/B/C, 畅销商品报表按它筛选)
ALTER TABLE cur_stock ADD COLUMN IF NOT EXISTS amountabc varchar(4) NOT NULL DEFAULT '';
