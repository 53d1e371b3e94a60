-- 供应商证照
CREATE TABLE provider_license (
  kd varchar(40) NOT NULL,
  provider varchar(20) NOT NULL,
  id_no varchar(40) DEFAULT '',
  name varchar(64) DEFAULT '',
  enddate date DEFAULT NULL,
  remark varchar(64) DEFAULT '',
  PRIMARY KEY (kd)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE provider_license ADD COLUMN IF NOT EXISTS startdate date NULL, ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '';
