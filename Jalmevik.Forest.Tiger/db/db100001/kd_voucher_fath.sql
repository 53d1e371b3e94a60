-- 记帐凭证单头 (bill_510): 分录在 kd_voucher_chi
CREATE TABLE kd_voucher_fath (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(40) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  recdate datetime DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  CurrentOrgan varchar(20) NOT NULL DEFAULT '',
  cAcc_Id varchar(20) NOT NULL DEFAULT '',
  iYear int NOT NULL DEFAULT 0,
  iModiPeri int NOT NULL DEFAULT 0,
  ino_id int NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
