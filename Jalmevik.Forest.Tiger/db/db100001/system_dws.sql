-- 自定义报表定义 (w_report_item 保存, w_basic_crepo 按菜单模块号 id 读取 syntax 建报表)
CREATE TABLE system_dws (
  corpid varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL DEFAULT '',
  type int NOT NULL DEFAULT 0,
  name varchar(64) NOT NULL DEFAULT '',
  keycol varchar(64) NOT NULL DEFAULT '',
  allprint int NOT NULL DEFAULT 0,
  syntax mediumtext,
  fs varchar(8) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  bill_type varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
