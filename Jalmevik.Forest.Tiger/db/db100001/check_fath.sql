-- 商品实盘单单头 (bill_015): 盘点门店 organ、货位 import、盘点日期 busdate
CREATE TABLE check_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  import varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  billid varchar(20) NOT NULL DEFAULT '',
  sourceid varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
