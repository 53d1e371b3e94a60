-- 凭证模板服务器的推荐模板 (凭证模板设置 推荐设置 向模板服务器读已审核的, 不分公司): 模板号即单据类别
CREATE TABLE kd_voucher_set_fath (
  id varchar(40) NOT NULL,
  billtype varchar(20) NOT NULL DEFAULT '',
  bill_type varchar(20) NOT NULL DEFAULT '',
  jyfs varchar(8) NOT NULL DEFAULT '',
  acctype varchar(8) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  verifier varchar(20) DEFAULT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
CREATE TABLE kd_voucher_set_chi (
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
-- 进货单: 借 库存商品, 贷 应付账款 (含税进价)
INSERT INTO kd_voucher_set_fath (id, billtype, verifier, remark) VALUES ('进货单', '进货单', 'SYSTEM', '通用模板');
INSERT INTO kd_voucher_set_chi (id, no, code, fdc, source, type) VALUES ('进货单', 1, '1405', 'D', '含税进价', '门店'), ('进货单', 2, '2202', 'C', '含税进价', '往来单位');
