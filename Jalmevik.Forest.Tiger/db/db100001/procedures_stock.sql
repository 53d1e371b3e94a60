-- 库存单据 (验收、退货、报溢、修正、调拨、配送、分货、领用、赠品、加工、盘点、效期、订货、申请) 与价格/成本/销售调整、货位陈列、降扣、供应商显示单据的审核/取消审核过程
DROP PROCEDURE IF EXISTS up_billdata_unpost;
DROP PROCEDURE IF EXISTS up_billdata_cancel;
DROP PROCEDURE IF EXISTS up_billdata_order;
DROP PROCEDURE IF EXISTS up_billdata_move;
DROP PROCEDURE IF EXISTS up_accept_verify;
DROP PROCEDURE IF EXISTS up_accept_rollback;
DROP PROCEDURE IF EXISTS up_accept_ly_verify;
DROP PROCEDURE IF EXISTS up_accept_ly_rollback;
DROP PROCEDURE IF EXISTS up_accept_pre_verify;
DROP PROCEDURE IF EXISTS up_accept_pre_rollback;
DROP PROCEDURE IF EXISTS up_reced_verify;
DROP PROCEDURE IF EXISTS up_reced_rollback;
DROP PROCEDURE IF EXISTS up_reced_ly_rollback;
DROP PROCEDURE IF EXISTS up_lose_rollback;
DROP PROCEDURE IF EXISTS up_spill_verify;
DROP PROCEDURE IF EXISTS up_spill_rollback;
DROP PROCEDURE IF EXISTS up_stockmodi_verify;
DROP PROCEDURE IF EXISTS up_stockmodi_rollback;
DROP PROCEDURE IF EXISTS up_moveacc_verify;
DROP PROCEDURE IF EXISTS up_moveacc_rollback;
DROP PROCEDURE IF EXISTS up_batchmove_verify;
DROP PROCEDURE IF EXISTS up_batchmove_rollback;
DROP PROCEDURE IF EXISTS up_moveout_rollback;
DROP PROCEDURE IF EXISTS up_movereced_rollback;
DROP PROCEDURE IF EXISTS up_check_rollback;
DROP PROCEDURE IF EXISTS up_ly_costprice;
DROP PROCEDURE IF EXISTS up_check_qrd_verify;
DROP PROCEDURE IF EXISTS up_order_verify;
DROP PROCEDURE IF EXISTS up_order_rollback;
DROP PROCEDURE IF EXISTS up_adjust_batchprice_verify;
DROP PROCEDURE IF EXISTS up_adjustprov_verify;
DROP PROCEDURE IF EXISTS up_adjustrate_verify;
DROP PROCEDURE IF EXISTS up_adjustacctype_verify;
DROP PROCEDURE IF EXISTS up_adjustacccost_verify;
DROP PROCEDURE IF EXISTS up_costadjust_post;
DROP PROCEDURE IF EXISTS up_billdata_apply;
DROP PROCEDURE IF EXISTS up_loseapply_fd_verify;
DROP PROCEDURE IF EXISTS up_spillapply_fd_verify;
DROP PROCEDURE IF EXISTS up_stockmodi_apply_fd_verify;
DROP PROCEDURE IF EXISTS up_recedapply_verify;
DROP PROCEDURE IF EXISTS up_costadjust_apply_verify;
DROP PROCEDURE IF EXISTS up_draw_verify;
DROP PROCEDURE IF EXISTS up_draw_rollback;
DROP PROCEDURE IF EXISTS up_presend_acc_verify;
DROP PROCEDURE IF EXISTS up_presend_acc_rollback;
DROP PROCEDURE IF EXISTS up_presend_use_verify;
DROP PROCEDURE IF EXISTS up_presend_use_rollback;
DROP PROCEDURE IF EXISTS up_fhd_verify;
DROP PROCEDURE IF EXISTS up_fhd_rollback;
DROP PROCEDURE IF EXISTS up_stockdate_verify;
DROP PROCEDURE IF EXISTS up_freshprocess_verify;
DROP PROCEDURE IF EXISTS up_freshprocess_rollback;
DROP PROCEDURE IF EXISTS up_sellcost_adjust_verify;
DROP PROCEDURE IF EXISTS up_sellcost_adjust_rollback;
DROP PROCEDURE IF EXISTS up_adjustsell_verify;
DROP PROCEDURE IF EXISTS up_shopsell_verify;
DROP PROCEDURE IF EXISTS up_shopsell_rollback;
DROP PROCEDURE IF EXISTS up_framecomm_verify;
DROP PROCEDURE IF EXISTS up_framecomm_rollback;
DROP PROCEDURE IF EXISTS up_frame_set_verify;
DROP PROCEDURE IF EXISTS up_provider_sh_verify;
DROP PROCEDURE IF EXISTS up_dropdisc_verify;
DELIMITER //
-- 冲回记帐: 本单的每行流水反向记入库存 (销售/销售退货流水记为正数, 其库存是减少的), 删除本单流水 (取消审核恰好退回审核所记)
CREATE PROCEDURE up_billdata_unpost(IN as_corpid varchar(20), IN as_id varchar(20))
BEGIN
  INSERT INTO cur_stock (corpid, organ, depart, code, acceptid, provider, busdate, amount, sum_cost, sum_price)
    SELECT as_corpid, organ, depart, code, acceptid, provider, busdate, IF(resume IN ('销售', '销售退货'), 1, -1) * amount, IF(resume IN ('销售', '销售退货'), 1, -1) * sum_cost, IF(resume IN ('销售', '销售退货'), 1, -1) * sum_price
    FROM account WHERE billid = as_id;
  DELETE FROM account WHERE billid = as_id;
