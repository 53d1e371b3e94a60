DROP TABLE IF EXISTS adjust_acc;
-- 调价单附表: 限时特价、生鲜分时段的时段行 (item_source 起, item_target 止)
CREATE TABLE adjust_acc (
  id varchar(20) NOT NULL,
  nd decimal(12,2) NOT NULL DEFAULT 0,
  kd varchar(40) NOT NULL DEFAULT '',
  tick bigint NOT NULL DEFAULT 0,
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  amount decimal(12,2) NOT NULL DEFAULT 0,
  item_source time DEFAULT NULL,
  item_target time DEFAULT NULL,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, kd)
) DEFAULT CHARSET=utf8mb4;
