-- 收银机键位图: 每台收银机每个功能的按键 (keycode) 与键名 (keytag)
CREATE TABLE keymap (
  corpid varchar(20) NOT NULL DEFAULT '',
  posid varchar(20) NOT NULL,
  code varchar(20) NOT NULL,
  program varchar(64) NOT NULL DEFAULT '',
  notes varchar(64) NOT NULL DEFAULT '',
  keycode int DEFAULT NULL,
  keytag varchar(32) DEFAULT NULL,
  type varchar(16) NOT NULL DEFAULT '',
  state int NOT NULL DEFAULT 0,
  PRIMARY KEY (posid, code)
) DEFAULT CHARSET=utf8mb4;
