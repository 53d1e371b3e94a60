-- 全场折扣促销单审核: 明细商品按折扣率 (百分比) 写入促销部门 (单头部门, 或 moreitem 所列门店/部门, 或单据门店的部门) 的促销商品, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_shopagio_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (IFNULL(agio, 0) <= 0 OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '折扣率或促销日期无效!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, startdate, enddate, bill_type, organ, kd)
    SELECT adjust_chi.id, d.code, adjust_chi.code, ROUND(adjust_chi.price_old * adjust_fath.agio / 100, 2), adjust_fath.startdate, adjust_fath.enddate, adjust_fath.bill_type, d.organ_code, UUID()
    FROM adjust_chi INNER JOIN adjust_fath ON adjust_fath.id = adjust_chi.id
      INNER JOIN sys_depart d ON d.state = '正常' AND IF(IFNULL(adjust_fath.depart, '') <> '', d.code = adjust_fath.depart, IF(TRIM(BOTH ',' FROM IFNULL(adjust_fath.moreitem, '')) <> '',
        FIND_IN_SET(d.organ_code, TRIM(BOTH ',' FROM adjust_fath.moreitem)) OR FIND_IN_SET(d.code, TRIM(BOTH ',' FROM adjust_fath.moreitem)), d.organ_code = adjust_fath.organ_code))
    WHERE adjust_chi.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
