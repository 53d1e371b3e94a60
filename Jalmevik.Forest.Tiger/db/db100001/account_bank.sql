-- 银行帐户流水: 帐户 code 的每笔收入 sum_in / 支出 sum_out
DROP TABLE IF EXISTS account_bank;
CREATE TABLE account_bank (
  nd int NOT NULL AUTO_INCREMENT,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  billid varchar(20) NOT NULL DEFAULT '',
  resume varchar(64) NOT NULL DEFAULT '',
  sum_in decimal(14,2) NOT NULL DEFAULT 0,
  sum_out decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
