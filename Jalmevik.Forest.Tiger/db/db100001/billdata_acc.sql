DROP TABLE IF EXISTS billdata_acc;
-- 要货处理生成单据的来源行: 每个要货商品一行, acceptid 为生成的订货/配送单号, acckd 为当日采货单号, DrugCode 为要货部门
CREATE TABLE billdata_acc (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL DEFAULT '',
  acceptid varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  memprice decimal(12,2) NOT NULL DEFAULT 0,
  conversion decimal(12,3) NOT NULL DEFAULT 0,
  acckd varchar(20) NOT NULL DEFAULT '',
  DrugCode varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  acctype varchar(20) NOT NULL DEFAULT '',
  jyfs varchar(20) NOT NULL DEFAULT '',
  cost_statu varchar(20) NOT NULL DEFAULT '',
  provider_list varchar(255) NOT NULL DEFAULT '',
  kd varchar(40) NOT NULL DEFAULT '',
  tick bigint NOT NULL DEFAULT 0,
  PRIMARY KEY (id, code, acceptid)
) DEFAULT CHARSET=utf8mb4;
