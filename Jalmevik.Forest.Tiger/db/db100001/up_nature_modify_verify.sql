-- 商品性质变更单审核: 商品改为新经营方式, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_nature_modify_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi ON adjust_chi.code = commodity.code
    SET commodity.nature = adjust_chi.item_target
    WHERE adjust_chi.id = as_id AND adjust_chi.item_target <> '';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
