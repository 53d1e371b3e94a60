-- 系统代码 (class 02 为功能)
CREATE TABLE code_sys (
  class varchar(8) NOT NULL,
  code varchar(40) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (class, code)
) DEFAULT CHARSET=utf8mb4;
-- 按键 (class KS: option1 为键值, name 为键名)
ALTER TABLE code_sys ADD COLUMN IF NOT EXISTS option1 int DEFAULT NULL;
INSERT INTO code_sys (class, code, name, option1) VALUES ('KS', '13', 'Enter', 13), ('KS', '27', 'Esc', 27), ('KS', '112', 'F1', 112), ('KS', '113', 'F2', 113),
  ('KS', '114', 'F3', 114), ('KS', '115', 'F4', 115), ('KS', '116', 'F5', 116), ('KS', '117', 'F6', 117), ('KS', '118', 'F7', 118), ('KS', '119', 'F8', 119);
-- 系统代码的公司 (jalmevik 为系统自带); 时段 (class HH: 00-23, 实时销售按小时统计)
ALTER TABLE code_sys ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '';
INSERT IGNORE INTO code_sys (corpid, class, code, name) VALUES ('jalmevik', 'HH', '00', '00时'), ('jalmevik', 'HH', '01', '01时'), ('jalmevik', 'HH', '02', '02时'), ('jalmevik', 'HH', '03', '03时'), ('jalmevik', 'HH', '04', '04时'), ('jalmevik', 'HH', '05', '05时'), ('jalmevik', 'HH', '06', '06时'), ('jalmevik', 'HH', '07', '07时'), ('jalmevik', 'HH', '08', '08时'), ('jalmevik', 'HH', '09', '09时'), ('jalmevik', 'HH', '10', '10时'), ('jalmevik', 'HH', '11', '11时'), ('jalmevik', 'HH', '12', '12时'), ('jalmevik', 'HH', '13', '13时'), ('jalmevik', 'HH', '14', '14时'), ('jalmevik', 'HH', '15', '15时'), ('jalmevik', 'HH', '16', '16时'), ('jalmevik', 'HH', '17', '17时'), ('jalmevik', 'HH', '18', '18时'), ('jalmevik', 'HH', '19', '19时'), ('jalmevik', 'HH', '20', '20时'), ('jalmevik', 'HH', '21', '21时'), ('jalmevik', 'HH', '22', '22时'), ('jalmevik', 'HH', '23', '23时');
-- 状态 (付款方式、称重条码等只取 '正常' 的)
ALTER TABLE code_sys ADD COLUMN IF NOT EXISTS state varchar(10) NOT NULL DEFAULT '正常';
-- 付款方式 (class 09: 收银机收款所记的付款方式名称, 付款方式费率按名称取其费率)
INSERT IGNORE INTO code_sys (corpid, class, code, name) VALUES ('jalmevik', '09', '01', '现金'), ('jalmevik', '09', '02', '信用卡'), ('jalmevik', '09', '03', '支付宝'), ('jalmevik', '09', '04', '微支付'), ('jalmevik', '09', '05', '翼支付'), ('jalmevik', '09', '06', '银联云闪付'), ('jalmevik', '09', '07', '提货卡'),
  ('jalmevik', '09', '08', '积分'), ('jalmevik', '09', '09', '代金券'), ('jalmevik', '09', '10', '折扣券'), ('jalmevik', '09', '11', '校园卡'), ('jalmevik', '09', '12', '团购'), ('jalmevik', '09', '13', '赊销'), ('jalmevik', '09', '14', '支票');
