-- 电子称: 秤号 code、IP 与端口、所属服务器 serverid、追加类别 moresort; lastdate 为最后下传时间
DROP TABLE IF EXISTS sh_scale;
CREATE TABLE sh_scale (
  code int NOT NULL,
  corpid varchar(20) NOT NULL DEFAULT '',
  name varchar(40) NOT NULL DEFAULT '',
  ip varchar(40) NOT NULL DEFAULT '',
  port int NOT NULL DEFAULT 0,
  serverid varchar(20) NOT NULL DEFAULT '',
  moresort varchar(255) NOT NULL DEFAULT '',
  lastdate datetime DEFAULT NULL,
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
