DROP TABLE IF EXISTS sendapply_info;
-- 待处理的要货: 门店 (organ) 审核后的要货申请每个商品一行, state=1 为待处理 (要货处理按门店汇总)
CREATE TABLE sendapply_info (
  id varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  busdate date DEFAULT NULL,
  bill_type varchar(20) NOT NULL DEFAULT '',
  amount decimal(14,3) NOT NULL DEFAULT 0,
  state int NOT NULL DEFAULT 1,
  searchkey varchar(64) NOT NULL DEFAULT '',
  UNIQUE KEY (organ, code, busdate, id)
) DEFAULT CHARSET=utf8mb4;
-- 要货处理(旧): 作废行 (state=-1, 单号 SYSTEM, 没有业务日期) 的发货门店 store_organ、摘要 resume、记录时间 recdate, 已分货 statu=1
ALTER TABLE sendapply_info ADD COLUMN IF NOT EXISTS store_organ varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS resume varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS recdate datetime DEFAULT NULL, ADD COLUMN IF NOT EXISTS statu int NOT NULL DEFAULT 0;
