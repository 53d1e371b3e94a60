-- 全场折扣促销单审核: 明细商品按折扣率 (百分比) 写入促销商品, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_shopagio_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (IFNULL(agio, 0) <= 0 OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '折扣率或促销日期无效!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, startdate, enddate, bill_type, organ)
    SELECT adjust_chi.id, '', adjust_chi.code, ROUND(adjust_chi.price_old * adjust_fath.agio / 100, 2), adjust_fath.startdate, adjust_fath.enddate, adjust_fath.bill_type, adjust_fath.organ_code
    FROM adjust_chi INNER JOIN adjust_fath ON adjust_fath.id = adjust_chi.id WHERE adjust_chi.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
