-- 促销单据的审核过程: 明细按促销门店的部门写入促销商品 (pop_info, 收银与促销报表读取), 单头记审核人; 送券/满省与网上商城设置写入 salefq_info; 加倍积分写入积分规则 (vip_integral_sort); 调拨差异单把差异退回调出部门; 积分兑换报表过程
DROP PROCEDURE IF EXISTS up_pop_post;
DROP PROCEDURE IF EXISTS up_djagio_verify;
DROP PROCEDURE IF EXISTS up_djcomm_verify;
DROP PROCEDURE IF EXISTS up_dlcx_verify;
DROP PROCEDURE IF EXISTS up_dpcx_verify;
DROP PROCEDURE IF EXISTS up_flcx_verify;
DROP PROCEDURE IF EXISTS up_hgcx_verify;
DROP PROCEDURE IF EXISTS up_hmcx_verify;
DROP PROCEDURE IF EXISTS up_kbcx_verify;
DROP PROCEDURE IF EXISTS up_zjcx_verify;
DROP PROCEDURE IF EXISTS up_getfree_verify;
DROP PROCEDURE IF EXISTS up_dminfo_verify;
DROP PROCEDURE IF EXISTS up_sortfq_verify;
DROP PROCEDURE IF EXISTS up_salefq_verify;
DROP PROCEDURE IF EXISTS up_eshopcomm_verify;
DROP PROCEDURE IF EXISTS up_vippre_verify;
DROP PROCEDURE IF EXISTS up_thk_verify;
DROP PROCEDURE IF EXISTS up_integral_set_verify;
DROP PROCEDURE IF EXISTS up_integral_info_verify;
DROP PROCEDURE IF EXISTS up_senderr_verify;
DROP PROCEDURE IF EXISTS up_buysend_verify;
DROP PROCEDURE IF EXISTS up_repo_jfbg_qgl;
DELIMITER //
-- 促销记帐: 未审核且日期有效的促销单, 每行按单头部门 (depart), 或 moreitem 所列门店/部门, 或单据门店的部门写入促销商品 (带最低购买数量)
CREATE PROCEDURE up_pop_post(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN as_bill_type varchar(32))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销日期无效!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND code <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有促销商品!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, minamou_buy, startdate, enddate, bill_type, organ, kd)
    SELECT c.id, d.code, c.code, IFNULL(c.price_new, 0), IFNULL(c.minamou_buy, 0), f.startdate, f.enddate, as_bill_type, d.organ_code, UUID()
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_depart d ON d.state = '正常' AND IF(IFNULL(f.depart, '') <> '', d.code = f.depart,
        IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) <> '', FIND_IN_SET(d.organ_code, TRIM(BOTH ',' FROM f.moreitem)) OR FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem)), d.organ_code = f.organ_code))
    WHERE c.id = as_id AND c.code <> '';
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销门店没有部门!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品叠加特价促销审核
CREATE PROCEDURE up_djagio_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品叠加特价促销');
END //
-- 商品叠加特价促销(商品)审核: 单头 provider 是叠加特价的商品 (w_bill_djcomm 从商品选入), 明细是它的数量档次; 商品按最低档的价格写入促销商品
CREATE PROCEDURE up_djcomm_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND price_new > 0) OR EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (IFNULL(provider, '') = '' OR startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '叠加特价的商品、档次价格或促销日期无效!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, startdate, enddate, bill_type, organ, kd)
    SELECT f.id, d.code, f.provider, (SELECT c.price_new FROM adjust_chi c WHERE c.id = f.id AND c.price_new > 0 ORDER BY c.amount LIMIT 1), f.startdate, f.enddate, '商品叠加特价促销(商品)', d.organ_code, UUID()
    FROM adjust_fath f INNER JOIN sys_depart d ON d.state = '正常' AND IF(IFNULL(f.depart, '') <> '', d.code = f.depart,
        IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) <> '', FIND_IN_SET(d.organ_code, TRIM(BOTH ',' FROM f.moreitem)) OR FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem)), d.organ_code = f.organ_code))
    WHERE f.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品达量促销单审核: 促销商品带最低购买数量
