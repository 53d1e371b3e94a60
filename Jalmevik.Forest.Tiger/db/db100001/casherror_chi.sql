-- 收银员缴款单明细: 每种付款方式的应交 sum_acc、已交 sum_act 与本次缴款 sum_sell
DROP TABLE IF EXISTS casherror_chi;
CREATE TABLE casherror_chi (
  id varchar(20) NOT NULL,
  kd varchar(40) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  payment varchar(20) NOT NULL DEFAULT '',
  sum_acc decimal(14,2) NOT NULL DEFAULT 0,
  sum_act decimal(14,2) NOT NULL DEFAULT 0,
  sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  tick int NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, kd)
) DEFAULT CHARSET=utf8mb4;
