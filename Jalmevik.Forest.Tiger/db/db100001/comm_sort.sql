-- 商品类别 (parent 为上级类别, 由编码前缀推出)
CREATE TABLE comm_sort (
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  parent varchar(20) NOT NULL DEFAULT '',
  grade int NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE comm_sort ADD COLUMN IF NOT EXISTS price_point varchar(255) NOT NULL DEFAULT '';
