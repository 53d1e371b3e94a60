-- 客户费用、软件款、销售调整、合同修正、积分兑换规则、商品返利、生鲜分时段、特供价单据的审核/取消审核过程与门店供应商商品报表
DROP PROCEDURE IF EXISTS up_fee_client_post;
DROP PROCEDURE IF EXISTS up_service_fee_verify;
DROP PROCEDURE IF EXISTS up_service_fee_rollback;
DROP PROCEDURE IF EXISTS up_software_fee_verify;
DROP PROCEDURE IF EXISTS up_software_fee_rollback;
DROP PROCEDURE IF EXISTS up_sell_pre_verify;
DROP PROCEDURE IF EXISTS up_contract_modify_verify;
DROP PROCEDURE IF EXISTS up_integral_pay_verify;
DROP PROCEDURE IF EXISTS up_commodity_rate_verify;
DROP PROCEDURE IF EXISTS up_freshxs_verify;
DROP PROCEDURE IF EXISTS up_repo_provider_comm;
DROP PROCEDURE IF EXISTS up_specicost_verify;
DELIMITER //
-- 费用单记入客户往来: 每个客户 (明细 provider) 的金额合计按 ai_paid 记为费用 (0) 或已收款 (1), 单头记审核人
CREATE PROCEDURE up_fee_client_post(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN ai_paid int, IN as_resume varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM fee_chi WHERE id = as_id AND money <> 0 AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有客户费用!';
  END IF;
  INSERT INTO account_client (corpid, voucher, bill_type, busdate, organ, client, contractid, resume, occur_sum, sum_fee, sum_paid, resu, remark)
    SELECT as_corpid, f.id, IFNULL(f.bill_type, ''), IFNULL(f.busdate, CURDATE()), IF(f.organ = '', f.organ_code, f.organ), c.provider, MAX(IFNULL(c.contractid, '')), as_resume, 0,
      IF(ai_paid = 0, SUM(c.money), 0), IF(ai_paid = 1, SUM(c.money), 0), 0, f.remark
    FROM fee_chi c INNER JOIN fee_fath f ON f.id = c.id WHERE c.id = as_id AND c.provider <> '' GROUP BY f.id, c.provider;
  UPDATE fee_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 客户费用收取登记单审核: 各客户的费用记入客户往来
CREATE PROCEDURE up_service_fee_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_client_post(as_corpid, as_id, as_operator, 0, '客户费用');
END //
-- 客户费用收取登记单取消审核: 删除本单的客户往来 (已结算的不能取消), 清除审核人
CREATE PROCEDURE up_service_fee_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_client WHERE voucher = as_id AND resu <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  DELETE FROM account_client WHERE voucher = as_id;
  UPDATE fee_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 软件款收取登记单审核: 各客户所收软件款记入客户往来的已收款
CREATE PROCEDURE up_software_fee_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_client_post(as_corpid, as_id, as_operator, 1, '软件款');
END //
-- 软件款收取登记单取消审核: 同客户费用
CREATE PROCEDURE up_software_fee_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_service_fee_rollback(as_corpid, as_id, as_operator);
END //
-- 销售小票调整通知单审核: 与销售单相同, 明细记入销售数据
CREATE PROCEDURE up_sell_pre_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_sell_verify(as_corpid, as_id, as_operator);
END //
-- 供应商合同修正单审核: 按单头修改项目把新值 (item_target) 写入明细合同 (code) 的开始日期、结束日期或执行门店, 单头记审核人
CREATE PROCEDURE up_contract_modify_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_type varchar(20);
  SELECT type INTO ls_type FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '';
  IF ls_type IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF ls_type IN ('开始日期', '结束日期') AND EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND STR_TO_DATE(item_target, '%Y-%m-%d') IS NULL) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '修正后的日期无效!';
  END IF;
  IF ls_type = '开始日期' THEN
    UPDATE contract INNER JOIN adjust_chi c ON c.code = contract.id SET contract.startdate = c.item_target, contract.begindate = c.item_target WHERE c.id = as_id;
  ELSEIF ls_type = '结束日期' THEN
    UPDATE contract INNER JOIN adjust_chi c ON c.code = contract.id SET contract.enddate = c.item_target WHERE c.id = as_id;
  ELSEIF ls_type = '合同执行机构' THEN
    UPDATE contract_organ INNER JOIN adjust_chi c ON c.code = contract_organ.id
      SET contract_organ.state = IF(FIND_IN_SET(contract_organ.organ, REPLACE(TRIM(BOTH ',' FROM c.item_target), ' ', '')), '正常', '禁用') WHERE c.id = as_id;
    INSERT IGNORE INTO contract_organ (id, organ, corpid, startdate, enddate, state)
      SELECT c.code, o.code, as_corpid, k.startdate, k.enddate, '正常'
      FROM adjust_chi c INNER JOIN contract k ON k.id = c.code INNER JOIN sys_organ o ON FIND_IN_SET(o.code, REPLACE(TRIM(BOTH ',' FROM c.item_target), ' ', ''))
      WHERE c.id = as_id;
  ELSE
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请设置修改项目!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品积分兑换规则设定 (及会员积分支付设置) 审核: 商品行的兑换积分 (integral, 没有时取新售价) 按门店与日期写入积分兑换规则;
-- 档次行 (会员积分支付设置与返利兑换的 001, 002 ..., 由窗口编排) 不是商品, 是单据自己的规则; 单据须有明细, 单头记审核人
CREATE PROCEDURE up_integral_pay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '兑换日期无效!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND code <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有明细!';
  END IF;
  REPLACE INTO integral_info (organ, code, billid, spec_price, startdate, enddate)
    SELECT o.code, c.code, as_id, IF(c.integral > 0, c.integral, IFNULL(c.price_new, 0)), f.startdate, f.enddate
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id INNER JOIN commodity m ON m.code = c.code
      INNER JOIN sys_organ o ON IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) = '', o.code = f.organ_code, FIND_IN_SET(o.code, TRIM(BOTH ',' FROM f.moreitem)))
    WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品返利调整单 (bill_273) 审核: 明细的返利率 rate 记为单头供应商 (全公司 organ='') 的商品扣率, 合同号记入 id
