-- 商品资料与价格类单据的审核/取消审核过程: 商品状态、配料表、商品部门、门店商品属性、售价、客户价格、批发加点、口味小料
DROP PROCEDURE IF EXISTS up_commodity_delete_verify;
DROP PROCEDURE IF EXISTS up_commodity_acc_verify;
DROP PROCEDURE IF EXISTS up_commodity_acc_rollback;
DROP PROCEDURE IF EXISTS up_dataset_verify;
DROP PROCEDURE IF EXISTS up_depart_modify_verify;
DROP PROCEDURE IF EXISTS up_permission_verify;
DROP PROCEDURE IF EXISTS up_commodity_pos_verify;
DROP PROCEDURE IF EXISTS up_commodity_pos_rollback;
DROP PROCEDURE IF EXISTS up_clientprice_verify;
DROP PROCEDURE IF EXISTS up_batchrate_verify;
DROP PROCEDURE IF EXISTS up_commodity_set_verify;
DROP PROCEDURE IF EXISTS up_commodity_set_rollback;
DELIMITER //
-- 资料删除申请单审核: 明细商品置为删除 (还有库存的不能删除), 单头记审核人
CREATE PROCEDURE up_commodity_delete_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM commodity_req_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM cur_stock s INNER JOIN commodity_req_chi c ON c.code = s.code WHERE c.id = as_id GROUP BY s.code HAVING SUM(s.amount) <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '商品还有库存,不能删除!';
  END IF;
  UPDATE commodity INNER JOIN commodity_req_chi c ON c.code = commodity.code SET commodity.state = '删除' WHERE c.id = as_id;
  UPDATE commodity_req_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品资料配料表审核: 明细的配料项目 (code) 与内容 (item_target) 写入商品 (单头 provider) 的配料表, 单头记审核人
CREATE PROCEDURE up_commodity_acc_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND IFNULL(provider, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有商品!';
  END IF;
  REPLACE INTO commodity_acc (code, no, bill_type, item, message, state)
    SELECT f.provider, c.code, '商品资料配料表', c.item_source, IFNULL(c.item_target, ''), IF(c.state = '禁用', '禁用', '正常')
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品资料配料表取消审核: 本单的配料项目停用, 清除审核人
CREATE PROCEDURE up_commodity_acc_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE commodity_acc INNER JOIN adjust_fath f ON f.provider = commodity_acc.code INNER JOIN adjust_chi c ON c.id = f.id AND c.code = commodity_acc.no
    SET commodity_acc.state = '禁用' WHERE f.id = as_id AND commodity_acc.bill_type = '商品资料配料表';
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 商品部门设置单审核: 明细商品进入单头部门 (或 moreitem 所列部门) 的经营商品 (sell_data); 类型为商品部门撤除时撤出未发生销售的商品; 单头记审核人
CREATE PROCEDURE up_dataset_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_fath f INNER JOIN sys_depart d ON d.code = f.depart OR (IFNULL(f.depart, '') = '' AND FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem))) WHERE f.id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请选择部门!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND type = '商品部门撤除') THEN
    DELETE sell_data FROM sell_data INNER JOIN adjust_chi c ON c.code = sell_data.code INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_depart d ON d.code = sell_data.depart AND d.organ_code = sell_data.organ AND (d.code = f.depart OR (IFNULL(f.depart, '') = '' AND FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem))))
      WHERE c.id = as_id AND sell_data.amount = 0 AND sell_data.sellmoney = 0;
  ELSE
    INSERT IGNORE INTO sell_data (organ, depart, busdate, code, provider)
      SELECT d.organ_code, d.code, IFNULL(f.busdate, CURDATE()), c.code, IF(c.provider <> '', c.provider, IFNULL(m.provider, ''))
      FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id LEFT JOIN commodity m ON m.code = c.code
        INNER JOIN sys_depart d ON d.code = f.depart OR (IFNULL(f.depart, '') = '' AND FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem)))
      WHERE c.id = as_id AND c.code <> '';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品部门修正单审核: 单头门店中明细商品从原部门 (item_source) 改到新部门 (item_target), 经营商品与库存一并转过去; 单头记审核人
CREATE PROCEDURE up_depart_modify_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_organ varchar(20);
  SELECT IF(IFNULL(organ, '') = '', organ_code, organ) INTO ls_organ FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '';
  IF ls_organ IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND (IFNULL(item_source, '') = '' OR IFNULL(item_target, '') = '' OR item_source = item_target)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '原部门或新部门无效!';
  END IF;
  UPDATE IGNORE sell_data INNER JOIN adjust_chi c ON c.code = sell_data.code AND c.item_source = sell_data.depart
    SET sell_data.depart = c.item_target WHERE c.id = as_id AND sell_data.organ = ls_organ;
  UPDATE cur_stock INNER JOIN adjust_chi c ON c.code = cur_stock.code AND c.item_source = cur_stock.depart
    SET cur_stock.depart = c.item_target WHERE c.id = as_id AND cur_stock.organ = ls_organ;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 订货属性调整单审核: 按单头类型把新值 (item_target) 写入单头门店明细商品的订货属性/进销状态/调价权限/订货状态, 单头记审核人
