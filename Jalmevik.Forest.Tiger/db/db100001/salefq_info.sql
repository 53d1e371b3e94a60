-- 已审核的网店促销商品
CREATE TABLE salefq_info (
  billid varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  bill_type varchar(32) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  PRIMARY KEY (billid, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE salefq_info ADD COLUMN IF NOT EXISTS price decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS memprice decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS nd bigint NOT NULL DEFAULT 0;
-- 满省/满送/送券/收券促销的类型、赠品与赠送数量 (满的金额记入 memprice, 省/送/收的金额记入 price)
ALTER TABLE salefq_info ADD COLUMN IF NOT EXISTS type varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS gift varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS amount decimal(12,3) NOT NULL DEFAULT 0;
