-- 职员与普通用户 (type 用户); moreitem 列出可登录的门店
CREATE TABLE personnel (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  name varchar(32) NOT NULL DEFAULT '',
  password varchar(64) DEFAULT NULL,
  nature varchar(64) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  type varchar(8) NOT NULL DEFAULT '',
  state varchar(8) DEFAULT '正常',
  moreitem varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE personnel ADD COLUMN IF NOT EXISTS pur_group varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS receive_group varchar(20) NOT NULL DEFAULT '';
-- 操作员的门店 (分店操作权限的 继承权限/权限复制 在其中 state 正常 的操作员与门店间复制权限): 各用户及其所属门店
CREATE OR REPLACE VIEW operator_organ AS SELECT code, organ, IFNULL(state, '正常') AS state FROM personnel WHERE IFNULL(type, '用户') IN ('用户', '');
