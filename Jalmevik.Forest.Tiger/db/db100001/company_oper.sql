-- 超级用户所属公司
CREATE TABLE company_oper (
  company varchar(20) NOT NULL,
  operator varchar(20) NOT NULL,
  PRIMARY KEY (company, operator)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO company_oper (company, operator) VALUES ('100001', 'admin');
