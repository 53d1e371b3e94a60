-- 凭证模板单头 (bill_505): 每个单据类别一张, 审核后用于生成凭证
CREATE TABLE kd_voucher_set_fath (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(40) NOT NULL,
  billtype varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  jyfs varchar(8) NOT NULL DEFAULT '',
  acctype varchar(8) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  busdate date DEFAULT NULL,
  organ_code varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  recdate datetime DEFAULT NULL,
  verifier varchar(20) DEFAULT NULL,
  ver_date datetime DEFAULT NULL,
  treasurer varchar(20) DEFAULT NULL,
  tre_date datetime DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
