-- 服装商品的尺码与颜色: 款号 (code) 的每个尺码或颜色一行 (nd 为行号)
CREATE TABLE commodity_size (
  nd int NOT NULL AUTO_INCREMENT,
  id varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  size varchar(20) NOT NULL DEFAULT '',
  color varchar(20) NOT NULL DEFAULT '',
  main_barcode varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (nd),
  KEY code (code)
) DEFAULT CHARSET=utf8mb4;
