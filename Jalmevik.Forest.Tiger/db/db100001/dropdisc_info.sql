DROP TABLE IF EXISTS dropdisc_info;
-- 降扣记录: 降扣申请单审核后, 门店商品在期间内的合同扣率与降后扣率
CREATE TABLE dropdisc_info (
  kd int NOT NULL AUTO_INCREMENT,
  billid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  provider varchar(20) NOT NULL DEFAULT '',
  contractrate decimal(8,2) NOT NULL DEFAULT 0,
  disc_rate decimal(8,2) NOT NULL DEFAULT 0,
  startdate date NOT NULL,
  enddate date NOT NULL,
  PRIMARY KEY (kd)
) DEFAULT CHARSET=utf8mb4;
