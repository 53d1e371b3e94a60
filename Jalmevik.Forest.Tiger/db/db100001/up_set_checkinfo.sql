-- 盘点结存: 计算商品损溢 (up_set_checkinfo, 盘点复核) 重算一次盘点 (日期, 部门与商品按 like) 的盈亏数, 未入帐的盘点结存 check_balance 随之重写 (盘盈盘亏成本按扎帐进价);
-- 核实实盘数 (up_check_autoset, 盘点复核/盘点入帐查询前): 门店 (organ) 扎帐外盘到的商品 (degree < 0) 以部门当前库存为帐面数, 转为已核实;
-- 商品取消盘点 (up_check_cancel): 标记为 ai_state 的商品所在的已审核实盘单取消审核 (实盘数退出盘点, 单据回到未审核票据)
DROP PROCEDURE IF EXISTS up_set_checkinfo;
DROP PROCEDURE IF EXISTS up_check_autoset;
DROP PROCEDURE IF EXISTS up_check_cancel;
DELIMITER //
CREATE PROCEDURE up_set_checkinfo(IN as_busdate date, IN as_depart varchar(20), IN as_code varchar(20))
BEGIN
  UPDATE check_stock_cur SET dif_amou = check_amou - stock_amou WHERE busdate = as_busdate AND depart LIKE as_depart AND code LIKE as_code;
  DELETE FROM check_balance WHERE busdate = as_busdate AND depart LIKE as_depart AND code LIKE as_code AND state = 0;
  INSERT INTO check_balance (corpid, busdate, organ, depart, code, provider, stock_amou, check_amou, dif_amou, costprice, dif_cost)
    SELECT s.corpid, s.busdate, IFNULL(d.organ, s.organ), s.depart, s.code, s.provider, s.stock_amou, s.check_amou, s.dif_amou, s.costprice, ROUND(s.dif_amou * s.costprice, 2)
    FROM check_stock_cur s LEFT JOIN sys_depart d ON d.code = s.depart WHERE s.busdate = as_busdate AND s.depart LIKE as_depart AND s.code LIKE as_code;
END //
CREATE PROCEDURE up_check_autoset(IN as_corpid varchar(20), IN as_busdate date, IN as_organ varchar(20))
BEGIN
  UPDATE check_stock_cur s INNER JOIN sys_depart d ON d.code = s.depart
    SET s.stock_amou = IFNULL((SELECT SUM(c.amount) FROM cur_stock c WHERE c.depart = s.depart AND c.code = s.code), 0), s.degree = -s.degree
    WHERE s.busdate = as_busdate AND d.organ = as_organ AND s.degree < 0;
  UPDATE check_chi INNER JOIN check_fath f ON f.id = check_chi.id INNER JOIN check_stock_cur s ON s.busdate = f.busdate AND s.depart = f.import AND s.code = check_chi.code
    INNER JOIN sys_depart d ON d.code = s.depart
    SET check_chi.stock_amou = s.stock_amou WHERE f.busdate = as_busdate AND d.organ = as_organ AND IFNULL(f.verifier, '') <> '';
  CALL up_set_checkinfo(as_busdate, '%', '%');
END //
CREATE PROCEDURE up_check_cancel(IN as_corpid varchar(20), IN ai_state int, IN as_operator varchar(20))
BEGIN
  DECLARE ls_id varchar(20);
  DECLARE lb_done int DEFAULT 0;
  DECLARE cur_bill CURSOR FOR SELECT id FROM tmp_check_cancel;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET lb_done = 1;
  DROP TEMPORARY TABLE IF EXISTS tmp_check_cancel;
  CREATE TEMPORARY TABLE tmp_check_cancel AS SELECT DISTINCT f.id FROM check_fath f INNER JOIN check_chi c ON c.id = f.id
    INNER JOIN check_stock_cur s ON s.busdate = f.busdate AND s.depart = f.import AND s.code = c.code
    WHERE s.state = ai_state AND IFNULL(f.verifier, '') <> '';
  OPEN cur_bill;
  lp: LOOP
    FETCH cur_bill INTO ls_id;
    IF lb_done = 1 THEN LEAVE lp; END IF;
    CALL up_check_rollback(as_corpid, ls_id, as_operator);
  END LOOP;
  CLOSE cur_bill;
  UPDATE check_stock_cur SET state = 0 WHERE state = ai_state;
  DROP TEMPORARY TABLE tmp_check_cancel;
END //
DELIMITER ;
