-- 单据号 (凭证生成用): 前缀 + 序号补足到长度, 序号取自 unpointx.sys_billid, 与应用服务器 GetServerBillid 同一计数
DELIMITER //
CREATE FUNCTION uf_get_billid(as_corpid varchar(20), as_code varchar(40), as_title varchar(60), ai_length int) RETURNS varchar(60)
MODIFIES SQL DATA
BEGIN
  INSERT INTO unpointx.sys_billid(corpid, bill_code, prefix, num) VALUES (as_corpid, as_code, as_title, LAST_INSERT_ID(1))
    ON DUPLICATE KEY UPDATE num = LAST_INSERT_ID(num + 1);
  RETURN CONCAT(as_title, LPAD(LAST_INSERT_ID(), GREATEST(1, ai_length - CHAR_LENGTH(as_title)), '0'));
END //
DELIMITER ;
