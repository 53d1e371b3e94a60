-- 商品图片: 商品资料与图片路径 (state 禁用为已替换)
CREATE TABLE commodity_image (
  code varchar(20) NOT NULL,
  kd varchar(40) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  barcode varchar(20) NOT NULL DEFAULT '',
  name varchar(64) NOT NULL DEFAULT '',
  spec varchar(32) NOT NULL DEFAULT '',
  unit varchar(8) NOT NULL DEFAULT '',
  size varchar(20) NOT NULL DEFAULT '',
  color varchar(20) NOT NULL DEFAULT '',
  producer varchar(64) NOT NULL DEFAULT '',
  grade varchar(20) NOT NULL DEFAULT '',
  costprice decimal(14,4) NOT NULL DEFAULT 0,
  price decimal(12,2) NOT NULL DEFAULT 0,
  mark varchar(20) NOT NULL DEFAULT '',
  path varchar(255) NOT NULL DEFAULT '',
  url varchar(255) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  tick int NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (code, kd)
) DEFAULT CHARSET=utf8mb4;
