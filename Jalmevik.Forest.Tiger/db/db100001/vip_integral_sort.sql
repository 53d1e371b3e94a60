-- 会员卡类-类别积分规则 (bill_323 审核写入): 每消费一元按 integral 倍积分
CREATE TABLE vip_integral_sort (
  type varchar(20) NOT NULL,
  sort varchar(20) NOT NULL,
  integral decimal(8,2) NOT NULL DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  billid varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (type, sort)
) DEFAULT CHARSET=utf8mb4;
