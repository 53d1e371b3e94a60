-- 软件客户 (按企业号 corpid): 软件销售单的客户下拉, 客户费用按客户经理查询
CREATE TABLE sys_customers (
  corpid varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  manager varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid)
) DEFAULT CHARSET=utf8mb4;
-- 本服务器的客户即它所存的公司 (system_config 的 SYSTEM/CORPID): 种子数据的一家公司, 负责人为系统管理员
INSERT INTO sys_customers (corpid, name, manager) VALUES ('100001', '总店', 'admin');
