-- 收银员
CREATE TABLE receiver (
  code varchar(20) NOT NULL,
  name varchar(32) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
