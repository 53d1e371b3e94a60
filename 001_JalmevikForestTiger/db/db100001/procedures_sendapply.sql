-- 要货处理: 要货申请单复核进待处理要货 (sendapply_info), 补齐待处理要货, 要货申请单按供应商转商品订货单
DROP PROCEDURE IF EXISTS up_sendapply_treasurer;
DROP PROCEDURE IF EXISTS up_set_sendapply_info;
DROP PROCEDURE IF EXISTS up_sendapply_toorder;
DELIMITER //
-- 复核: 已审核的要货申请单记复核人, 每个商品一行进待处理要货
CREATE PROCEDURE up_sendapply_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_organ varchar(20), IN as_kind varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND bill_type IN ('商品要货申请单', '门店要货申请单') AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '要货单不存在或未审核!';
  END IF;
  UPDATE billdata_fath SET treasurer = as_operator, tre_date = NOW() WHERE id = as_id;
  DELETE FROM sendapply_info WHERE id = as_id;
  INSERT INTO sendapply_info(id, organ, depart, code, busdate, bill_type, amount, state)
    SELECT f.id, f.organ, f.import, c.code, f.busdate, f.bill_type, SUM(c.amount), 1 FROM billdata_fath f JOIN billdata_chi c ON c.id = f.id
    WHERE f.id = as_id AND c.amount > 0 GROUP BY f.id, f.organ, f.import, c.code, f.busdate, f.bill_type;
END //
-- 近7天已复核的要货申请单, 未进待处理要货的补进
CREATE PROCEDURE up_set_sendapply_info()
BEGIN
  INSERT INTO sendapply_info(id, organ, depart, code, busdate, bill_type, amount, state)
    SELECT f.id, f.organ, f.import, c.code, f.busdate, f.bill_type, SUM(c.amount), 1 FROM billdata_fath f JOIN billdata_chi c ON c.id = f.id
    WHERE f.bill_type IN ('商品要货申请单', '门店要货申请单') AND IFNULL(f.treasurer, '') <> '' AND f.busdate >= DATE_ADD(CURDATE(), INTERVAL -7 DAY) AND c.amount > 0
      AND NOT EXISTS (SELECT 1 FROM sendapply_info s WHERE s.id = f.id)
    GROUP BY f.id, f.organ, f.import, c.code, f.busdate, f.bill_type;
END //
-- 转订单: 选中的要货申请单 (逗号分隔) 按商品供应商和收货部门 (要货单的调出部门, 没有时为要货部门) 各生成一张商品订货单, 返回订单号 (逗号分隔)
CREATE PROCEDURE up_sendapply_toorder(IN as_corpid varchar(20), IN as_billid text, IN as_operator varchar(20))
BEGIN
  DECLARE ls_provider, ls_depart, ls_organ, ls_id varchar(20);
  DECLARE ls_ids text DEFAULT '';
  DECLARE lb_done int DEFAULT 0;
  DECLARE cur_order CURSOR FOR SELECT DISTINCT m.provider, IF(f.export <> '', f.export, f.import), f.organ_code FROM billdata_fath f JOIN billdata_chi c ON c.id = f.id JOIN commodity m ON m.code = c.code
    WHERE FIND_IN_SET(f.id, as_billid) AND c.amount > 0;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET lb_done = 1;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE FIND_IN_SET(id, as_billid) AND (bill_type NOT IN ('商品要货申请单', '门店要货申请单') OR IFNULL(verifier, '') = '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '只有已审核的要货单才能转订单!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_chi c JOIN billdata_fath f ON f.id = c.id WHERE f.bill_type = '商品订货单' AND FIND_IN_SET(c.acceptid, as_billid)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '要货单已经转过订单!';
  END IF;
  OPEN cur_order;
  lp: LOOP
    FETCH cur_order INTO ls_provider, ls_depart, ls_organ;
    IF lb_done = 1 THEN LEAVE lp; END IF;
    SET ls_id = CONCAT(SUBSTRING(ls_organ, 3), IFNULL((SELECT LEFT(message, 2) FROM system_config WHERE code = 'bill_017'), ''), DATE_FORMAT(NOW(), '%y%m%d'));
    INSERT INTO unpointx.sys_billid(corpid, bill_code, prefix, num) VALUES(as_corpid, 'bill_017', ls_id, LAST_INSERT_ID(1)) ON DUPLICATE KEY UPDATE num = LAST_INSERT_ID(num + 1);
    SET ls_id = CONCAT(ls_id, LPAD(LAST_INSERT_ID(), 4, '0'));
    INSERT INTO billdata_fath(corpid, id, bill_type, busdate, recdate, organ, organ_code, import, provider, operator, remark)
      VALUES(as_corpid, ls_id, '商品订货单', CURDATE(), NOW(), ls_organ, ls_organ, ls_depart, ls_provider, as_operator, '要货单转订单');
    INSERT INTO billdata_chi(corpid, id, nd, code, barcode, provider, amount, price, costprice, sum_cost, sum_sell, acceptid)
      SELECT as_corpid, ls_id, ROW_NUMBER() OVER (ORDER BY c.code, f.id), c.code, IFNULL(m.main_barcode, ''), m.provider, SUM(c.amount), m.price, m.costprice, SUM(c.amount) * m.costprice, SUM(c.amount) * m.price, f.id
      FROM billdata_fath f JOIN billdata_chi c ON c.id = f.id JOIN commodity m ON m.code = c.code
      WHERE FIND_IN_SET(f.id, as_billid) AND c.amount > 0 AND m.provider = ls_provider AND IF(f.export <> '', f.export, f.import) = ls_depart AND f.organ_code = ls_organ
      GROUP BY f.id, c.code, m.main_barcode, m.provider, m.price, m.costprice;
    SET ls_ids = IF(ls_ids = '', ls_id, CONCAT(ls_ids, ',', ls_id));
  END LOOP;
  CLOSE cur_order;
  IF ls_ids = '' THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '要货单没有要货数量!';
  END IF;
  UPDATE sendapply_info SET state = 0 WHERE FIND_IN_SET(id, as_billid);
  SELECT ls_ids;
END //
DELIMITER ;
