-- 代码表: class 为代码类别 (如 wt 为在线支付接口), option1_c 等为附加值
CREATE TABLE code_list (
  corpid varchar(20) NOT NULL DEFAULT '',
  class varchar(20) NOT NULL,
  code varchar(40) NOT NULL,
  name varchar(80) NOT NULL DEFAULT '',
  option1_c varchar(80) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (class, code)
) DEFAULT CHARSET=utf8mb4;
