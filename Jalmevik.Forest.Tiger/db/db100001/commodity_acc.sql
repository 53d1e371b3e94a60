-- 商品配料/口味项目: 商品 (code) 的第 no 项 item, 附加说明 message
CREATE TABLE commodity_acc (
  code varchar(20) NOT NULL,
  no varchar(20) NOT NULL,
  bill_type varchar(32) NOT NULL DEFAULT '',
  item varchar(64) NOT NULL DEFAULT '',
  message varchar(255) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code, no)
) DEFAULT CHARSET=utf8mb4;
