-- 会员卡: 卡面号、内部卡号、累计积分与状态
CREATE TABLE vip_cards (
  card_id varchar(32) NOT NULL,
  card_face varchar(32) NOT NULL DEFAULT '',
  integral_all decimal(14,2) NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (card_id),
  KEY card_face (card_face)
) DEFAULT CHARSET=utf8mb4;
