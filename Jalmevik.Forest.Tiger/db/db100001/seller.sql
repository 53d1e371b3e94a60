DROP TABLE IF EXISTS seller;
-- 营业员: 所在门店与柜组
CREATE TABLE seller (
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  name varchar(32) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