END //
-- 库存单据取消审核: 已审核、未结算 (无处理人, 未记入供应商往来) 的单冲回记帐, 审核按售价算出的售价金额归零 (再审核按当时的数量算; 另定的售价金额保留), 清除审核人
CREATE PROCEDURE up_billdata_cancel(IN as_corpid varchar(20), IN as_id varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') OR EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  CALL up_billdata_unpost(as_corpid, as_id);
  UPDATE billdata_chi SET sum_sell = 0 WHERE id = as_id AND sum_sell = ROUND(amount * price, 2);
  UPDATE billdata_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 不动库存的申请/通知单审核: 须有供应商、收货部门与数量, 明细按进价与售价记金额, 单头记审核人
CREATE PROCEDURE up_billdata_order(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND (provider = '' OR import = '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商与收货部门!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND amount > 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品数量!';
  END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = IF(sum_sell = 0, ROUND(amount * price, 2), sum_sell) WHERE id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品验收单 (及供应商调整单) 审核: 收货部门 (import) 加库存, 记进货流水
CREATE PROCEDURE up_accept_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '进货');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品验收单 (及供应商调整单) 取消审核: 冲回入库
CREATE PROCEDURE up_accept_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 联营进价: 单据中进价为 0 的行, 进价 = 售价 x (1 - 扣率%), 扣率取供应商在单据门店 (没有时全公司) 的供应商进价扣率, 没有时商品资料扣率
CREATE PROCEDURE up_ly_costprice(IN as_id varchar(20))
BEGIN
  UPDATE billdata_chi c INNER JOIN billdata_fath f ON f.id = c.id INNER JOIN commodity m ON m.code = c.code
    SET c.costprice = ROUND(c.price * (100 - IFNULL((SELECT p.rate FROM provider_price p WHERE p.code = c.code AND p.provider = f.provider AND p.organ IN (f.organ_code, '') AND p.state = '正常' AND p.rate > 0
      ORDER BY p.organ DESC LIMIT 1), m.rate)) / 100, 4)
    WHERE c.id = as_id AND c.costprice = 0;
END //
-- 联营商品验收单审核: 须有供应商, 未填进价的行按售价和供应商扣率定进价 (up_ly_costprice), 收货部门加库存, 记进货流水
CREATE PROCEDURE up_accept_ly_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商!';
  END IF;
  CALL up_ly_costprice(as_id);
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '进货');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_accept_ly_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品验收入库通知单审核 (通知不动库存, 处理时转验收单)
CREATE PROCEDURE up_accept_pre_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_order(as_corpid, as_id, as_operator);
END //
-- 通知单/订货单取消审核: 已处理 (有处理人) 的不能取消, 清除审核人
CREATE PROCEDURE up_accept_pre_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') <> '' AND IFNULL(treasurer, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、未审核或已处理!';
  END IF;
  UPDATE billdata_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 商品退货单审核: 须有供应商, 退货部门减库存, 记退货流水
CREATE PROCEDURE up_reced_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_reced_ly_verify(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_reced_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
CREATE PROCEDURE up_reced_ly_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
CREATE PROCEDURE up_lose_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品报溢单审核: 报溢部门 (import) 加库存, 记报溢流水
CREATE PROCEDURE up_spill_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '报溢');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_spill_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 库存修正单审核: 修正部门 (export) 按修正数量 (正数加、负数减) 改库存, 记库存修正流水
CREATE PROCEDURE up_stockmodi_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), 1, '库存修正');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_stockmodi_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 两部门间移库单据的审核: 未审核且两部门有效 (否则报 as_err), 从 as_from 部门 (export 或 import) 出 (记 as_out 流水)、入另一部门 (记 as_in 流水), 单头记审核人
CREATE PROCEDURE up_billdata_move(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_from varchar(10), IN as_out varchar(20), IN as_in varchar(20), IN as_err varchar(64))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND (export = '' OR import = '' OR export = import)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = as_err;
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT IF(as_from = 'export', export, import) FROM billdata_fath WHERE id = as_id), -1, as_out);
  CALL up_billdata_post(as_corpid, as_id, (SELECT IF(as_from = 'export', import, export) FROM billdata_fath WHERE id = as_id), 1, as_in);
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品调拨入库单审核: 调出部门减库存、调入部门加库存, 记内部调出/调入流水
CREATE PROCEDURE up_moveacc_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_move(as_corpid, as_id, as_operator, 'export', '内部调出', '内部调入', '调出部门与调入部门无效!');
END //
CREATE PROCEDURE up_moveacc_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品批发配送单审核: 配送部门 (export) 减库存、收货部门 (import) 加库存, 记批发配送 (收货部门记内部调入) 流水
CREATE PROCEDURE up_batchmove_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_move(as_corpid, as_id, as_operator, 'export', '批发配送', '内部调入', '配送部门与收货部门无效!');
END //
CREATE PROCEDURE up_batchmove_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品调拨单 (up_move_verify) 取消审核: 已调入确认 (有处理人) 的不能取消
CREATE PROCEDURE up_moveout_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
CREATE PROCEDURE up_movereced_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品实盘单取消审核: 直接调整库存的, 冲回盘盈盘亏; 计入扎帐盘点的, 实盘数退出扎帐行 (已盘点入帐的不能取消); 清除审核人
CREATE PROCEDURE up_check_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM check_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account WHERE billid = as_id) THEN
    CALL up_billdata_unpost(as_corpid, as_id);
  ELSEIF EXISTS (SELECT 1 FROM check_fath f INNER JOIN check_stock_cur s ON s.busdate = f.busdate AND s.depart = f.import WHERE f.id = as_id) THEN
    UPDATE check_stock_cur s INNER JOIN check_fath f ON f.busdate = s.busdate AND f.import = s.depart INNER JOIN check_chi c ON c.id = f.id AND c.code = s.code
      SET s.check_amou = s.check_amou - c.amount, s.degree = IF(s.degree < 0, s.degree + 1, s.degree - 1) WHERE f.id = as_id;
    CALL up_set_checkinfo((SELECT busdate FROM check_fath WHERE id = as_id), (SELECT import FROM check_fath WHERE id = as_id), '%');
  ELSEIF EXISTS (SELECT 1 FROM check_fath f INNER JOIN check_balance b ON b.busdate = f.busdate AND b.depart = f.import AND b.state = 1 WHERE f.id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '盘点已入帐,不能取消审核!';
  END IF;
  UPDATE check_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 商品盘点确认单 (物流软件传入) 审核: 须有商品行, 确认不动库存 (库存由商品实盘单审核改为实盘数), 单头记审核人
CREATE PROCEDURE up_check_qrd_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品!';
  END IF;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 厂商订货申请单审核 (订货不动库存, 验收时引用)
CREATE PROCEDURE up_order_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_order(as_corpid, as_id, as_operator);
END //
-- 厂商订货申请单取消审核: 已处理或已被验收单引用的不能取消
CREATE PROCEDURE up_order_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE sourceid = as_id AND id <> as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '订货单已经验收,不能取消审核!';
  END IF;
  CALL up_accept_pre_rollback(as_corpid, as_id, as_operator);
END //
-- 主批发价调整单审核: 新批发价写入商品资料
CREATE PROCEDURE up_adjust_batchprice_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND IFNULL(price_new, 0) <= 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '新批发价无效!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code SET commodity.batchprice = c.price_new WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 主供应商调整单审核: 单头供应商成为明细商品的主供应商, 有新进价时一并写入
CREATE PROCEDURE up_adjustprov_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_fath f INNER JOIN provider p ON p.code = f.provider WHERE f.id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code INNER JOIN adjust_fath f ON f.id = c.id
    SET commodity.provider = f.provider, commodity.costprice = IF(IFNULL(c.cost_new, 0) > 0, c.cost_new, commodity.costprice) WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 联营/租赁商品扣率调整单审核: 新扣率写入商品资料
CREATE PROCEDURE up_adjustrate_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE commodity INNER JOIN adjust_chi c ON c.code = commodity.code SET commodity.rate = IFNULL(c.cost_new, commodity.rate) WHERE c.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 供应商结算方式调整单审核: 明细供应商 (provider) 的结算方式改为 item_target
CREATE PROCEDURE up_adjustacctype_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE provider INNER JOIN adjust_chi c ON c.provider = provider.code SET provider.disc_type = c.item_target WHERE c.id = as_id AND c.item_target <> '';
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 成本调整记帐 (成本调整单与负库存成本调整单共用): 部门 (export) 库存成本按 数量 x (新进价 - 原进价) 调整 (数量不变), 记进货成本调整流水 (各进销存报表的成本调整栏)
CREATE PROCEDURE up_costadjust_post(IN as_corpid varchar(20), IN as_id varchar(20))
BEGIN
  INSERT INTO cur_stock (corpid, organ, depart, code, acceptid, provider, busdate, amount, sum_cost)
    SELECT as_corpid, IFNULL(d.organ, ''), f.export, c.code, c.acceptid, f.provider, f.busdate, 0, ROUND(c.amount * (c.cost_new - c.costprice), 2)
    FROM costadjust_chi c INNER JOIN costadjust_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.export WHERE c.id = as_id;
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, acceptid, code, provider, amount, sum_cost)
    SELECT as_corpid, f.busdate, IFNULL(d.organ, ''), f.export, '进货成本调整', as_id, c.acceptid, c.code, f.provider, 0, ROUND(c.amount * (c.cost_new - c.costprice), 2)
    FROM costadjust_chi c INNER JOIN costadjust_fath f ON f.id = c.id LEFT JOIN sys_depart d ON d.code = f.export WHERE c.id = as_id;
