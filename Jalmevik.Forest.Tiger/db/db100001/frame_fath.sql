-- 货位/陈列/营业员商品设置单单头 (bill_016 商品货位图, bill_020 营业员商品, bill_069, bill_352)
DROP TABLE IF EXISTS frame_fath;
CREATE TABLE frame_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  sourceid varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  rate decimal(6,2) NOT NULL DEFAULT 0,
  busdate date DEFAULT NULL,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
