-- 收银机自定义参数: code 参数、title 标题、style 编辑方式 (d_dddw 为下拉)、message 取值、defvalue 缺省值
DROP TABLE IF EXISTS sys_config;
CREATE TABLE sys_config (
  code varchar(40) NOT NULL,
  title varchar(64) NOT NULL DEFAULT '',
  style varchar(20) NOT NULL DEFAULT '',
  message varchar(255) NOT NULL DEFAULT '',
  defvalue varchar(255) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  sort int NOT NULL DEFAULT 0,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
