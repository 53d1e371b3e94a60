-- 促销(特价)商品: 部门、商品、起止日期
CREATE TABLE pop_info (
  id varchar(20) NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  price decimal(12,2) NOT NULL DEFAULT 0,
  startdate date DEFAULT NULL,
  enddate date DEFAULT NULL,
  PRIMARY KEY (id, depart, code)
) DEFAULT CHARSET=utf8mb4;
