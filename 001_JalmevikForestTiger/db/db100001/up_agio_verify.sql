-- 商品促销单审核 (自主打折、近效期、会员特价等): 明细新售价写入促销商品, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_agio_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
proc: BEGIN
  IF EXISTS (SELECT 1 FROM msadjust_fath WHERE id = as_id) THEN
    CALL up_buysend_verify(as_corpid, as_id, as_operator);
    LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND price_new > 0) OR EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND enddate < startdate) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销价格或促销日期无效!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, startdate, enddate, bill_type, organ, kd)
    SELECT adjust_chi.id, '', adjust_chi.code, adjust_chi.price_new, adjust_fath.startdate, adjust_fath.enddate, adjust_fath.bill_type, adjust_fath.organ_code, UUID()
    FROM adjust_chi INNER JOIN adjust_fath ON adjust_fath.id = adjust_chi.id WHERE adjust_chi.id = as_id AND adjust_chi.price_new > 0;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
