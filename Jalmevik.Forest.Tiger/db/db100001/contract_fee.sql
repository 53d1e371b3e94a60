-- 合同费用: 合同 id 的第 no 项费用 (code 为费用代码, type 1 按比例/单价, 0 按金额); kd 为费用行标识, sum_pay 应收, billid/contract_kd 为费用变更单所记
DROP TABLE IF EXISTS contract_fee;
CREATE TABLE contract_fee (
  kd varchar(40) NOT NULL DEFAULT '',
  id varchar(32) NOT NULL,
  no varchar(8) NOT NULL DEFAULT '',
  billid varchar(20) NOT NULL DEFAULT '',
  contract_kd varchar(40) NOT NULL DEFAULT '',
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  item varchar(64) NOT NULL DEFAULT '',
  unit varchar(20) NOT NULL DEFAULT '',
  type int NOT NULL DEFAULT 0,
  counttarget varchar(20) NOT NULL DEFAULT '',
  amount decimal(12,2) NOT NULL DEFAULT 0,
  sum_pay decimal(12,2) NOT NULL DEFAULT 0,
  paystyle varchar(20) NOT NULL DEFAULT '',
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  state varchar(20) NOT NULL DEFAULT '',
  paydate date DEFAULT NULL,
  fee_type varchar(20) NOT NULL DEFAULT '',
  israte int NOT NULL DEFAULT 0,
  mark varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id, no, kd)
) DEFAULT CHARSET=utf8mb4;
