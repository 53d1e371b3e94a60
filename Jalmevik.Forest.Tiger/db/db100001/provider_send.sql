-- 单据发给供应商的记录 (订货单、退货单邮件): state 为 已发送
CREATE TABLE provider_send (
  kd varchar(40) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(32) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL DEFAULT '',
  senddate datetime DEFAULT NULL,
  recdate datetime DEFAULT NULL,
  FACETYPE varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  workstation varchar(64) NOT NULL DEFAULT '',
  state varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  moditime timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (kd)
) DEFAULT CHARSET=utf8mb4;
