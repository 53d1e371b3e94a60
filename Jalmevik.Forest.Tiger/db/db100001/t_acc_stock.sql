DROP TABLE IF EXISTS t_acc_stock;
-- 扎帐用的库存中间表 (盘点结存刷新前清空)
CREATE TABLE t_acc_stock (
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;
