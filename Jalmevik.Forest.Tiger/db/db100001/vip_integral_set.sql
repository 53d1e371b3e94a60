DROP TABLE IF EXISTS vip_integral_set;
-- 会员积分规则: 每个门店 (organ) 每个商品类别 (sort) 消费满 integral_line 元积 integral 分
CREATE TABLE vip_integral_set (
  organ varchar(20) NOT NULL,
  sort varchar(20) NOT NULL,
  integral_line decimal(12,2) NOT NULL DEFAULT 1,
  integral decimal(8,2) NOT NULL DEFAULT 1,
  notes varchar(64) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (organ, sort)
) DEFAULT CHARSET=utf8mb4;
