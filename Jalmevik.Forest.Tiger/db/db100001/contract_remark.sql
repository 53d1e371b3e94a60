-- 合同条款备注
DROP TABLE IF EXISTS contract_remark;
CREATE TABLE contract_remark (
  id varchar(32) NOT NULL,
  line_no int NOT NULL DEFAULT 1,
  corpid varchar(20) NOT NULL DEFAULT '',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (id, line_no)
) DEFAULT CHARSET=utf8mb4;
