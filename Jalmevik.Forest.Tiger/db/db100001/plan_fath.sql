-- 销售计划单单头 (bill_253): 计划月份 startdate-enddate, type 为计划口径 (机构/部门/类别)
DROP TABLE IF EXISTS plan_fath;
CREATE TABLE plan_fath (
  id varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  type varchar(8) NOT NULL DEFAULT '机构',
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  busdate date DEFAULT NULL,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 刷新同期销售的对比口径: 年同比 (空时) 或 月同比
ALTER TABLE plan_fath ADD COLUMN IF NOT EXISTS item varchar(20) NOT NULL DEFAULT '';
