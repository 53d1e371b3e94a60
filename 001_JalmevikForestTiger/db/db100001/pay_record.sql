-- 付款/收入等资金记录 (付款记录单 bill_023 等): balaid 为所付的结算单
CREATE TABLE pay_record (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  balaid varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  payment varchar(20) NOT NULL DEFAULT '',
  bank_code varchar(20) NOT NULL DEFAULT '',
  pay_bank varchar(64) NOT NULL DEFAULT '',
  pay_account varchar(64) NOT NULL DEFAULT '',
  sum_paid decimal(14,2) NOT NULL DEFAULT 0,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE pay_record ADD COLUMN IF NOT EXISTS contractid varchar(32) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS treasurer varchar(20) DEFAULT NULL;
ALTER TABLE pay_record ADD COLUMN IF NOT EXISTS bank varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS account varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS code varchar(20) NOT NULL DEFAULT '';
ALTER TABLE pay_record ADD COLUMN IF NOT EXISTS sum_pay decimal(14,2) AS (sum_paid) VIRTUAL, ADD COLUMN IF NOT EXISTS taxrate decimal(6,2) DEFAULT NULL; -- the amount and rate the voucher kinds 付款单/税票记录单 read
