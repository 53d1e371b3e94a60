-- 门店上下传时间设置 (电商发送时间、价签发送): 每种 type 每个门店 depart 一行
DROP TABLE IF EXISTS ms_updown;
CREATE TABLE ms_updown (
  type varchar(32) NOT NULL,
  depart varchar(20) NOT NULL,
  tbname varchar(64) NOT NULL DEFAULT '',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (type, depart)
) DEFAULT CHARSET=utf8mb4;
