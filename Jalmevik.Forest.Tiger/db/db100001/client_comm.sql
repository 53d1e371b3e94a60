-- 客户商品供价 (organ 为空: 客户价; 否则为分店供价)
CREATE TABLE client_comm (
  client varchar(20) NOT NULL,
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  price decimal(12,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (client, organ, code)
) DEFAULT CHARSET=utf8mb4;
-- 客户最后销售价 (批发销售按最后销售价取价)
ALTER TABLE client_comm ADD COLUMN IF NOT EXISTS last_price decimal(12,2) NOT NULL DEFAULT 0;
