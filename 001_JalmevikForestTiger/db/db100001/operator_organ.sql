-- 操作员可登录的分店: 分店操作权限 的 继承权限/权限复制 在其中 state 正常 的操作员与分店间复制权限
CREATE TABLE operator_organ (
  code varchar(20) NOT NULL,
  organ varchar(20) NOT NULL,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code, organ)
) DEFAULT CHARSET=utf8mb4;
