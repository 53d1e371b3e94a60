-- 卡类-类别积分设置单审核: 明细的类别积分倍率按单头卡类写入积分规则, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_integral_sort_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(type, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请选择卡类!';
  END IF;
  REPLACE INTO vip_integral_sort (type, sort, integral, startdate, enddate, billid)
    SELECT adjust_fath.type, adjust_chi.code, adjust_chi.integral, adjust_fath.startdate, adjust_fath.enddate, as_id
    FROM adjust_chi INNER JOIN adjust_fath ON adjust_fath.id = adjust_chi.id WHERE adjust_chi.id = as_id AND adjust_chi.code <> '';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
