-- 联营成本对帐单生成: 门店一个供应商在日期段内每天每部门每合同的联营/租赁销售 (account) 生成一张未审核的对帐单, 返回新单号 (逗号分隔)
DROP PROCEDURE IF EXISTS up_shopsell_data_genarate;
DELIMITER //
CREATE PROCEDURE up_shopsell_data_genarate(IN as_corpid varchar(20), IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_operator varchar(20), IN as_start varchar(10), IN as_end varchar(10))
BEGIN
  DECLARE ld_busdate date;
  DECLARE ls_depart, ls_id varchar(20);
  DECLARE ls_contract varchar(32);
  DECLARE ls_ids text DEFAULT '';
  DECLARE lb_done int DEFAULT 0;
  DECLARE cur_bill CURSOR FOR SELECT a.busdate, a.depart, a.contractid FROM account a
    WHERE a.busdate >= as_start AND a.busdate <= as_end AND a.organ = as_organ AND a.depart LIKE CONCAT(as_depart, '%') AND a.provider = as_provider
      AND a.resume IN ('销售', '销售退货') AND a.jyfs IN ('联营', '租赁')
      AND NOT EXISTS (SELECT 1 FROM shopsell_fath f WHERE f.busdate = a.busdate AND f.provider = a.provider AND f.organ = a.organ AND f.depart = a.depart AND f.contractid = a.contractid AND f.bill_type = '联营成本对帐单')
    GROUP BY a.busdate, a.depart, a.contractid;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET lb_done = 1;
  IF IFNULL(as_provider, '') = '' OR IFNULL(as_organ, '') = '' THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入门店和供应商!';
  END IF;
  OPEN cur_bill;
  lp: LOOP
    FETCH cur_bill INTO ld_busdate, ls_depart, ls_contract;
    IF lb_done = 1 THEN LEAVE lp; END IF;
    SET ls_id = CONCAT(SUBSTRING(as_organ, 3), IFNULL((SELECT LEFT(message, 2) FROM system_config WHERE code = 'bill_025'), ''), DATE_FORMAT(NOW(), '%y%m%d'));
    INSERT INTO unpointx.sys_billid(corpid, bill_code, prefix, num) VALUES(as_corpid, 'bill_025', ls_id, LAST_INSERT_ID(1)) ON DUPLICATE KEY UPDATE num = LAST_INSERT_ID(num + 1);
    SET ls_id = CONCAT(ls_id, LPAD(LAST_INSERT_ID(), 4, '0'));
    INSERT INTO shopsell_fath(id, corpid, bill_type, organ_code, organ, depart, provider, contractid, busdate, startdate, enddate, operator, recdate)
      VALUES(ls_id, as_corpid, '联营成本对帐单', as_organ, as_organ, ls_depart, as_provider, ls_contract, ld_busdate, ld_busdate, ld_busdate, as_operator, NOW());
    INSERT INTO shopsell_chi(id, code, amount, sum_source, contractrate, rate, sum_cost)
      SELECT ls_id, a.code, SUM(a.amount), SUM(a.sum_price), m.rate, m.rate, SUM(a.sum_cost) FROM account a JOIN commodity m ON m.code = a.code
      WHERE a.busdate = ld_busdate AND a.organ = as_organ AND a.depart = ls_depart AND a.provider = as_provider AND a.contractid = ls_contract
        AND a.resume IN ('销售', '销售退货') AND a.jyfs IN ('联营', '租赁')
      GROUP BY a.code, m.rate;
    SET ls_ids = IF(ls_ids = '', ls_id, CONCAT(ls_ids, ',', ls_id));
  END LOOP;
  CLOSE cur_bill;
  SELECT ls_ids;
