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
