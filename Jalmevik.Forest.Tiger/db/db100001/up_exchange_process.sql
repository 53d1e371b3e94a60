-- 报表行生成单据 (DataWindowGenerateBillInfo 的商品撤柜/商品清退): 请求 as_id (datachange_fath 的命令和请求门店, datachange_chi 的商品) 生成未审核的单据, 每张新单一行返回其单号 (前后带逗号, 窗口按单号列出新单);
-- 撤柜: 请求门店及其下属门店中经营这些商品 (sell_data) 的每个门店一张商品部门设置单 (商品部门撤除, 部门为该店经营它们的部门 moreitem, 明细为其中经营的商品);
-- 退货: 这些门店中有库存的商品, 每个门店、部门、供应商 (库存的供应商, 没有时为商品的) 一张商品退货单 (出货部门为该部门, 每个批次一行, 数量为库存数量, 进价为库存成本价);
-- 单号同窗口新增: 请求门店编码第三位起 + 单据前缀两位 + 日期 + 序号 (uf_get_billid); 其他命令不生成单据
DROP PROCEDURE IF EXISTS up_exchange_process;
DELIMITER //
CREATE PROCEDURE up_exchange_process(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_command, ls_organ, ls_store, ls_depart, ls_provider, ls_prefix, ls_bill varchar(60);
  DECLARE ls_departs varchar(255);
  DECLARE lb_done int DEFAULT 0;
  DECLARE cur_dataset CURSOR FOR SELECT s.organ, GROUP_CONCAT(DISTINCT s.depart ORDER BY s.depart) FROM sell_data s JOIN sys_organ o ON o.code = s.organ
    WHERE (o.code = ls_organ OR o.branch_id = ls_organ) AND s.code IN (SELECT code FROM datachange_chi WHERE id = as_id) GROUP BY s.organ ORDER BY s.organ;
  DECLARE cur_reced CURSOR FOR SELECT DISTINCT t.organ, t.depart, t.provider FROM (SELECT k.organ, k.depart, IF(k.provider <> '', k.provider, m.provider) AS provider FROM cur_stock k JOIN commodity m ON m.code = k.code JOIN sys_organ o ON o.code = k.organ
    WHERE (o.code = ls_organ OR o.branch_id = ls_organ) AND k.code IN (SELECT code FROM datachange_chi WHERE id = as_id) GROUP BY k.organ, k.depart, 3, k.code, k.acceptid HAVING SUM(k.amount) > 0) t ORDER BY 1, 2, 3;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET lb_done = 1;
  SELECT command, organ INTO ls_command, ls_organ FROM datachange_fath WHERE id = as_id;
  DROP TEMPORARY TABLE IF EXISTS tmp_exchange_bill;
  CREATE TEMPORARY TABLE tmp_exchange_bill (nd int AUTO_INCREMENT PRIMARY KEY, id varchar(60));
  IF ls_command = '撤柜' THEN
    SET ls_prefix = CONCAT(SUBSTRING(ls_organ, 3), LEFT(IFNULL((SELECT message FROM system_config WHERE code = 'bill_046'), ''), 2), DATE_FORMAT(CURDATE(), '%y%m%d'));
    OPEN cur_dataset;
    lp_dataset: LOOP
      FETCH cur_dataset INTO ls_store, ls_departs;
      IF lb_done = 1 THEN LEAVE lp_dataset; END IF;
      SET ls_bill = uf_get_billid(as_corpid, 'bill_046', ls_prefix, CHAR_LENGTH(ls_prefix) + 4);
      INSERT INTO adjust_fath (id, corpid, organ_code, organ, depart, moreitem, busdate, type, bill_type, operator, recdate)
        VALUES (ls_bill, as_corpid, ls_organ, ls_store, '', ls_departs, CURDATE(), '商品部门撤除', '商品部门设置单', as_operator, NOW());
      INSERT INTO adjust_chi (id, corpid, code, barcode, name, provider, costprice, price, price_old, price_new, memp_old, memp_new, nd, tick, kd)
        SELECT ls_bill, as_corpid, m.code, IFNULL(m.main_barcode, ''), m.name, m.provider, m.costprice, m.price, m.price, m.price, m.memprice, m.memprice, ROW_NUMBER() OVER (ORDER BY MIN(c.line_no)), ROW_NUMBER() OVER (ORDER BY MIN(c.line_no)) * 10, UUID()
        FROM datachange_chi c JOIN commodity m ON m.code = c.code
        WHERE c.id = as_id AND EXISTS (SELECT 1 FROM sell_data s WHERE s.organ = ls_store AND s.code = m.code) GROUP BY m.code;
      INSERT INTO tmp_exchange_bill (id) VALUES (ls_bill);
    END LOOP;
    CLOSE cur_dataset;
    IF NOT EXISTS (SELECT 1 FROM tmp_exchange_bill) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '所选商品没有经营部门!'; END IF;
  ELSEIF ls_command = '退货' THEN
    SET ls_prefix = CONCAT(SUBSTRING(ls_organ, 3), LEFT(IFNULL((SELECT message FROM system_config WHERE code = 'bill_012'), ''), 2), DATE_FORMAT(CURDATE(), '%y%m%d'));
    OPEN cur_reced;
    lp_reced: LOOP
      FETCH cur_reced INTO ls_store, ls_depart, ls_provider;
      IF lb_done = 1 THEN LEAVE lp_reced; END IF;
      SET ls_bill = uf_get_billid(as_corpid, 'bill_012', ls_prefix, CHAR_LENGTH(ls_prefix) + 4);
      INSERT INTO billdata_fath (id, corpid, bill_type, busdate, recdate, organ, organ_code, export, provider, jyfs, acctype, operator)
        VALUES (ls_bill, as_corpid, '商品退货单', CURDATE(), NOW(), ls_store, ls_organ, ls_depart, ls_provider, '经销', 'A', as_operator);
      INSERT INTO billdata_chi (id, corpid, code, barcode, provider, acceptid, amount, costprice, price, sum_cost, sum_sell)
        SELECT ls_bill, as_corpid, k.code, IFNULL(m.main_barcode, ''), ls_provider, k.acceptid, SUM(k.amount), ROUND(SUM(k.sum_cost) / SUM(k.amount), 4), m.price, SUM(k.sum_cost), ROUND(SUM(k.amount) * m.price, 2)
        FROM cur_stock k JOIN commodity m ON m.code = k.code
        WHERE k.organ = ls_store AND k.depart = ls_depart AND IF(k.provider <> '', k.provider, m.provider) = ls_provider AND k.code IN (SELECT code FROM datachange_chi WHERE id = as_id)
        GROUP BY k.code, k.acceptid, m.main_barcode, m.price HAVING SUM(k.amount) > 0 ORDER BY k.code, k.acceptid;
      INSERT INTO tmp_exchange_bill (id) VALUES (ls_bill);
    END LOOP;
    CLOSE cur_reced;
    IF NOT EXISTS (SELECT 1 FROM tmp_exchange_bill) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '所选商品没有库存!'; END IF;
  END IF;
  SELECT CONCAT(',', id, ',') FROM tmp_exchange_bill ORDER BY nd;
  DROP TEMPORARY TABLE tmp_exchange_bill;
END //
DELIMITER ;
