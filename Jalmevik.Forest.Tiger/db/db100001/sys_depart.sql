-- 部门 (柜组); nature S2/S3 为门店的销售部门
CREATE TABLE sys_depart (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  organ_code varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  nature varchar(8) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO sys_depart (corpid, code, name, organ_code, organ, nature) VALUES ('100001', '000101', '食品部', '0001', '0001', 'S2');
INSERT INTO sys_depart (corpid, code, name, organ_code, organ, nature) VALUES ('100001', '000201', '食品部', '0002', '0002', 'S2');
-- 管理库存的部门 (是/否): 库存单据只收 grade='是' 的部门
ALTER TABLE sys_depart ADD COLUMN IF NOT EXISTS grade varchar(8) NOT NULL DEFAULT '';
UPDATE sys_depart SET grade='是' WHERE code IN ('000101','000201');
-- 门店 (部门所属门店, 同 organ_code)
ALTER TABLE sys_depart ADD COLUMN IF NOT EXISTS branch_id varchar(20) AS (organ_code) VIRTUAL;
