-- 校园卡持卡人名单 (Excel 导入)
CREATE TABLE campus_list (
  corpid varchar(20) NOT NULL,
  card_face varchar(32) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  mobile varchar(20) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  remark varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (corpid, card_face)
) DEFAULT CHARSET=utf8mb4;
