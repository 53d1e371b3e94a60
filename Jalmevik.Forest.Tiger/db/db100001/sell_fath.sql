-- 销售单单头 (批发销售、积分兑换登记等)
CREATE TABLE sell_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(32) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  posid varchar(20) NOT NULL DEFAULT '',
  receid varchar(20) NOT NULL DEFAULT '',
  seller varchar(20) NOT NULL DEFAULT '',
  client varchar(20) NOT NULL DEFAULT '',
  vipno varchar(32) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  recdate datetime DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  verifier varchar(20) NOT NULL DEFAULT '',
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 调出部门 (批发销售、小票调整单)
ALTER TABLE sell_fath ADD COLUMN IF NOT EXISTS export varchar(20) NOT NULL DEFAULT '';