CREATE PROCEDURE up_dlcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品达量促销单');
END //
-- 商品搭配促销审核
CREATE PROCEDURE up_dpcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品搭配促销');
END //
-- 商品返利促销单审核
CREATE PROCEDURE up_flcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品返利促销单');
END //
-- 商品换购促销单审核
CREATE PROCEDURE up_hgcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品换购促销单');
END //
-- 会员特价购审核
CREATE PROCEDURE up_hmcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '会员特价购');
END //
-- 商品捆绑促销单审核
CREATE PROCEDURE up_kbcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品捆绑促销单');
END //
-- 消费中奖赠送促销审核: 明细是中奖级别 (窗口编排的 001, 002 ...), 不是商品: 单据须有级别且促销日期有效, 单头记审核人
CREATE PROCEDURE up_zjcx_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销日期无效!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND code <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有中奖级别!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品买赠促销单审核
CREATE PROCEDURE up_getfree_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品买赠促销单');
END //
-- 商品DM登记单审核
CREATE PROCEDURE up_dminfo_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '商品DM登记单');
END //
-- 商品促销送券/满省设置审核: 明细 (商品或类别) 按单头部门与日期写入促销送券商品, 单头记审核人
CREATE PROCEDURE up_sortfq_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
proc: BEGIN
  -- 终止或延期 (w_bill_salefq) 后再次记帐: 审核过的单据的促销送券商品取单头的新日期
  IF EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    UPDATE salefq_info INNER JOIN salefq_fath ON salefq_fath.id = salefq_info.billid SET salefq_info.startdate = salefq_fath.startdate, salefq_info.enddate = salefq_fath.enddate WHERE salefq_info.billid = as_id;
    LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM salefq_chi WHERE id = as_id AND code <> '') OR EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有明细或促销日期无效!';
  END IF;
  REPLACE INTO salefq_info (billid, code, bill_type, depart, startdate, enddate, price, memprice, nd)
    SELECT f.id, c.code, f.bill_type, f.depart, f.startdate, f.enddate, c.price, c.costprice, IFNULL(c.nd, 0)
    FROM salefq_chi c INNER JOIN salefq_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '';
  UPDATE salefq_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品满省/满送促销单与促销送券设置单审核: 明细商品按单头部门与日期写入促销送券商品 (满的金额、省/送/收的金额、满送的赠品与数量), 单头记审核人; 终止或延期后再次记帐时只取新日期
CREATE PROCEDURE up_salefq_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
proc: BEGIN
  IF EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    UPDATE salefq_info INNER JOIN salefq_fath ON salefq_fath.id = salefq_info.billid SET salefq_info.startdate = salefq_fath.startdate, salefq_info.enddate = salefq_fath.enddate WHERE salefq_info.billid = as_id;
    LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM salefq_chi WHERE id = as_id AND code <> '') OR EXISTS (SELECT 1 FROM salefq_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有明细或促销日期无效!';
  END IF;
  IF EXISTS (SELECT 1 FROM salefq_chi c INNER JOIN salefq_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '' AND (c.costprice <= 0
      OR (f.type = '满送' AND (c.gift = '' OR c.amount <= 0)) OR (f.type <> '满送' AND c.price <= 0) OR (f.type = '满省' AND c.price >= c.costprice))) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销商品的满额、省(送)额或赠品无效!';
  END IF;
  REPLACE INTO salefq_info (billid, code, bill_type, depart, startdate, enddate, price, memprice, nd, type, gift, amount)
    SELECT f.id, c.code, f.bill_type, f.depart, f.startdate, f.enddate, c.price, c.costprice, IFNULL(c.nd, 0), f.type, c.gift, c.amount
    FROM salefq_chi c INNER JOIN salefq_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '';
  UPDATE salefq_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 网上商城商品设置审核: 明细的商城售价、会员价写入 salefq_info (商城与下一张设置单读取), 单头记审核人
CREATE PROCEDURE up_eshopcomm_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND price_new > 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '商城售价无效!';
  END IF;
  REPLACE INTO salefq_info (billid, code, bill_type, depart, startdate, enddate, price, memprice, nd)
    SELECT f.id, c.code, '网上商城商品设置', f.depart, IFNULL(f.startdate, CURDATE()), f.enddate, c.price_new, IFNULL(c.memp_new, 0), UNIX_TIMESTAMP()
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id AND c.price_new > 0;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 会员返利支付/赠送设置审核: 明细 (商品或类别) 按促销门店的部门写入促销商品, 折扣率 (赠送比例) 记入 agio
CREATE PROCEDURE up_vippre_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, (SELECT bill_type FROM adjust_fath WHERE id = as_id));
  UPDATE pop_info INNER JOIN adjust_chi ON adjust_chi.id = pop_info.id AND adjust_chi.code = pop_info.code SET pop_info.agio = IFNULL(adjust_chi.agio, 0) WHERE pop_info.id = as_id;
