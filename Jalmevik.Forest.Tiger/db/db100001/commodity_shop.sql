DROP TABLE IF EXISTS commodity_shop;
-- 门店经营商品: 门店 organ 经营的商品 code, sort_px='Y' 为参加价格带排面
CREATE TABLE commodity_shop (
  organ varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  sort_px char(1) NOT NULL DEFAULT 'N',
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
