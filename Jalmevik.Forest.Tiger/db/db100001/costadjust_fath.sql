-- 成本调整单单头 (bill_014)
CREATE TABLE costadjust_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  export varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  contractid varchar(20) NOT NULL DEFAULT '',
  busdate date NULL,
  bill_type varchar(16) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime NULL,
  verifier varchar(20) NULL,
  ver_date datetime NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
