-- 凭证模板分录: 科目 code, 借贷 fdc (D/C), 金额来源 source, 辅助核算 type/type1/type2
CREATE TABLE kd_voucher_set_chi (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(40) NOT NULL,
  no int NOT NULL,
  code varchar(40) NOT NULL DEFAULT '',
  fdc varchar(2) NOT NULL DEFAULT '',
  notes varchar(255) NOT NULL DEFAULT '',
  source varchar(255) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  type1 varchar(20) NOT NULL DEFAULT '',
  type2 varchar(20) NOT NULL DEFAULT '',
  sort int NOT NULL DEFAULT 0,
  PRIMARY KEY (id, no)
) DEFAULT CHARSET=utf8mb4;
