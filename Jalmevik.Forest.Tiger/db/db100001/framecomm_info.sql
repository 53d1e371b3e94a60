-- 货架商品: 商品在货架 (frame) 上的陈列期间, 由陈列单 (billid) 排定
DROP TABLE IF EXISTS framecomm_info;
CREATE TABLE framecomm_info (
  nd int NOT NULL AUTO_INCREMENT,
  billid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  frame varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  startdate date NOT NULL,
  enddate date NOT NULL,
  manager varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (nd),
  KEY code (code)
) DEFAULT CHARSET=utf8mb4;
