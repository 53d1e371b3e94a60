-- 供应商资料修正单审核: 按单头修改项目把新值写入供应商资料, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_provider_modify_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_type varchar(20);
  SELECT type INTO ls_type FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '';
  IF ls_type IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE provider INNER JOIN adjust_chi ON adjust_chi.code = provider.code
    SET provider.name = IF(ls_type = '名称', adjust_chi.item_target, provider.name),
      provider.address = IF(ls_type = '地址', adjust_chi.item_target, provider.address),
      provider.phone = IF(ls_type = '电话', adjust_chi.item_target, provider.phone),
      provider.fax = IF(ls_type = '传真', adjust_chi.item_target, provider.fax),
      provider.account = IF(ls_type = '银行帐号', adjust_chi.item_target, provider.account),
      provider.bank = IF(ls_type = '开户行', adjust_chi.item_target, provider.bank),
      provider.credit = IF(ls_type = '信用等级', adjust_chi.item_target, provider.credit),
      provider.order_type = IF(ls_type = '送货方式', adjust_chi.item_target, provider.order_type)
    WHERE adjust_chi.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
