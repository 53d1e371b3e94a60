-- 服装商品的尺码与颜色 (id 为款号, code 为单品编码)
CREATE TABLE commodity_size (
  id varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  size varchar(20) NOT NULL DEFAULT '',
  color varchar(20) NOT NULL DEFAULT '',
  main_barcode varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  nd int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, code)
) DEFAULT CHARSET=utf8mb4;
