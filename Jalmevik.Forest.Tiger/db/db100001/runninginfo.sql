-- 运行信息 (class ON 为销售单位, BR 为门店支付通道状态)
CREATE TABLE runninginfo (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  class varchar(8) NOT NULL,
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  option1_c varchar(64) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  notes varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid, organ, class, code)
) DEFAULT CHARSET=utf8mb4;
