-- 单据财务确认: state 1 为已确认
DROP TABLE IF EXISTS bill_treasurer;
CREATE TABLE bill_treasurer (
  id varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  state int NOT NULL DEFAULT 0,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  PRIMARY KEY (id, bill_type)
) DEFAULT CHARSET=utf8mb4;
