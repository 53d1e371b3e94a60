-- 软件客户 (按企业号 corpid): 软件销售单的客户下拉, 客户费用按客户经理查询
CREATE TABLE sys_customers (
  corpid varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid)
) DEFAULT CHARSET=utf8mb4;
