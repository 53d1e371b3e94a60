-- 促销送券规则设置单审核: 每档满额 (costprice) 须大于 0, 送券/满省金额 (price) 大于 0 且满省不得超过满额, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_salefq_rule_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM salefq_chi WHERE id = as_id) OR EXISTS (SELECT 1 FROM salefq_chi INNER JOIN salefq_fath ON salefq_fath.id = salefq_chi.id
      WHERE salefq_chi.id = as_id AND (salefq_chi.costprice <= 0 OR salefq_chi.price <= 0 OR (salefq_fath.type = '满省' AND salefq_chi.price >= salefq_chi.costprice))) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '满额或券额无效!';
  END IF;
  UPDATE salefq_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
