-- 自定义分类: class 为分类类型 (CT 为销售分级), option1_c 为归入该级的销售条件 (SQL 表达式)
DROP TABLE IF EXISTS sys_class;
CREATE TABLE sys_class (
  class varchar(8) NOT NULL,
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  option1_c varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (class, code)
) DEFAULT CHARSET=utf8mb4;
