-- 要货处理: 要货申请单复核进待处理要货 (sendapply_info), 补齐待处理要货, 要货申请单按供应商转商品订货单; 要货处理查询; 库存上下限、生鲜快速补货、验收入库管理、库存供应商调整单审核; 联营成本对帐单补齐明细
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
-- 要货处理查询: 所选门店 (# 或 ; 分隔) 近7天待处理要货 (已生成单据的除外), 未被别的处理锁定的行记本次处理号 (as_uuid); 发货方为要货单所要货的门店 (调出 export) 经营该商品的部门 (S2 先, 没有时为其管库存的部门; 没有调出门店时为要货部门)
-- 生成单据或作废的要货 (两个窗口都为它写 billdata_acc 行) 不再列出
-- 要货处理(旧) (没有 as_version): 按部门和商品汇总, 减去近7天 (按记录时间) 早先作废行 (state=-1 不带单号和日期) 的数量; 它按订货数量生成配送单, 所以配送处理的订货数量也是要货数量
DROP PROCEDURE IF EXISTS up_sendapply_process;
DELIMITER //
CREATE PROCEDURE up_sendapply_process(IN as_organ text, IN as_type varchar(20), IN as_operator varchar(20), IN as_option varchar(64), IN as_version varchar(20), IN as_uuid varchar(64))
BEGIN
  DECLARE lb_old int DEFAULT IFNULL(as_version, '') = '';
  UPDATE sendapply_info SET searchkey = as_uuid WHERE FIND_IN_SET(organ, REPLACE(REPLACE(as_organ, '#', ','), ';', ',')) AND (state = 1 AND busdate >= DATE_ADD(CURDATE(), INTERVAL -7 DAY) OR state = -1 AND recdate >= DATE_ADD(CURDATE(), INTERVAL -7 DAY)) AND searchkey IN ('', as_uuid);
  SELECT 1 AS ifchoosed, t.id, t.export, t.import, t.store_organ, t.provider, t.sortid, t.code, t.name, t.amount, IFNULL(k.amount, 0) AS stock_amou, IFNULL(k.amount, 0) AS vali_amou,
      IF(as_type = '订货处理' OR lb_old AND as_type = '配送处理', t.amount, 0) AS order_amou, IF(as_type = '配送处理', t.amount, 0) AS send_amou, t.amount AS cur_amou, t.depart, t.barcode, t.costprice, t.price, t.memprice, t.conversion, t.organ, '' AS contractid, t.barcode AS main_barcode, t.costprice AS imcomeprice
  FROM (SELECT u.*, IF(u.export_organ = '', u.depart, IFNULL((SELECT d.code FROM sys_depart d LEFT JOIN sell_data e ON e.organ = d.organ AND e.depart = d.code AND e.code = u.code
      WHERE d.organ = u.export_organ AND (e.code IS NOT NULL OR d.grade = '是') ORDER BY e.code IS NULL, d.nature <> 'S2', d.code LIMIT 1), u.export_organ)) AS export
    FROM (SELECT IF(lb_old, '', s.id) AS id, IFNULL(MAX(f.export), '') AS export_organ, s.depart AS import, IFNULL(o.store_organ, '') AS store_organ, m.provider, m.sort AS sortid, s.code, m.name,
      SUM(s.amount * s.state) AS amount, s.depart, s.organ, IFNULL(m.main_barcode, '') AS barcode, m.costprice, m.price, m.memprice, m.conversion
    FROM sendapply_info s JOIN commodity m ON m.code = s.code LEFT JOIN billdata_fath f ON f.id = s.id LEFT JOIN sys_organ o ON o.code = s.organ
    WHERE s.searchkey = as_uuid AND s.state <> 0 AND NOT EXISTS (SELECT 1 FROM billdata_acc a WHERE a.id = s.id AND a.code = s.code) GROUP BY IF(lb_old, '', s.id), s.depart, s.code HAVING SUM(s.amount * s.state) > 0) u) t
    LEFT JOIN (SELECT depart, code, SUM(amount) AS amount FROM cur_stock GROUP BY depart, code) k ON k.depart = t.export AND k.code = t.code
  ORDER BY t.export, t.import, t.code;
END //
DELIMITER ;
-- 库存上下限设置单 (bill_049)、常备库存设置单 (bill_070) 审核: 明细的新下限 price_new、新上限 memp_new (常备: state 是/否) 写入单头所列门店 (moreitem) 该商品的销售数据行;
-- 门店还没有该商品销售数据行时 (从未销售), 先在门店有其库存的部门 (没有时为门店管库存的部门, S2 先) 记一行当日无销售的; 门店经营它的各部门在统计期间 (门店现有的, 没有时近 30 天) 还没有其进销数据汇总的 (如商品部门设置单新加的) 记一行, 库存上下限报表读
DROP PROCEDURE IF EXISTS up_stock_set_verify;
DELIMITER //
CREATE PROCEDURE up_stock_set_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  DROP TEMPORARY TABLE IF EXISTS tmp_stock_set;
  CREATE TEMPORARY TABLE tmp_stock_set AS
    SELECT t.organ, t.depart, t.code FROM (SELECT o.code AS organ, c.code,
        (SELECT d.code FROM sys_depart d WHERE d.organ = o.code AND (d.grade = '是' OR EXISTS (SELECT 1 FROM cur_stock k WHERE k.depart = d.code AND k.code = c.code))
          ORDER BY NOT EXISTS (SELECT 1 FROM cur_stock k WHERE k.depart = d.code AND k.code = c.code), d.nature <> 'S2', d.code LIMIT 1) AS depart
      FROM adjust_fath f JOIN adjust_chi c ON c.id = f.id JOIN sys_organ o ON CONCAT(',', f.moreitem, ',') LIKE CONCAT('%,', o.code, ',%')
      WHERE f.id = as_id AND NOT EXISTS (SELECT 1 FROM sell_data s WHERE s.organ = o.code AND s.code = c.code)) t
    WHERE t.depart IS NOT NULL;
  INSERT INTO sell_data(organ, depart, busdate, code, provider, costprice)
    SELECT t.organ, t.depart, CURDATE(), t.code, m.provider, m.costprice FROM tmp_stock_set t JOIN commodity m ON m.code = t.code;
  INSERT IGNORE INTO commodity_data(organ, depart, code, startdate, enddate, last_jamou, date_jh)
    SELECT t.organ, t.depart, t.code, IFNULL(p.startdate, CURDATE() - INTERVAL 29 DAY), IFNULL(p.enddate, CURDATE()),
      IFNULL((SELECT a.amount FROM account a WHERE a.depart = t.depart AND a.code = t.code AND a.resume = '进货' ORDER BY a.busdate DESC, a.nd DESC LIMIT 1), 0),
      (SELECT MAX(a.busdate) FROM account a WHERE a.depart = t.depart AND a.code = t.code AND a.resume = '进货')
    FROM (SELECT DISTINCT s.organ, s.depart, s.code FROM sell_data s JOIN adjust_chi c ON c.code = s.code JOIN adjust_fath f ON f.id = c.id WHERE f.id = as_id AND CONCAT(',', f.moreitem, ',') LIKE CONCAT('%,', s.organ, ',%')) t
      LEFT JOIN (SELECT organ, MAX(startdate) AS startdate, MAX(enddate) AS enddate FROM commodity_data GROUP BY organ) p ON p.organ = t.organ;
  DROP TEMPORARY TABLE tmp_stock_set;
  UPDATE sell_data s JOIN adjust_chi c ON c.code = s.code JOIN adjust_fath f ON f.id = c.id
    SET s.min_stock = c.price_new, s.max_stock = c.memp_new, s.mast_stock = CASE c.state WHEN '是' THEN 1 WHEN '否' THEN 0 ELSE s.mast_stock END
    WHERE f.id = as_id AND CONCAT(',', f.moreitem, ',') LIKE CONCAT('%,', s.organ, ',%');
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
-- 生鲜快速补货商品单 (bill_178, 变价单) 审核: 明细的新售价、新会员价、新进价 (大于0的) 写入商品资料
DROP PROCEDURE IF EXISTS up_commodity_kjbh_verify;
DELIMITER //
CREATE PROCEDURE up_commodity_kjbh_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code
    SET commodity.price = IF(c.price_new > 0, c.price_new, commodity.price), commodity.memprice = IF(c.memp_new > 0, c.memp_new, commodity.memprice),
      commodity.costprice = IF(c.cost_new > 0, c.cost_new, commodity.costprice)
    WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
-- 商品验收入库管理单 (bill_064) 审核: 入库部门加库存, 记进货流水
DROP PROCEDURE IF EXISTS up_datachange_verify;
DELIMITER //
CREATE PROCEDURE up_datachange_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_accept_verify(as_corpid, as_id, as_operator);
END //
DELIMITER ;
-- 库存供应商调整单 (bill_117) 审核: 部门 (export, 没有时 import) 中明细商品的库存改记单头供应商与合同
DROP PROCEDURE IF EXISTS up_bill_stock_adjustprov;
DELIMITER //
CREATE PROCEDURE up_bill_stock_adjustprov(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND IFNULL(provider, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有供应商!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品!'; END IF;
  UPDATE cur_stock k JOIN billdata_fath f ON f.id = as_id AND k.depart = IF(IFNULL(f.export, '') <> '', f.export, f.import)
    SET k.provider = f.provider, k.contractid = IFNULL(f.contractid, '')
    WHERE k.code IN (SELECT code FROM billdata_chi WHERE id = as_id);
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
-- 联营成本对帐单生成后补齐明细: 单据 (as_id, 为空时全部未审核的) 明细的部门取单头, 售价、售价金额由销售金额得出
DROP PROCEDURE IF EXISTS up_set_billinfo;
DELIMITER //
CREATE PROCEDURE up_set_billinfo(IN as_id varchar(20))
BEGIN
  UPDATE shopsell_chi c JOIN shopsell_fath f ON f.id = c.id
    SET c.depart = IF(c.depart = '', f.depart, c.depart), c.sum_price = c.sum_source, c.price = IF(c.amount <> 0, ROUND(c.sum_source / c.amount, 2), c.price)
    WHERE f.bill_type = '联营成本对帐单' AND IFNULL(f.verifier, '') = '' AND (as_id IS NULL OR f.id = as_id);
END //
DELIMITER ;
DROP PROCEDURE IF EXISTS up_stock_set_rollback;
DROP PROCEDURE IF EXISTS up_commodity_kjbh_rollback;
DELIMITER //
-- 库存上下限/常备属性设置单取消审核: 门店销售资料的上下限回到单据记下的原值
CREATE PROCEDURE up_stock_set_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE sell_data s JOIN adjust_chi c ON c.code = s.code JOIN adjust_fath f ON f.id = c.id
    SET s.min_stock = IFNULL(c.min_stock_old, s.min_stock), s.max_stock = IFNULL(c.max_stock_old, s.max_stock)
    WHERE f.id = as_id AND CONCAT(',', f.moreitem, ',') LIKE CONCAT('%,', s.organ, ',%');
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 生鲜快捷补货商品设置取消审核: 商品的售价、会员价、进价回到单据记下的原值
CREATE PROCEDURE up_commodity_kjbh_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code
    SET commodity.price = IF(c.price_new > 0, c.price_old, commodity.price), commodity.memprice = IF(c.memp_new > 0, c.memp_old, commodity.memprice),
      commodity.costprice = IF(c.cost_new > 0, IFNULL(c.cost_old, commodity.costprice), commodity.costprice)
    WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
DELIMITER ;
