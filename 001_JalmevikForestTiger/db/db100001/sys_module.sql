-- 菜单: APP (APP_CODE) > FRAME (SUBAPP_ID) > WINDOW (MODULE, Application 为窗口类名); APPNAME 列出可用的程序
CREATE TABLE sys_module (
  ND int NOT NULL AUTO_INCREMENT,
  CORPID varchar(20) NOT NULL DEFAULT '',
  APPNAME varchar(64) NOT NULL DEFAULT '',
  APP_CODE varchar(20) NOT NULL DEFAULT '',
  SUBAPP_ID varchar(20) NOT NULL DEFAULT '',
  MODULE varchar(20) NOT NULL,
  NAME varchar(64) NOT NULL DEFAULT '',
  TYPE varchar(8) NOT NULL DEFAULT '',
  Application varchar(64) NOT NULL DEFAULT '',
  windowstate varchar(16) NOT NULL DEFAULT '',
  GRADE int NOT NULL DEFAULT 0,
  STATE varchar(8) NOT NULL DEFAULT '正常',
  BMPfile varchar(64) NOT NULL DEFAULT '',
  BMPheight int NOT NULL DEFAULT 0,
  BMPwidth int NOT NULL DEFAULT 0,
  Notes varchar(255) NOT NULL DEFAULT '',
  SORT int NOT NULL DEFAULT 0,
  FUNCT varchar(255) NOT NULL DEFAULT '',
  Options varchar(255) NOT NULL DEFAULT '',
  REMARK varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (ND),
  UNIQUE KEY MODULE (MODULE)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO sys_module (CORPID, APPNAME, APP_CODE, SUBAPP_ID, MODULE, NAME, TYPE, Application, GRADE, SORT) VALUES
  ('100001', 'maxmis', 'APP_01', '', 'APP_01', '基础资料', 'APP', '', 1, 1),
  ('100001', 'maxmis', 'APP_01', 'APP_0101', 'APP_0101', '供应商', 'FRAME', '', 2, 1),
  ('100001', 'maxmis', 'APP_01', 'APP_0101', 'APP_010101', '供应商资料', 'WINDOW', 'w_datum_provider', 3, 1),
  ('100001', 'maxmis', 'APP_02', '', 'APP_02', '统计报表', 'APP', '', 1, 2),
  ('100001', 'maxmis', 'APP_02', 'APP_0201', 'APP_0201', '销售分析', 'FRAME', '', 2, 1),
  ('100001', 'maxmis', 'APP_02', 'APP_0201', 'APP_020101', '销售报表', 'WINDOW', 'w_repo_sell', 3, 1),
  ('100001', 'maxmis', 'APP_02', 'APP_0201', 'APP_020102', '销售综合分析', 'WINDOW', 'w_repo_sell_ana', 3, 2);
INSERT INTO sys_module (CORPID, APPNAME, APP_CODE, SUBAPP_ID, MODULE, NAME, TYPE, Application, GRADE, SORT) VALUES
  ('100001', 'maxmis', 'APP_09', '', 'APP_09', '价格管理', 'APP', '', 1, 9),
  ('100001', 'maxmis', 'APP_09', 'APP_0901', 'APP_0901', '调价', 'FRAME', '', 2, 1),
  ('100001', 'maxmis', 'APP_09', 'APP_0901', 'APP_090101', '商品售价变更单', 'WINDOW', 'w_bill_msadjust', 3, 1);
