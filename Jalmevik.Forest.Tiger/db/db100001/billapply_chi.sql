DROP TABLE IF EXISTS billapply_chi;
-- 申请单明细: 申请数量 order_amou, 分配数量 amount
CREATE TABLE billapply_chi (
  id varchar(20) NOT NULL,
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  order_amou decimal(14,3) NOT NULL DEFAULT 0,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  spec_costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  memprice decimal(12,2) NOT NULL DEFAULT 0,
  spec_price decimal(12,2) NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  tick bigint NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, nd),
  KEY nd (nd)
) DEFAULT CHARSET=utf8mb4;
-- 配送申请单明细的批发价、批发金额与起算的客户价
ALTER TABLE billapply_chi ADD COLUMN IF NOT EXISTS client_price decimal(12,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS batch_price decimal(12,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS sum_sell decimal(14,2) NOT NULL DEFAULT 0;
