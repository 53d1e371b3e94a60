-- 商品建档/删除申请单明细
CREATE TABLE commodity_req_chi (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  main_barcode varchar(20) NOT NULL DEFAULT '',
  spec varchar(32) NOT NULL DEFAULT '',
  unit varchar(8) NOT NULL DEFAULT '',
  nature varchar(8) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL DEFAULT '',
  price decimal(12,2) NOT NULL DEFAULT 0,
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
-- 建档申请单明细: 行标识 kd (新商品编码在校验时才有), 顺序, 会员价, 毛利率, 类别, 校验状态 (新增/修改)
ALTER TABLE commodity_req_chi ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS tick decimal(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS memprice decimal(12,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS mlv decimal(8,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS sort varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS state varchar(8) NOT NULL DEFAULT '',
  ALTER COLUMN code SET DEFAULT '', DROP PRIMARY KEY, ADD PRIMARY KEY (id, code, kd);
