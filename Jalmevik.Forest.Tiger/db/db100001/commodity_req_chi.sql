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
-- 建档申请单明细从素材提取的商品属性: 包装、产地、商标、件装数、保质天数、进项税率、扣率、会员毛利率、PLU号
ALTER TABLE commodity_req_chi ADD COLUMN IF NOT EXISTS package varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS producer varchar(64) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS mark varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS conversion decimal(12,3) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS keepday int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS incometax decimal(6,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS rate decimal(6,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS hymlv decimal(8,2) DEFAULT NULL, ADD COLUMN IF NOT EXISTS plu int DEFAULT NULL;
