-- 机构的批发客户: 客户在各机构的信用额度与余额
CREATE TABLE batch_organ (
  client varchar(20) NOT NULL,
  organ varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  branch_id varchar(20) NOT NULL DEFAULT '',
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  credit decimal(14,2) NOT NULL DEFAULT 0,
  balance decimal(14,2) NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (client, organ)
) DEFAULT CHARSET=utf8mb4;
