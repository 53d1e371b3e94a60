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
ALTER TABLE pay_record ADD COLUMN IF NOT EXISTS sum_pay decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS taxrate decimal(6,2) DEFAULT NULL; -- the amount and rate the voucher kinds 付款单/税票记录单 read
-- 供应商结算单 开始付款 写的付款: 部门、科目、收款人、经办人、手续费; 其付款金额写作 sum_pay, 付款记录单写作 sum_paid: 两者是同一金额
ALTER TABLE pay_record ADD COLUMN IF NOT EXISTS depart varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS account_item varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS payee varchar(32) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS manager varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS pay_fee decimal(14,2) DEFAULT NULL;
DELIMITER //
CREATE TRIGGER pay_record_sum_pay_insert BEFORE INSERT ON pay_record FOR EACH ROW
BEGIN
  IF NEW.sum_paid = 0 THEN SET NEW.sum_paid = NEW.sum_pay; END IF;
  SET NEW.sum_pay = NEW.sum_paid;
END //
CREATE TRIGGER pay_record_sum_pay_update BEFORE UPDATE ON pay_record FOR EACH ROW
BEGIN
  IF NEW.sum_paid = OLD.sum_paid THEN SET NEW.sum_paid = NEW.sum_pay; END IF;
  SET NEW.sum_pay = NEW.sum_paid;
END //
DELIMITER ;