CREATE PROCEDURE up_permission_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_type, ls_organ varchar(20);
  SELECT type, IF(IFNULL(organ, '') = '', organ_code, organ) INTO ls_type, ls_organ FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '';
  IF ls_type IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF ls_type NOT IN ('订货属性', '进销状态', '调价权限', '订货状态') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请选择调整类型!';
  END IF;
  UPDATE sell_data INNER JOIN adjust_chi c ON c.code = sell_data.code
    SET sell_data.ordersite = IF(ls_type = '订货属性', c.item_target, sell_data.ordersite),
      sell_data.style = IF(ls_type = '进销状态', c.item_target, sell_data.style),
      sell_data.modiprice = IF(ls_type = '调价权限', c.item_target, sell_data.modiprice),
      sell_data.ordertype = IF(ls_type = '订货状态', c.item_target, sell_data.ordertype)
    WHERE c.id = as_id AND sell_data.organ = ls_organ;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 收银机商品设置 (及快捷配送商品设置) 审核: 新售价、新会员价写入商品资料, 单头记审核人
CREATE PROCEDURE up_commodity_pos_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code
    SET commodity.price = IF(c.price_new > 0, c.price_new, commodity.price), commodity.memprice = IF(c.memp_new > 0, c.memp_new, commodity.memprice)
    WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 收银机商品设置取消审核: 改过的商品恢复原售价、原会员价, 清除审核人
CREATE PROCEDURE up_commodity_pos_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code
    SET commodity.price = IF(c.price_new > 0, c.price_old, commodity.price), commodity.memprice = IF(c.memp_new > 0, c.memp_old, commodity.memprice)
    WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 客户调价单审核: 新价格写入单头客户 (provider, 没有时 moreitem 所列客户) 的客户价 (client_comm.organ 为空), 单头记审核人
CREATE PROCEDURE up_clientprice_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND price_new > 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '客户价格无效!';
  END IF;
  REPLACE INTO client_comm (client, organ, code, corpid, price, remark)
    SELECT IF(IFNULL(f.provider, '') <> '', f.provider, b.code), '', c.code, as_corpid, c.price_new, as_id
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id
      LEFT JOIN batch_client b ON IFNULL(f.provider, '') = '' AND FIND_IN_SET(b.code, TRIM(BOTH ',' FROM f.moreitem))
    WHERE c.id = as_id AND c.price_new > 0 AND (IFNULL(f.provider, '') <> '' OR b.code IS NOT NULL);
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入客户!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 批发配送加点设置审核: 明细 (按单头类型为商品编号或商品类别) 的新加价率写入 moreitem 所列门店 (没有时单据门店) 的批发加点, 单头记审核人
CREATE PROCEDURE up_batchrate_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND type IN ('商品编号', '商品类别')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或类型无效!';
  END IF;
  REPLACE INTO batch_comm (bill_type, type, provider, code, rate, billid)
    SELECT '批发配送加点设置', f.type, o.code, c.code, IFNULL(c.price_new, 0), as_id
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_organ o ON IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) = '', o.code = f.organ_code, FIND_IN_SET(o.code, TRIM(BOTH ',' FROM f.moreitem)))
    WHERE c.id = as_id AND c.code <> '';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 食品口味设置表审核: 单头类型 (provider: 商品/供应商/类别) 选中的商品 (明细 barcode 为商品、供应商或类别) 得到明细第 code 项口味小料 (item_target) 写入配料表, 单头记审核人
CREATE PROCEDURE up_commodity_set_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND provider IN ('商品', '供应商', '类别')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有设置类型!';
  END IF;
  REPLACE INTO commodity_acc (code, no, bill_type, item, message, state)
    SELECT m.code, c.code, '食品口味设置表', IFNULL(c.item_source, ''), c.item_target, '正常'
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id INNER JOIN commodity m
      ON (f.provider = '商品' AND m.code = c.barcode) OR (f.provider = '供应商' AND m.provider = c.barcode) OR (f.provider = '类别' AND m.sort LIKE CONCAT(c.barcode, '%'))
    WHERE c.id = as_id AND c.code <> '' AND c.barcode <> '' AND c.item_target <> '';
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有有效的口味明细!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 食品口味设置表取消审核: 本单写入的口味项目停用, 清除审核人
CREATE PROCEDURE up_commodity_set_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE commodity_acc INNER JOIN adjust_chi c ON c.code = commodity_acc.no AND c.item_target = commodity_acc.message INNER JOIN adjust_fath f ON f.id = c.id INNER JOIN commodity m ON m.code = commodity_acc.code
    AND ((f.provider = '商品' AND m.code = c.barcode) OR (f.provider = '供应商' AND m.provider = c.barcode) OR (f.provider = '类别' AND m.sort LIKE CONCAT(c.barcode, '%')))
    SET commodity_acc.state = '禁用' WHERE f.id = as_id AND commodity_acc.bill_type = '食品口味设置表';
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