END //
-- 负库存成本调整单审核: 部门 (export) 库存成本按 数量 x (新进价 - 原进价) 调整 (up_costadjust_post)
CREATE PROCEDURE up_adjustacccost_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND export <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有部门!';
  END IF;
  CALL up_costadjust_post(as_corpid, as_id);
  UPDATE costadjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 门店申请单 (报损、报溢、库存修正、退货、成本调整申请) 审核: 须有商品数量 (退货申请须有供应商), 不动库存, 明细按进价与售价记金额, 单头记审核人 (审批时按申请处理)
CREATE PROCEDURE up_billdata_apply(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND amount <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有商品数量!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND bill_type = '商品退货申请单' AND provider = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商!';
  END IF;
  UPDATE billdata_chi SET sum_cost = ROUND(amount * costprice, 2), sum_sell = IF(sum_sell = 0, ROUND(amount * price, 2), sum_sell) WHERE id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_loseapply_fd_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_apply(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_spillapply_fd_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_apply(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_stockmodi_apply_fd_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_apply(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_recedapply_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_apply(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_costadjust_apply_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_apply(as_corpid, as_id, as_operator);
END //
-- 内部领用单审核: 领用部门 (export) 减库存, 记内部领用流水
CREATE PROCEDURE up_draw_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '内部领用');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_draw_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 赠品入库单审核: 收货部门 (import) 加库存, 记赠品入库流水
CREATE PROCEDURE up_presend_acc_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT import FROM billdata_fath WHERE id = as_id), 1, '赠品入库');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_presend_acc_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 赠品出库单审核: 出库部门 (export) 减库存, 记赠品出库流水
CREATE PROCEDURE up_presend_use_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  CALL up_billdata_post(as_corpid, as_id, (SELECT export FROM billdata_fath WHERE id = as_id), -1, '赠品出库');
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_presend_use_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 商品分货单审核: 分货部门 (export) 减库存、收货部门 (import) 加库存, 记内部调出/调入流水
CREATE PROCEDURE up_fhd_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_move(as_corpid, as_id, as_operator, 'export', '内部调出', '内部调入', '分货部门与收货部门无效!');
END //
CREATE PROCEDURE up_fhd_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_cancel(as_corpid, as_id);
END //
-- 库存效期修改单审核: 部门 (export) 中明细商品与验收批次 (未选批次时该商品的各批次) 的库存改用新的生产日期与有效期
CREATE PROCEDURE up_stockdate_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM billdata_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_chi WHERE id = as_id AND validate IS NULL) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入有效期!';
  END IF;
  UPDATE cur_stock INNER JOIN billdata_chi c ON c.code = cur_stock.code AND (c.acceptid = '' OR c.acceptid = cur_stock.acceptid) INNER JOIN billdata_fath f ON f.id = c.id AND f.export = cur_stock.depart
    SET cur_stock.makedate = IFNULL(c.makedate, cur_stock.makedate), cur_stock.validate = c.validate WHERE c.id = as_id;
  UPDATE billdata_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品加工转换单审核: 原料 (freshprocess_from) 从 export 部门减库存, 成品 (freshprocess_to) 入 import 部门 (没有时入 export), 记加工流水 (库存与流水记商品的主供应商, 按售价记售价金额)
CREATE PROCEDURE up_freshprocess_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM freshprocess_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND export <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有部门!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM freshprocess_from WHERE id = as_id AND amount > 0) OR NOT EXISTS (SELECT 1 FROM freshprocess_to WHERE id = as_id AND amount > 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入原料与成品数量!';
  END IF;
  UPDATE freshprocess_from SET sum_cost = ROUND(amount * costprice, 2) WHERE id = as_id;
  UPDATE freshprocess_to SET sum_cost = ROUND(amount * costprice, 2) WHERE id = as_id;
  INSERT INTO account (corpid, busdate, organ, depart, resume, billid, acceptid, code, provider, amount, sum_cost, sum_price)
    SELECT as_corpid, f.busdate, f.organ, f.export, '加工转出', as_id, c.acceptid, c.code, IFNULL(m.provider, ''), -c.amount, -c.sum_cost, -ROUND(c.amount * c.price, 2)
    FROM freshprocess_from c INNER JOIN freshprocess_fath f ON f.id = c.id LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id
    UNION ALL
    SELECT as_corpid, f.busdate, f.organ, IF(f.import = '', f.export, f.import), '加工转入', as_id, '', c.code, IFNULL(m.provider, ''), c.amount, c.sum_cost, ROUND(c.amount * c.price, 2)
    FROM freshprocess_to c INNER JOIN freshprocess_fath f ON f.id = c.id LEFT JOIN commodity m ON m.code = c.code WHERE c.id = as_id;
  INSERT INTO cur_stock (corpid, organ, depart, code, acceptid, provider, busdate, amount, sum_cost, sum_price)
    SELECT corpid, organ, depart, code, acceptid, provider, busdate, amount, sum_cost, sum_price FROM account WHERE billid = as_id;
  UPDATE freshprocess_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品加工转换单取消审核: 冲回原料与成品的库存
CREATE PROCEDURE up_freshprocess_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM freshprocess_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  CALL up_billdata_unpost(as_corpid, as_id);
  UPDATE freshprocess_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 销售成本调整单审核: 须有部门、供应商与调整明细; 审核后的单按 数量 x (新成本 - 原成本) 计入供应商应付 (未付款查询读取)
CREATE PROCEDURE up_sellcost_adjust_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND (export = '' OR provider = '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入部门与供应商!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM costadjust_chi WHERE id = as_id AND amount <> 0 AND cost_new <> costprice) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有成本调整!';
  END IF;
  UPDATE costadjust_chi SET adjust_price = cost_new - costprice WHERE id = as_id;
  UPDATE costadjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 销售成本调整单取消审核: 已记入供应商往来 (已结算) 的不能取消
CREATE PROCEDURE up_sellcost_adjust_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM costadjust_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  UPDATE costadjust_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 商品销售调整单审核: 明细所列的销售流水 (acckd 为其流水标识 kd) 改记单头的新供应商与合同 (经营方式随新供应商), 其日销售数据的供应商一并改记; 单头记审核人
CREATE PROCEDURE up_adjustsell_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM shopsell_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有新供应商!';
  END IF;
  UPDATE account a INNER JOIN shopsell_chi c ON c.acckd = a.kd INNER JOIN shopsell_fath f ON f.id = c.id LEFT JOIN provider p ON p.code = f.provider
    SET a.provider = f.provider, a.contractid = f.contractid, a.jyfs = IFNULL(NULLIF(p.jyfs, ''), a.jyfs) WHERE c.id = as_id AND c.acckd <> '';
  UPDATE sell_data s INNER JOIN account a ON a.organ = s.organ AND a.depart = s.depart AND a.busdate = s.busdate AND a.code = s.code INNER JOIN shopsell_chi c ON c.acckd = a.kd INNER JOIN shopsell_fath f ON f.id = c.id
    SET s.provider = f.provider WHERE c.id = as_id AND c.acckd <> '';
  UPDATE shopsell_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 联营成本对帐单审核: 对帐的成本合计记入供应商往来的应付
CREATE PROCEDURE up_shopsell_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM shopsell_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有供应商!';
  END IF;
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, occur_sum, remark)
    SELECT as_corpid, f.id, f.bill_type, IFNULL(f.busdate, CURDATE()), IF(f.organ = '', f.organ_code, f.organ), f.provider, f.contractid, '联营对帐', IFNULL(SUM(c.sum_cost), 0), f.remark
    FROM shopsell_fath f LEFT JOIN shopsell_chi c ON c.id = f.id WHERE f.id = as_id GROUP BY f.id;
  UPDATE shopsell_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 联营成本对帐单取消审核: 已付款或已结算的不能取消, 删除往来
CREATE PROCEDURE up_shopsell_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM shopsell_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id AND (sum_paid <> 0 OR resu <> 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  DELETE FROM account_prov WHERE voucher = as_id;
  UPDATE shopsell_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 商品货位陈列设置审核: 明细商品在单头货架 (code) 上按陈列期间排入货架商品
CREATE PROCEDURE up_framecomm_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM frame_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM frame_fath WHERE id = as_id AND (code = '' OR startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入货架与有效的陈列期间!';
  END IF;
  INSERT INTO framecomm_info (billid, organ, frame, code, startdate, enddate, manager)
    SELECT as_id, IF(f.organ = '', f.organ_code, f.organ), f.code, c.code, f.startdate, f.enddate, IF(c.manager = '', f.manager, c.manager)
    FROM frame_chi c INNER JOIN frame_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '';
  UPDATE frame_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品货位陈列设置取消审核: 删除本单排定的货架商品
CREATE PROCEDURE up_framecomm_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM frame_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  DELETE FROM framecomm_info WHERE billid = as_id;
  UPDATE frame_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 商品陈列位设置审核: 明细商品在门店的货架位置 (frame) 写入商品货架位置
CREATE PROCEDURE up_frame_set_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM frame_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  REPLACE INTO frame_comm (organ, code, frame, moditime)
    SELECT IF(c.organ <> '', c.organ, IF(f.organ = '', f.organ_code, f.organ)), c.code, IF(c.item_target <> '', c.item_target, c.frame), NOW()
    FROM frame_chi c INNER JOIN frame_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '' AND IF(c.item_target <> '', c.item_target, c.frame) <> '';
  UPDATE frame_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 供应商显示隐藏审核: 单头门店 (organ) 与操作员 (depart) 对明细供应商的权限状态 (item_target 为 正常/禁用) 写入操作员权限
CREATE PROCEDURE up_provider_sh_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '' AND organ <> '' AND depart <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、已审核或没有门店与操作员!';
  END IF;
  REPLACE INTO operator_pur (appname, type, corpid, organ, operator, subapp_id, sub_name, state, moditime)
    SELECT 'maxmis', '供应商', as_corpid, f.organ, f.depart, c.provider, c.name, c.item_target, NOW()
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id AND c.provider <> '' AND c.item_target IN ('正常', '禁用');
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 降扣申请单 (及销量扣率调整单) 审核: 明细商品在单头门店 (moreitem, 没有时 organ_code) 与期间内的合同扣率 (costprice) 和降扣 (costprice - cost_new) 记入降扣记录; 终止时改期间后重跑, 记录按新期间重写
CREATE PROCEDURE up_dropdisc_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND startdate IS NOT NULL AND enddate IS NOT NULL) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或没有降扣期间!';
  END IF;
  DELETE FROM dropdisc_info WHERE billid = as_id;
  INSERT INTO dropdisc_info (billid, organ, code, provider, contractrate, disc_rate, startdate, enddate)
    SELECT as_id, o.code, c.code, IF(c.provider = '', f.provider, c.provider), IFNULL(c.costprice, 0), IFNULL(c.costprice, 0) - IFNULL(c.cost_new, 0), f.startdate, f.enddate
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_organ o ON IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) = '', o.code = f.organ_code, FIND_IN_SET(o.code, TRIM(BOTH ',' FROM f.moreitem)))
    WHERE c.id = as_id AND f.enddate >= f.startdate;
  UPDATE adjust_fath SET verifier = IF(IFNULL(verifier, '') = '', as_operator, verifier), ver_date = IFNULL(ver_date, NOW()) WHERE id = as_id;
