-- 帮助文件目录: 每个窗口的帮助标题与文件 (帮助目录窗口向支持服务器读, 不分公司)
CREATE TABLE sys_help (
  code varchar(20) NOT NULL,
  title varchar(64) NOT NULL DEFAULT '',
  window varchar(64) NOT NULL DEFAULT '',
  filename varchar(255) NOT NULL DEFAULT '',
  md5 varchar(40) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
