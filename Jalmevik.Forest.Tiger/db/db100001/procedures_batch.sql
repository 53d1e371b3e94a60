-- 批发与客户单据的审核/取消审核过程: 库存与库存流水 (cur_stock, account), 客户往来 (account_client)
DROP PROCEDURE IF EXISTS up_batch_client_post;
DROP PROCEDURE IF EXISTS up_batchsale_verify;
DROP PROCEDURE IF EXISTS up_batchsale_rollback;
DROP PROCEDURE IF EXISTS up_batchreced_verify;
DROP PROCEDURE IF EXISTS up_batchreced_rollback;
DROP PROCEDURE IF EXISTS up_softsale_verify;
DROP PROCEDURE IF EXISTS up_clientorder_verify;
DROP PROCEDURE IF EXISTS up_clientorder_rollback;
DROP PROCEDURE IF EXISTS up_clientaccept_treasurer;
DELIMITER //
-- 客户往来: 单据售价金额按 ai_sign 记入客户 (单头 client, 没有时取 provider) 的发生额
CREATE PROCEDURE up_batch_client_post(IN as_corpid varchar(20), IN as_id varchar(20), IN ai_sign int, IN as_resume varchar(20))
BEGIN
  UPDATE billdata_chi SET sum_sell = ROUND(amount * price, 2) WHERE id = as_id AND sum_sell = 0;
  INSERT INTO account_client (corpid, voucher, bill_type, busdate, organ, client, resume, occur_sum, sum_fee, sum_paid, resu, remark)
    SELECT as_corpid, f.id, f.bill_type, f.busdate, f.organ_code, IF(f.client = '', f.provider, f.client), as_resume, ai_sign * IFNULL(SUM(c.sum_sell), 0), 0, 0, 0, f.remark
    FROM billdata_fath f LEFT JOIN billdata_chi c ON c.id = f.id WHERE f.id = as_id GROUP BY f.id;
END //
-- 批发出库单审核: 出库部门减库存, 记批发配送流水, 售价金额记入客户往来; 单头记审核人
CREATE PROCEDURE up_batchsale_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND client = '' AND provider = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入客户!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '批发配送');
  CALL up_batch_client_post(as_corpid, as_id, 1, '批发出库');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 批发出库单取消审核: 冲回库存、流水与客户往来, 清除审核人 (已结算的单不能取消)
CREATE PROCEDURE up_batchsale_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_client WHERE voucher = as_id AND sum_paid <> 0) OR EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), 1, '批发配送');
  DELETE FROM account WHERE billid = as_id;
  DELETE FROM account_client WHERE voucher = as_id;
  UPDATE billdata_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 批发退货单审核: 退回部门 (import) 加库存, 记批发退货流水, 售价金额冲减客户往来; 单头记审核人
CREATE PROCEDURE up_batchreced_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '批发退货');
  CALL up_batch_client_post(as_corpid, as_id, -1, '批发退货');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 批发退货单取消审核: 冲回库存、流水与客户往来, 清除审核人
CREATE PROCEDURE up_batchreced_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_client WHERE voucher = as_id AND sum_paid <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), -1, '批发退货');
  DELETE FROM account WHERE billid = as_id;
  DELETE FROM account_client WHERE voucher = as_id;
  UPDATE billdata_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 软件销售单审核 (软件不占库存): 售价金额记入客户往来, 单头记审核人
CREATE PROCEDURE up_softsale_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND amount <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品数量!';
  END IF;
  CALL up_batch_client_post(as_corpid, as_id, 1, '软件销售');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 客户订货申请单审核: 须有客户、收货部门与订货数量, 明细按进价与客户价计金额, 单头记审核人 (审核后的申请单供批发出库引用)
CREATE PROCEDURE up_clientorder_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND (provider = '' OR import = '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入客户与收货部门!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND amount > 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品数量!';
  END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = ROUND(amount * client_price, 2) WHERE id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 客户订货申请单取消审核: 已被引用 (已处理) 的不能取消, 清除审核人
CREATE PROCEDURE up_clientorder_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '' AND IFNULL(treasurer, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、未审核或已处理!';
  END IF;
  UPDATE billdata_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 客户验收单转销售单: 按验收明细生成客户批发销售单 (sell_fath/sell_chi, 单号取 bill_072 的计数), 验收单记审核人与处理人, 返回新单号
CREATE PROCEDURE up_clientaccept_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_prefix, ls_id varchar(20);
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND bill_type = '客户验收单') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '验收单不存在!';
  END IF;
  SELECT CONCAT(SUBSTRING(f.organ_code, 3), LEFT(IFNULL((SELECT message FROM system_config WHERE code = 'bill_072' LIMIT 1), 'PF'), 2), DATE_FORMAT(CURDATE(), '%y%m%d'))
    INTO ls_prefix FROM billdata_fath f WHERE f.id = as_id;
  INSERT INTO unpointx.sys_billid (corpid, bill_code, prefix, num) VALUES (as_corpid, 'bill_072', ls_prefix, LAST_INSERT_ID(1))
    ON DUPLICATE KEY UPDATE num = LAST_INSERT_ID(num + 1);
  SET ls_id = CONCAT(ls_prefix, LPAD(LAST_INSERT_ID(), 4, '0'));
  INSERT INTO sell_fath (id, corpid, bill_type, organ, client, busdate, recdate, operator, remark, export)
    SELECT ls_id, as_corpid, '客户批发销售单', f.organ_code, IF(f.client = '', f.provider, f.client), CURDATE(), NOW(), as_operator, CONCAT('验收单:', as_id), f.import
    FROM billdata_fath f WHERE f.id = as_id;
  INSERT INTO sell_chi (id, code, barcode, amount, price, costprice, batch_price, sum_sell)
    SELECT ls_id, code, MAX(barcode), SUM(amount), MAX(price), MAX(costprice), MAX(price), ROUND(SUM(amount * price), 2)
    FROM billdata_chi WHERE id = as_id GROUP BY code;
  UPDATE billdata_fath SET verifier = IF(IFNULL(verifier, '') = '', as_operator, verifier), ver_date = IFNULL(ver_date, NOW()), treasurer = as_operator, tre_date = NOW() WHERE id = as_id;
  SELECT ls_id;
END //
DELIMITER ;
