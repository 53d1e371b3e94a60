-- 货位编码 (按级长度分级)
DROP TABLE IF EXISTS sys_frame;
CREATE TABLE sys_frame (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
-- 货架状态 (堆头/专架陈列费报表只列正常的)
ALTER TABLE sys_frame ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '正常';
