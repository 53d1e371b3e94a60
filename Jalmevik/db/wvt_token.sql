-- 公众号授权: 每个公司一行, 存接口令牌和已创建的微信会员卡
CREATE DATABASE IF NOT EXISTS wxvip2 DEFAULT CHARACTER SET utf8mb4;
CREATE TABLE IF NOT EXISTS wxvip2.wvt_token (
  code varchar(32) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  corpid int NOT NULL DEFAULT 0,
  access_token varchar(512) NOT NULL DEFAULT '',
  wxcardid varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
