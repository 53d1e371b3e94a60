-- 商品实盘单审核: 部门 (import) 在盘点日期已扎帐 (check_stock_cur) 时, 实盘数累加进扎帐行 (扎帐外的商品 degree 记负数, 待核实), 明细记扎帐帐面数, 刷新盘点结存, 库存在盘点入帐时调整;
-- 未扎帐时 (及商品抽盘单) 明细记当前帐面库存, 库存改为实盘数, 盈亏记盘盈/盘亏流水; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_check_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ld_busdate date;
  DECLARE ls_depart, ls_organ varchar(20);
  DECLARE ls_type varchar(20);
  IF NOT EXISTS (SELECT 1 FROM check_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  SELECT busdate, import, bill_type INTO ld_busdate, ls_depart, ls_type FROM check_fath WHERE id = as_id;
  IF ld_busdate IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入盘点日期!';
  END IF;
  SET ls_organ = IFNULL((SELECT organ FROM sys_depart WHERE code = ls_depart), '');
  IF ls_type <> '商品抽盘单' AND EXISTS (SELECT 1 FROM check_stock_cur WHERE busdate = ld_busdate AND depart = ls_depart) THEN
    UPDATE check_chi LEFT JOIN check_stock_cur s ON s.busdate = ld_busdate AND s.depart = ls_depart AND s.code = check_chi.code
      SET check_chi.stock_amou = IFNULL(s.stock_amou, 0) WHERE check_chi.id = as_id;
    INSERT INTO check_stock_cur (corpid, busdate, organ, depart, code, provider, degree, check_amou, costprice, price, kd)
      SELECT as_corpid, ld_busdate, ls_organ, ls_depart, c.code, IFNULL(m.provider, ''), -1, c.amount, IFNULL(m.costprice, 0), IFNULL(m.price, 0), UUID()
      FROM check_chi c LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id
      ON DUPLICATE KEY UPDATE check_amou = check_stock_cur.check_amou + VALUES(check_amou), degree = IF(check_stock_cur.degree < 0, check_stock_cur.degree - 1, check_stock_cur.degree + 1);
    CALL up_set_checkinfo(ld_busdate, ls_depart, '%');
  ELSE
    UPDATE check_chi SET stock_amou = IFNULL((SELECT SUM(amount) FROM cur_stock WHERE cur_stock.depart = ls_depart AND cur_stock.code = check_chi.code), 0) WHERE id = as_id;
    INSERT INTO account (corpid, busdate, organ, depart, resume, billid, code, provider, amount, sum_cost, sum_price)
      SELECT as_corpid, ld_busdate, ls_organ, ls_depart, IF(c.amount > c.stock_amou, '盘盈', '盘亏'), as_id, c.code, IFNULL(m.provider, ''), c.amount - c.stock_amou,
        ROUND((c.amount - c.stock_amou) * IFNULL(m.costprice, 0), 2), ROUND((c.amount - c.stock_amou) * IFNULL(m.price, 0), 2)
      FROM check_chi c LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id AND c.amount <> c.stock_amou;
    INSERT INTO cur_stock (corpid, organ, depart, code, provider, busdate, amount, sum_cost, sum_price)
      SELECT corpid, organ, depart, code, provider, busdate, amount, sum_cost, sum_price FROM account WHERE billid = as_id;
  END IF;
  UPDATE check_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
