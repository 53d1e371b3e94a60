-- 营业员商品: 每店每个商品自 startdate 起由营业员 manager 负责, rate 为提成比例
DROP TABLE IF EXISTS frame_dtl;
CREATE TABLE frame_dtl (
  nd int NOT NULL AUTO_INCREMENT,
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  manager varchar(20) NOT NULL DEFAULT '',
  rate decimal(6,2) DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  PRIMARY KEY (nd),
  KEY code (organ, code)
) DEFAULT CHARSET=utf8mb4;
