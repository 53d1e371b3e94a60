DROP TABLE IF EXISTS commodity_form;
-- 产成品配方: 成品 id 由原料 code 按 amount 组成 (加工转换单用)
CREATE TABLE commodity_form (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  type varchar(16) NOT NULL DEFAULT '',
  amount decimal(14,4) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