END //
DELIMITER ;
DROP PROCEDURE IF EXISTS up_repo_stock_high;
DELIMITER //
-- 高库存: 门店各商品的现库存 (部门、供应商、类别、商品按前缀或 % 过滤) 超过分店商品的库存上限 (sell_data.max_stock > 0) 的; 按金额或数量从高到低, ai_top > 0 时只取前 ai_top 个
CREATE PROCEDURE up_repo_stock_high(IN as_corpid varchar(20), IN as_organ varchar(20), IN as_depart varchar(20), IN as_provider varchar(20), IN as_sort varchar(20), IN as_code varchar(20),
  IN as_item1 varchar(20), IN as_item2 varchar(20), IN as_item3 varchar(20), IN as_where varchar(255), IN as_operator varchar(20), IN as_order varchar(8), IN ai_top int,
  IN ad_date1 date, IN ad_date2 date, IN ad_date3 date, IN ad_date4 date)
BEGIN
  DECLARE li_top int DEFAULT IF(ai_top > 0, ai_top, 2147483647);
  SELECT c.code, c.name, c.spec, c.unit, SUM(k.amount) AS amount, SUM(k.sum_cost) AS sum_cost, ROUND(SUM(k.amount) * c.price, 2) AS sum_price, m.max_stock
  FROM cur_stock k INNER JOIN commodity c ON c.code = k.code
    INNER JOIN (SELECT code, MAX(max_stock) AS max_stock FROM sell_data WHERE organ = as_organ AND max_stock > 0 GROUP BY code) m ON m.code = k.code
  WHERE k.organ = as_organ AND k.depart LIKE CONCAT(as_depart, '%') AND c.provider LIKE CONCAT(as_provider, '%') AND c.sort LIKE CONCAT(as_sort, '%') AND c.code LIKE CONCAT(as_code, '%')
  GROUP BY c.code, m.max_stock HAVING SUM(k.amount) > m.max_stock
  ORDER BY IF(as_order = '金额', SUM(k.sum_cost), SUM(k.amount)) DESC LIMIT li_top;
END //
DELIMITER ;