END //
DELIMITER ;
-- 收银员权限设置单审核: 明细收银员的功能清单 (provider_list) 写入收银员权限; 收银机售卡设置、卖场档口设置审核: 已审核的单据即设置 (收银机按门店与期间读取); 档口取消审核
DROP PROCEDURE IF EXISTS up_receiver_pur_verify;
DROP PROCEDURE IF EXISTS up_salecards_verify;
DROP PROCEDURE IF EXISTS up_zgset_verify;
DROP PROCEDURE IF EXISTS up_zgset_rollback;
DROP PROCEDURE IF EXISTS up_adjust_setting_verify;
DELIMITER //
CREATE PROCEDURE up_adjust_setting_verify(IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有明细!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_receiver_pur_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_adjust_setting_verify(as_id, as_operator);
  REPLACE INTO receiver_pur (corpid, code, pur_grade, remark, moditime)
    SELECT as_corpid, code, provider_list, remark, NOW() FROM adjust_chi WHERE id = as_id;
END //
CREATE PROCEDURE up_salecards_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_adjust_setting_verify(as_id, as_operator); END //
CREATE PROCEDURE up_zgset_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20)) BEGIN CALL up_adjust_setting_verify(as_id, as_operator); END //
CREATE PROCEDURE up_zgset_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
-- 收银员缴款表: 日期段内某店 (前缀)、某收银机 (空为全部) 的付款与找钱按日、店、收银员、收银机、付款方式汇总 (含已过帐流水), 退货记为退货金额, 每个收银员的付款小票数记为来客数 (recnum)
DROP PROCEDURE IF EXISTS up_repo_receiver_new;
DROP PROCEDURE IF EXISTS up_repo_receiver;
DELIMITER //
CREATE PROCEDURE up_repo_receiver_new(IN as_startdate datetime, IN as_enddate datetime, IN as_organ varchar(20), IN as_cxfs varchar(20), IN as_type varchar(20), IN as_posid varchar(20))
BEGIN
  WITH s AS (
    SELECT DATE(w.selldate) AS busdate, d.organ, w.receid AS code, w.posid, w.receipt, w.type, w.payment, w.sum_sell
    FROM (SELECT selldate, posid, receid, receipt, type, payment, depart, sum_sell FROM sell_waste_day
          UNION ALL SELECT selldate, posid, receid, receipt, type, payment, depart, sum_sell FROM sell_waste_all) w
      JOIN sys_depart d ON d.code = w.depart
    WHERE w.selldate >= DATE(as_startdate) AND w.selldate < DATE_ADD(DATE(as_enddate), INTERVAL 1 DAY)
      AND d.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND (IFNULL(as_posid, '') = '' OR w.posid = as_posid) AND w.type IN ('付款', '找钱', '退货'))
  SELECT s.busdate, s.organ, s.code, IFNULL(MAX(p.name), '') AS name, s.posid, IF(s.type = '退货', '退货金额', s.payment) AS payment, SUM(s.sum_sell) AS sum_sell, 0 AS recnum
    FROM s LEFT JOIN personnel p ON p.code = s.code GROUP BY s.busdate, s.organ, s.code, s.posid, IF(s.type = '退货', '退货金额', s.payment)
  UNION ALL
  SELECT s.busdate, s.organ, s.code, IFNULL(MAX(p.name), ''), s.posid, '来客数', 0, COUNT(DISTINCT s.receipt)
    FROM s LEFT JOIN personnel p ON p.code = s.code WHERE s.type = '付款' GROUP BY s.busdate, s.organ, s.code, s.posid;
END //
CREATE PROCEDURE up_repo_receiver(IN as_startdate datetime, IN as_enddate datetime, IN as_organ varchar(20), IN as_cxfs varchar(20), IN as_type varchar(20), IN as_posid varchar(20))
BEGIN
  CALL up_repo_receiver_new(as_startdate, as_enddate, as_organ, as_cxfs, as_type, as_posid);
END //
DELIMITER ;
-- 收银日期调整单审核: 明细所列销售流水 (sell_waste_day.kd = acckd) 的销售日期改为单头业务日期 (时刻不变); 取消审核: 恢复明细记下的原销售时间
DROP PROCEDURE IF EXISTS up_selldate_verify;
DROP PROCEDURE IF EXISTS up_selldate_rollback;
DELIMITER //
CREATE PROCEDURE up_selldate_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM shopsell_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND busdate IS NOT NULL) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有业务日期!';
  END IF;
  UPDATE sell_waste_day w INNER JOIN shopsell_chi c ON c.acckd = w.kd AND c.id = as_id INNER JOIN shopsell_fath f ON f.id = c.id
    SET w.selldate = TIMESTAMP(DATE(f.busdate), TIME(c.selldate)) WHERE c.acckd <> '';
  UPDATE shopsell_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_selldate_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM shopsell_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE sell_waste_day w INNER JOIN shopsell_chi c ON c.acckd = w.kd AND c.id = as_id SET w.selldate = c.selldate WHERE c.acckd <> '';
  UPDATE shopsell_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
