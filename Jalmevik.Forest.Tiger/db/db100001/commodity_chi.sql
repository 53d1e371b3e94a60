-- 组合商品明细: 整件/组装商品 id 由 amount 个单品 code 组成
CREATE TABLE commodity_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  amount decimal(12,3) NOT NULL DEFAULT 1,
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE commodity_chi ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS remark varchar(255) NOT NULL DEFAULT '';
