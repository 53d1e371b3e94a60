-- 供应商证照图片: 每个供应商每张图片 (文件内容 MD5 为 kd) 一行, 文件存于 Picture\db<corpid>\provider\<path>
DROP TABLE IF EXISTS provider_pics;
CREATE TABLE provider_pics (
  corpid varchar(20) NOT NULL DEFAULT '',
  provider varchar(20) NOT NULL,
  no varchar(20) NOT NULL DEFAULT '',
  name varchar(128) NOT NULL DEFAULT '',
  parm varchar(255) NOT NULL DEFAULT '',
  path varchar(128) NOT NULL DEFAULT '',
  type varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  operator varchar(20) NOT NULL DEFAULT '',
  kd varchar(40) NOT NULL,
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (provider, kd)
) DEFAULT CHARSET=utf8mb4;
