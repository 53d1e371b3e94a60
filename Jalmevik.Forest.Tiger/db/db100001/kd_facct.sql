-- 会计科目: type 为辅助核算类别, value 为税率科目的税率
CREATE TABLE kd_facct (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(40) NOT NULL,
  name varchar(80) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  value varchar(20) NOT NULL DEFAULT '',
  grade int NOT NULL DEFAULT 1,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
