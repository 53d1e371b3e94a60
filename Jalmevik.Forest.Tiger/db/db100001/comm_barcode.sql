-- 商品条码 (一个商品可有多个)
CREATE TABLE comm_barcode (
  code varchar(20) NOT NULL,
  barcode varchar(20) NOT NULL,
  PRIMARY KEY (barcode),
  KEY code (code)
) DEFAULT CHARSET=utf8mb4;
ALTER TABLE comm_barcode ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS remark varchar(64) NOT NULL DEFAULT '';
