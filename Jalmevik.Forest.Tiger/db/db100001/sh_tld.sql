-- 电子称(散货)商品
CREATE TABLE sh_tld (
  code varchar(20) NOT NULL,
  plu varchar(10) NOT NULL DEFAULT '',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
-- 电子称 PLU 资料: 保质期 bzq, 计价方式 jjfs (0 称重 1 计件), 固定重量 gdzl
ALTER TABLE sh_tld ADD COLUMN IF NOT EXISTS corpid varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS bzq int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS jjfs int NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS gdzl decimal(10,3) NOT NULL DEFAULT 0;
