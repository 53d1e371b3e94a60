-- 素材库的商品组成 (商品资料(关联单据) 双击提取组成时向素材库读, 不分公司): 条码 mbarcode 的商品由 amount 个条码 cbarcode 的商品组成
CREATE TABLE commodity_material (
  mbarcode varchar(20) NOT NULL,
  cbarcode varchar(20) NOT NULL,
  amount decimal(14,3) NOT NULL DEFAULT 0,
  PRIMARY KEY (mbarcode, cbarcode)
) DEFAULT CHARSET=utf8mb4;
