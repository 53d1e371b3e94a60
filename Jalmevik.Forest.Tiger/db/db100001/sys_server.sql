-- 各门店的服务器地址
CREATE TABLE sys_server (
  corpid varchar(20) NOT NULL,
  organ varchar(20) NOT NULL,
  host varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid, organ)
) DEFAULT CHARSET=utf8mb4;
