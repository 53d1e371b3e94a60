-- 电子称(散货)商品
CREATE TABLE sh_tld (
  code varchar(20) NOT NULL,
  plu varchar(10) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
