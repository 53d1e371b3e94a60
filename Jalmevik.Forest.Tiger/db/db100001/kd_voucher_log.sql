-- 单据生成/传输凭证的记录: kd 对应 kd_voucher_fath.kd
CREATE TABLE kd_voucher_log (
  bill_type varchar(20) NOT NULL DEFAULT '',
  billid varchar(40) NOT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  ismake int NOT NULL DEFAULT 0,
  issend int NOT NULL DEFAULT 0,
  recdate datetime DEFAULT NULL,
  sender varchar(20) NOT NULL DEFAULT '',
  sendtime datetime DEFAULT NULL,
  md decimal(16,2) NOT NULL DEFAULT 0,
  mc decimal(16,2) NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  PRIMARY KEY (billid)
) DEFAULT CHARSET=utf8mb4;
