-- 报表行生成单据的请求头 (DataWindowGenerateBillInfo 写入, up_exchange_process 按它生成单据): 请求号 (时间戳)、命令 (补货/订货/撤柜/退货)、请求门店、部门
CREATE TABLE datachange_fath (
  corpid varchar(20) NOT NULL DEFAULT '',
  id varchar(20) NOT NULL,
  command varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  export varchar(20) NOT NULL DEFAULT '',
  operator varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=utf8mb4;
