-- 成本调整单明细 (bill_014)
CREATE TABLE costadjust_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  acceptid varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  unit varchar(8) NOT NULL DEFAULT '',
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  cost_new decimal(14,4) NOT NULL DEFAULT 0,
  adjust_price decimal(14,4) NOT NULL DEFAULT 0,
  amount decimal(12,3) NOT NULL DEFAULT 0,
  stock_amou decimal(12,3) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code, acceptid)
) DEFAULT CHARSET=utf8mb4;
