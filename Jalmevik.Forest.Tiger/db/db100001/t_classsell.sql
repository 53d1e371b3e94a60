-- 商品分级销售统计 (分级销售报表查询前生成): 每天每店每级的商品销售和笔数
DROP TABLE IF EXISTS t_classsell;
CREATE TABLE t_classsell (
  nd int NOT NULL AUTO_INCREMENT,
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  class varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  sum_price decimal(14,2) NOT NULL DEFAULT 0,
  num int NOT NULL DEFAULT 0,
  PRIMARY KEY (nd)
) DEFAULT CHARSET=utf8mb4;
