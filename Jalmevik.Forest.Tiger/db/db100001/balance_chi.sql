-- 结算单明细: 每张往来票据 voucher 一行, 发生额 occur_sum, 已付 sum_paid, 本次结算 reced_sum (resu=1 为选中)
CREATE TABLE balance_chi (
  id varchar(20) NOT NULL,
  voucher varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  accountdate date DEFAULT NULL,
  occur_sum decimal(14,2) NOT NULL DEFAULT 0,
  sum_paid decimal(14,2) NOT NULL DEFAULT 0,
  reced_sum decimal(14,2) NOT NULL DEFAULT 0,
  resu varchar(2) NOT NULL DEFAULT '0',
  remark varchar(64) NOT NULL DEFAULT '',
  paydate date DEFAULT NULL,
  bank varchar(64) NOT NULL DEFAULT '',
  account varchar(64) NOT NULL DEFAULT '',
  payee varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, voucher)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE balance_chi ADD COLUMN IF NOT EXISTS state int NOT NULL DEFAULT 0;
