-- 货位/陈列/营业员商品设置单明细: 每个商品 code 一行
DROP TABLE IF EXISTS frame_chi;
CREATE TABLE frame_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  frame varchar(20) NOT NULL DEFAULT '',
  item_source varchar(20) NOT NULL DEFAULT '',
  item_target varchar(20) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  old_manager varchar(20) NOT NULL DEFAULT '',
  rate decimal(6,2) NOT NULL DEFAULT 0,
  old_rate decimal(6,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
