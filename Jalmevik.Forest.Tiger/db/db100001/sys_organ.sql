-- 门店/机构
CREATE TABLE sys_organ (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  branch_id varchar(20) NOT NULL DEFAULT '',
  centerid varchar(20) NOT NULL DEFAULT '',
  nature varchar(8) NOT NULL DEFAULT '',
  address varchar(128) NOT NULL DEFAULT '',
  tel varchar(32) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO sys_organ (corpid, code, name, branch_id, nature) VALUES ('100001', '0001', '总店', '0001', '1');
-- 同一中心 (0001) 下的第二家门店: 总店的分店
INSERT INTO sys_organ (corpid, code, name, branch_id, centerid, nature) VALUES ('100001', '0002', '分店', '0001', '0001', '1');
ALTER TABLE sys_organ ADD COLUMN IF NOT EXISTS store_organ varchar(20) NOT NULL DEFAULT '';
