-- 商品售价变更单审核: 新售价与新会员价写入商品资料, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_msadjust_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi ON adjust_chi.code = commodity.code
    SET commodity.price = IF(adjust_chi.price_new > 0, adjust_chi.price_new, commodity.price), commodity.memprice = IF(adjust_chi.memp_new > 0, adjust_chi.memp_new, commodity.memprice)
    WHERE adjust_chi.id = as_id AND (adjust_chi.price_new > 0 OR adjust_chi.memp_new > 0);
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
