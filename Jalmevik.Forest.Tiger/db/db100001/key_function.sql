-- 收银机功能 (state -1 为停用; 代码 13 固定为 Enter, wp 开头为钱包支付)
CREATE TABLE key_function (
  code varchar(20) NOT NULL,
  program varchar(64) NOT NULL DEFAULT '',
  notes varchar(64) NOT NULL DEFAULT '',
  type varchar(16) NOT NULL DEFAULT 'Function',
  state int NOT NULL DEFAULT 0,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
INSERT INTO key_function (code, program, notes) VALUES
  ('13', 'ue_enter', '确认'), ('27', 'ue_cancel', '取消'), ('F01', 'ue_amount', '数量'), ('F02', 'ue_price', '改价'),
  ('F03', 'ue_agio', '折扣'), ('F04', 'ue_pay', '付款'), ('F05', 'ue_hold', '挂单'), ('F06', 'ue_return', '退货');
