DROP TABLE IF EXISTS commodity_data;
-- 商品进销数据汇总 (按门店、部门、商品、统计期间): 订货建议与库存上下限用
CREATE TABLE commodity_data (
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  startdate date NOT NULL,
  enddate date NOT NULL,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_cost decimal(14,2) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  day_sale decimal(14,3) NOT NULL DEFAULT 0,
  last_jamou decimal(14,3) NOT NULL DEFAULT 0,
  date_jh date DEFAULT NULL,
  date_xs date DEFAULT NULL,
  PRIMARY KEY (organ, depart, code, startdate)
) DEFAULT CHARSET=utf8mb4;
-- 库存周转天数的保存到商品: 公司与断档日期
ALTER TABLE commodity_data ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS date_dd date DEFAULT NULL;
