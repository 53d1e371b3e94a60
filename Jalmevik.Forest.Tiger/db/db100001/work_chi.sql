DROP TABLE IF EXISTS work_chi;
-- 营业员考勤登记单明细: 每个营业员的出勤天数与加班小时
CREATE TABLE work_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  days decimal(6,1) NOT NULL DEFAULT 0,
  hours decimal(6,1) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
