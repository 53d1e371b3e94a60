-- 收银员缴款单单头 (bill_029): 门店 organ、收银员 receiver、日期 busdate 的应交 sum_acc 与实交 sum_act
DROP TABLE IF EXISTS casherror_fath;
CREATE TABLE casherror_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  receiver varchar(20) NOT NULL DEFAULT '',
  name varchar(32) NOT NULL DEFAULT '',
  sum_acc decimal(14,2) NOT NULL DEFAULT 0,
  sum_act decimal(14,2) NOT NULL DEFAULT 0,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
