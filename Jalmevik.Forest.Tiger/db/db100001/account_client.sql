-- 客户往来帐: 每张票据 voucher 一行, 发生额 occur_sum (应收), 已收 sum_paid; resu 为已结算标记
DROP TABLE IF EXISTS account_client;
CREATE TABLE account_client (
  corpid varchar(20) NOT NULL DEFAULT '',
  voucher varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  client varchar(20) NOT NULL DEFAULT '',
  contractid varchar(32) NOT NULL DEFAULT '',
  resume varchar(64) NOT NULL DEFAULT '',
  occur_sum decimal(14,2) NOT NULL DEFAULT 0,
  sum_fee decimal(14,2) NOT NULL DEFAULT 0,
  sum_paid decimal(14,2) NOT NULL DEFAULT 0,
  resu int NOT NULL DEFAULT 0,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (voucher, client)
) DEFAULT CHARSET=utf8mb4;
