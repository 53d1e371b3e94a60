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
