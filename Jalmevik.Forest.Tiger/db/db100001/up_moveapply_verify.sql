-- 调拨申请单审核: 分配数量不为零的明细生成一张商品配送单 (单号 机构+配送单前缀+日期+序号, 序号取自单据号计数 uf_get_billid, 与窗口新增的配送单同一计数), 返回配送单号; 单头记审核人
DROP PROCEDURE IF EXISTS up_moveapply_verify;
DELIMITER //
CREATE PROCEDURE up_moveapply_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_id varchar(20);
  IF NOT EXISTS (SELECT 1 FROM billapply_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billapply_chi WHERE id = as_id AND amount <> 0) THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有分配数量!'; END IF;
  SET ls_id = uf_get_billid(as_corpid, 'bill_111', CONCAT(LEFT(as_id, 2), IFNULL((SELECT LEFT(message, 2) FROM system_config WHERE code = 'bill_111'), 'PS'), DATE_FORMAT(CURDATE(), '%y%m%d')), 14);
  INSERT INTO billdata_fath (id, corpid, bill_type, busdate, recdate, organ, organ_code, import, export, operator, sourceid)
    SELECT ls_id, as_corpid, '商品配送单', CURDATE(), NOW(), organ, organ_code, import, export, as_operator, id FROM billapply_fath WHERE id = as_id;
  INSERT INTO billdata_chi (id, nd, corpid, code, barcode, provider, amount, price, costprice, sum_cost, sum_sell)
    SELECT ls_id, nd, as_corpid, code, barcode, provider, amount, price, costprice, ROUND(amount * costprice, 2), ROUND(amount * price, 2) FROM billapply_chi WHERE id = as_id AND amount <> 0;
  UPDATE billapply_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
  SELECT ls_id;
END //
DELIMITER ;
