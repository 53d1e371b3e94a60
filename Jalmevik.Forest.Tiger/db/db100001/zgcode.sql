-- 综购码档案: 门店的综购码与其包含的类别
CREATE TABLE zgcode (
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  sortlist varchar(255) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
