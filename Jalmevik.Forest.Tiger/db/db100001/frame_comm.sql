DROP TABLE IF EXISTS frame_comm;
-- 商品货架位置 (按门店)
CREATE TABLE frame_comm (
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  frame varchar(20) NOT NULL DEFAULT '',
  moditime datetime DEFAULT NULL,
  PRIMARY KEY (organ, code)
) DEFAULT CHARSET=utf8mb4;
