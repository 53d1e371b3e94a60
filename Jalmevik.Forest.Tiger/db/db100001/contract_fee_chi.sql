-- 合同费用更正单明细: contract_kd 指向所改的合同费用行, 审核时新值写回
CREATE TABLE contract_fee_chi (
  id varchar(20) NOT NULL,
  kd varchar(40) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  billid varchar(32) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  item varchar(64) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,2) NOT NULL DEFAULT 0,
  paystyle varchar(20) NOT NULL DEFAULT '',
  sum_pay decimal(14,2) NOT NULL DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  contract_kd varchar(40) NOT NULL DEFAULT '',
  tick int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, kd)
) DEFAULT CHARSET=utf8mb4;
