-- 堆头/专架陈列费: 货架 code 的供应商与期间费用 (陈列费登记时写入; remark 为登记单号, 每张单据一行)
DROP TABLE IF EXISTS frame_fee;
CREATE TABLE frame_fee (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL DEFAULT '',
  mark varchar(20) NOT NULL DEFAULT '',
  traffic_fee decimal(14,2) NOT NULL DEFAULT 0,
  sum_fee decimal(14,2) NOT NULL DEFAULT 0,
  recdate datetime DEFAULT NULL,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (organ, code, provider, remark)
) DEFAULT CHARSET=utf8mb4;
