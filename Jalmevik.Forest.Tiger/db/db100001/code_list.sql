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
-- 费用项目与付款方式费率: option1 为金额或费率, unit 单位, option3_c 收取方式, option4_c 费用类别
ALTER TABLE code_list ADD COLUMN IF NOT EXISTS option1 decimal(12,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS unit varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS option3_c varchar(80) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS option4_c varchar(80) NOT NULL DEFAULT '';
-- 付款方式设置 (w_payment_feeset) 保存的说明
ALTER TABLE code_list ADD COLUMN IF NOT EXISTS notes varchar(255) NOT NULL DEFAULT '';
