-- 系统代码 (class 02 为功能)
CREATE TABLE code_sys (
  class varchar(8) NOT NULL,
  code varchar(40) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (class, code)
) DEFAULT CHARSET=utf8mb4;
