-- 单据财务确认: state 1 为已确认, -1 为收方复核失败 (调拨失败重发 重传时置回 0, 记 moditime)
DROP TABLE IF EXISTS bill_treasurer;
CREATE TABLE bill_treasurer (
  id varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  state int NOT NULL DEFAULT 0,
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  treasurer varchar(20) NOT NULL DEFAULT '',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (id, bill_type)
) DEFAULT CHARSET=utf8mb4;
