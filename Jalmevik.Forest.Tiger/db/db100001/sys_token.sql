-- 接口令牌: parm 为 AppSecrect 加密的接口设置(JSON 数组, 每项一个 type)
CREATE TABLE sys_token (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  type varchar(40) NOT NULL DEFAULT '',
  parm text,
  PRIMARY KEY (corpid, organ, type)
) DEFAULT CHARSET=utf8mb4;
