-- 商品实盘单明细: 实盘数量 amount, 审核时记下帐面库存 stock_amou
CREATE TABLE check_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  barcode varchar(20) NOT NULL DEFAULT '',
  price decimal(12,2) NOT NULL DEFAULT 0,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  stock_amou decimal(14,3) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
