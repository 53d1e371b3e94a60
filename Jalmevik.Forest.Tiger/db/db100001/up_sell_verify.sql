-- 销售单审核 (销售小票调整单、客户批发销售单、积分兑换登记单及小票调整通知单): 明细按调出部门、业务日期记入销售数据与进销存流水 (up_sell_book: 本单号、客户; 积分兑换登记单记积分兑换, 其余按数量正负记销售/销售退货) 并减库存, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_sell_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  DECLARE ls_organ, ls_client, ls_resume varchar(20);
  DECLARE ld_busdate date;
  IF NOT EXISTS (SELECT 1 FROM sell_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM sell_chi WHERE id = as_id AND amount <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品明细!';
  END IF;
  DROP TEMPORARY TABLE IF EXISTS tmp_sell_post;
  CREATE TEMPORARY TABLE tmp_sell_post AS
    SELECT f.export AS depart, c.code, IF(c.amount < 0, '退货', '单品销售') AS type, '' AS price_statu, c.amount, c.sum_sell FROM sell_chi c INNER JOIN sell_fath f ON f.id = c.id WHERE c.id = as_id;
  SELECT organ, IFNULL(busdate, CURDATE()), client, IF(bill_type = '商品积分兑换登记单', '积分兑换', '') INTO ls_organ, ld_busdate, ls_client, ls_resume FROM sell_fath WHERE id = as_id;
  CALL up_sell_book(as_corpid, ld_busdate, ls_organ, as_id, ls_client, ls_resume);
  DROP TEMPORARY TABLE tmp_sell_post;
  UPDATE sell_chi INNER JOIN commodity ON commodity.code = sell_chi.code SET sell_chi.costprice = commodity.costprice WHERE sell_chi.id = as_id;
  UPDATE sell_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
