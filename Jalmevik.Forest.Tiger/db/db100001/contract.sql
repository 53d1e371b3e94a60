-- 供应商合同
CREATE TABLE contract (
  id varchar(32) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  begindate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
-- 合同档案: 经营方式, 大类, 部门, 结算方式, 账户类型, 合同起止, 制单与审核
ALTER TABLE contract ADD COLUMN IF NOT EXISTS opstyle varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS bigsort varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS depart varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS balance varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acctype varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS startdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS busdate date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS operator varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS recdate datetime DEFAULT NULL, ADD COLUMN IF NOT EXISTS verifier varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS ver_date datetime DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS remark varchar(255) NOT NULL DEFAULT '';
