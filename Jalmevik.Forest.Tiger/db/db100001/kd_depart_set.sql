-- 部门与财务核算部门的对照
DROP TABLE IF EXISTS kd_depart_set;
CREATE TABLE kd_depart_set (
  code varchar(20) NOT NULL,
  kd_code varchar(20) NOT NULL DEFAULT '',
  kd_name varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
