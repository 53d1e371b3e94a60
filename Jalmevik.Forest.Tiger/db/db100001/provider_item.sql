-- 供应商联系人 (按门店); bill_type 供应商帐户 的行为门店的付款帐户 (bank/account/收款人 bp, state 正常)
CREATE TABLE provider_item (
  provider varchar(20) NOT NULL,
  line_no varchar(8) NOT NULL,
  organ varchar(20) DEFAULT '',
  contact varchar(32) DEFAULT '',
  phone varchar(32) DEFAULT '',
  remark varchar(64) DEFAULT '',
  bill_type varchar(20) DEFAULT '',
  bank varchar(64) DEFAULT '',
  account varchar(64) DEFAULT '',
  bp varchar(32) DEFAULT '',
  state varchar(20) DEFAULT '',
  PRIMARY KEY (provider, line_no)
) DEFAULT CHARSET=utf8mb4;