CREATE PROCEDURE up_commodity_rate_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有供应商!';
  END IF;
  INSERT INTO provider_price (code, provider, organ, rate, id, state)
    SELECT c.code, f.provider, '', IFNULL(c.rate, 0), IFNULL(f.contractid, ''), '正常'
    FROM adjust_fath f INNER JOIN adjust_chi c ON c.id = f.id WHERE f.id = as_id AND c.code <> ''
  ON DUPLICATE KEY UPDATE rate = VALUES(rate), id = VALUES(id), state = '正常';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 生鲜分时段规则 (bill_255) 审核: 商品的时段价 price_new 按门店与日期记入促销价格 (时段在 adjust_acc)
CREATE PROCEDURE up_freshxs_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '生鲜分时段规则');
END //
-- 门店供应商商品报表: 每个供应商与门店的商品数、有/无销售的商品数、期间内新建的商品数 (与报表双击明细同一口径)
CREATE PROCEDURE up_repo_provider_comm(IN as_provider varchar(20), IN as_organ varchar(20), IN as_startdate date, IN as_enddate date)
BEGIN
  SELECT p.code AS provider, p.name, o.code AS organ, o.name AS organ_name, COUNT(*) AS nums,
    SUM(EXISTS (SELECT 1 FROM sell_data s WHERE s.code = c.code AND s.organ = o.code AND s.busdate BETWEEN IFNULL(as_startdate, '2000-01-01') AND IFNULL(as_enddate, '2099-12-31'))) AS coms,
    SUM(NOT EXISTS (SELECT 1 FROM sell_data s WHERE s.code = c.code AND s.organ = o.code AND s.busdate BETWEEN IFNULL(as_startdate, '2000-01-01') AND IFNULL(as_enddate, '2099-12-31'))) AS date_1,
    SUM(IFNULL(c.recdate >= as_startdate AND c.recdate < DATE_ADD(as_enddate, INTERVAL 1 DAY), 0)) AS nums1
  FROM provider p INNER JOIN commodity c ON c.provider = p.code OR EXISTS (SELECT 1 FROM provider_price pp WHERE pp.provider = p.code AND pp.code = c.code AND pp.organ = '')
    INNER JOIN sys_organ o ON IFNULL(as_organ, '') IN ('', o.code)
  WHERE IFNULL(as_provider, '') IN ('', p.code)
  GROUP BY p.code, p.name, o.code, o.name ORDER BY p.code, o.code;
END //
-- 特供价通知单 (bill_045) 审核: 明细的特供价 spec_costprice (未录时新供价 cost_new) 按门店与日期记入特供价 (每行一个 kd), 连同供应商与合同 (明细没有合同时为单头的合同)
CREATE PROCEDURE up_specicost_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND enddate >= startdate) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或特供日期无效!';
  END IF;
  REPLACE INTO specicost_info (id, billid, kd, organ, code, provider, contractid, spec_costprice, startdate, enddate)
    SELECT as_id, as_id, UUID(), o.code, c.code, IF(IFNULL(c.provider, '') = '', IFNULL(f.provider, ''), c.provider), IF(IFNULL(c.contractid, '') = '', IFNULL(f.contractid, ''), c.contractid), IF(IFNULL(c.spec_costprice, 0) > 0, c.spec_costprice, c.cost_new), f.startdate, f.enddate
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_organ o ON IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) = '', o.code = f.organ_code, FIND_IN_SET(o.code, TRIM(BOTH ',' FROM f.moreitem)))
    WHERE c.id = as_id AND c.code <> '' AND IF(IFNULL(c.spec_costprice, 0) > 0, c.spec_costprice, IFNULL(c.cost_new, 0)) > 0;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
