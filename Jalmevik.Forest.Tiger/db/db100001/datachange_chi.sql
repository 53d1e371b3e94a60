-- 报表行生成单据的请求明细: 所选报表行的商品, 每行一个
CREATE TABLE datachange_chi (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL,
  line_no int NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  barcode varchar(20) DEFAULT NULL,
  PRIMARY KEY (id, line_no)
) DEFAULT CHARSET=utf8mb4;