END //
-- 会员提货设置审核: 提货商品按提货门店的部门与起止日期写入促销商品
CREATE PROCEDURE up_thk_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pop_post(as_corpid, as_id, as_operator, '会员提货设置');
END //
-- 加倍积分单审核: 按卡类 (明细为卡类, 全部类别) 或按商品 (明细为商品, 单头卡类) 把积分倍数与起止日期写入积分规则, 单头记审核人
CREATE PROCEDURE up_integral_set_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND code <> '' AND integral > 0) OR EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '积分倍数或日期无效!';
  END IF;
  REPLACE INTO vip_integral_sort (type, sort, integral, startdate, enddate, billid)
    SELECT IF(f.provider = '卡类', c.code, IFNULL(f.type, '')), IF(f.provider = '卡类', '', c.code), c.integral, f.startdate, f.enddate, as_id
    FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '' AND c.integral > 0;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 商品加倍积分单审核
CREATE PROCEDURE up_integral_info_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_integral_set_verify(as_corpid, as_id, as_operator);
END //
-- 调拨差异单审核: 差异数量从调入部门退回调出部门 (记调拨差异流水), 单头记审核人
CREATE PROCEDURE up_senderr_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_billdata_move(as_corpid, as_id, as_operator, 'import', '调拨差异', '调拨差异', '调出部门与调入部门无效!');
END //
-- 免单促销设置单 (单据在 msadjust_fath/chi, 由 up_agio_verify 转来) 审核: 明细按促销门店的部门写入促销商品, 单头记审核人
CREATE PROCEDURE up_buysend_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM msadjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM msadjust_chi WHERE id = as_id AND code <> '') OR EXISTS (SELECT 1 FROM msadjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有促销商品或促销日期无效!';
  END IF;
  REPLACE INTO pop_info (id, depart, code, price, startdate, enddate, bill_type, organ, kd)
    SELECT c.id, d.code, c.code, IFNULL(c.price_new, 0), f.startdate, f.enddate, f.bill_type, d.organ_code, UUID()
    FROM msadjust_chi c INNER JOIN msadjust_fath f ON f.id = c.id
      INNER JOIN sys_depart d ON d.state = '正常' AND IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) <> '', FIND_IN_SET(d.organ_code, TRIM(BOTH ',' FROM f.moreitem)), d.organ_code = f.organ_code)
    WHERE c.id = as_id AND c.code <> '';
  UPDATE msadjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 积分兑换报表 (w_repo_jfbg_qgl): 期间内已审核的积分兑换与积分兑换登记单按门店、商品汇总兑换数量、所用积分与金额; 参数为查询条件 dw_acc_sell_query 的列
CREATE PROCEDURE up_repo_jfbg_qgl(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_code varchar(20))
BEGIN
  SELECT f.organ, c.code, MAX(m.name) AS name, SUM(c.amount) AS amount, SUM(c.integral) AS integral, SUM(c.sum_sell) AS sum_sell
  FROM sell_fath f INNER JOIN sell_chi c ON c.id = f.id LEFT JOIN commodity m ON m.code = c.code
  WHERE f.bill_type IN ('积分兑换', '商品积分兑换登记单') AND f.verifier <> '' AND f.busdate >= IFNULL(as_startdate, '2000-01-01') AND f.busdate <= IFNULL(as_enddate, '2099-12-31')
    AND f.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND c.code LIKE CONCAT(IFNULL(as_code, ''), '%')
  GROUP BY f.organ, c.code ORDER BY f.organ, c.code;
END //
DELIMITER ;
