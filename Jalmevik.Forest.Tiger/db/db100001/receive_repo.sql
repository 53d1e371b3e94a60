-- 收银员对帐表: 每日每店每收银员的各付款方式应交金额 (up_receive_repo_genarate 从销售流水生成)
CREATE TABLE receive_repo (
  busdate date NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL DEFAULT '',
  name varchar(32) NOT NULL DEFAULT '',
  sum_cash decimal(14,2) NOT NULL DEFAULT 0,
  sum_xyk decimal(14,2) NOT NULL DEFAULT 0,
  sum_alipay decimal(14,2) NOT NULL DEFAULT 0,
  sum_wzf decimal(14,2) NOT NULL DEFAULT 0,
  sum_other decimal(14,2) NOT NULL DEFAULT 0,
  recnum int NOT NULL DEFAULT 0,
  sum_reced decimal(14,2) NOT NULL DEFAULT 0,
  sum_all decimal(14,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (busdate, organ, code)
) DEFAULT CHARSET=utf8mb4;
-- 收银员缴款单按付款方式读未缴款的收款: payment、sum_sell、代金券/折扣券的 sum_ticket 与缴款单号 billid
ALTER TABLE receive_repo ADD COLUMN IF NOT EXISTS payment varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS sum_sell decimal(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sum_ticket decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS billid varchar(20) NOT NULL DEFAULT '';
-- 收银员实缴金额
ALTER TABLE receive_repo ADD COLUMN IF NOT EXISTS sum_acc decimal(14,2) NOT NULL DEFAULT 0;
