-- 通用会计科目: 会计科目 (w_facct_set) 的 导入通用会计科目 从设置服务器 ([ServerInfo] ConfigHost, 端口 7299) 读取
CREATE TABLE kd_facct (
  corpid varchar(20) NOT NULL DEFAULT '',
  code varchar(40) NOT NULL,
  name varchar(80) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  value varchar(20) NOT NULL DEFAULT '',
  grade int NOT NULL DEFAULT 1,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO kd_facct (code, name, type, grade) VALUES
  ('1001', '库存现金', '', 1), ('1002', '银行存款', '', 1), ('1122', '应收账款', '客户', 1), ('1123', '预付账款', '供应商', 1),
  ('1221', '其他应收款', '', 1), ('1405', '库存商品', '门店', 1), ('2202', '应付账款', '供应商', 1), ('2203', '预收账款', '客户', 1),
  ('2221', '应交税费', '', 1), ('222101', '应交增值税', '', 2), ('6001', '主营业务收入', '门店', 1), ('6051', '其他业务收入', '', 1),
  ('6401', '主营业务成本', '门店', 1), ('6601', '销售费用', '', 1), ('6603', '财务费用', '', 1);
