-- 供应商联系人 (按门店)
CREATE TABLE provider_item (
  provider varchar(20) NOT NULL,
  line_no varchar(8) NOT NULL,
  organ varchar(20) DEFAULT '',
  contact varchar(32) DEFAULT '',
  phone varchar(32) DEFAULT '',
  remark varchar(64) DEFAULT '',
  PRIMARY KEY (provider, line_no)
) DEFAULT CHARSET=utf8mb4;
