-- 进价/成本价调整单审核: 新进价写入商品资料和单据供应商的进价 (商品价格调整单另写新售价与新会员价), 单头记审核人
DELIMITER //
CREATE PROCEDURE up_adjustcost_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND IFNULL(cost_new, 0) <= 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '新进价必须大于零!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi ON adjust_chi.code = commodity.code SET commodity.costprice = adjust_chi.cost_new WHERE adjust_chi.id = as_id;
  UPDATE provider_price INNER JOIN adjust_chi ON adjust_chi.code = provider_price.code INNER JOIN adjust_fath ON adjust_fath.id = adjust_chi.id AND adjust_fath.provider = provider_price.provider
    SET provider_price.costprice = adjust_chi.cost_new WHERE adjust_chi.id = as_id;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code INNER JOIN adjust_fath f ON f.id = c.id AND f.bill_type = '商品价格调整单'
    SET commodity.price = IF(c.price_new > 0, c.price_new, commodity.price), commodity.memprice = IF(c.memp_new > 0, c.memp_new, commodity.memprice) WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
