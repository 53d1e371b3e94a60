-- 满省/送券档次: 满 costprice 省(送) price
CREATE TABLE salefq_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  costprice decimal(12,2) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '',
  remark varchar(64) NOT NULL DEFAULT '',
  nd int NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  tick int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
-- 满送促销的赠品与赠送数量
ALTER TABLE salefq_chi ADD COLUMN IF NOT EXISTS gift varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS amount decimal(12,3) NOT NULL DEFAULT 0;
