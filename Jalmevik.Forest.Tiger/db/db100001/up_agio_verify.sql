-- 货架费用登记单 (堆头专架费用) 审核: 各货位的费用 (金额 amount) 按单头门店、供应商与期间记入堆头/专架陈列费 (每张单据各自的行), 合计记入供应商往来的费用;
-- 商品促销单审核 (自主打折、近效期、会员特价、按量促销等): 明细按促销部门 (单头部门, 或 moreitem 所列门店/部门, 或单据门店的部门) 写入促销商品, 新售价为所有顾客的促销价, 新会员价为会员价 (商品会员特价只对会员: 未录新会员价时新售价即会员价), 最低购买为按量条件; 单头记审核人
DELIMITER //
CREATE PROCEDURE up_agio_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
proc: BEGIN
  IF EXISTS (SELECT 1 FROM msadjust_fath WHERE id = as_id) THEN
    CALL up_buysend_verify(as_corpid, as_id, as_operator);
    LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND bill_type = '货架费用登记单') THEN
    IF NOT EXISTS (SELECT 1 FROM adjust_chi WHERE id = as_id AND code <> '' AND IFNULL(amount, 0) > 0) THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入货位与费用!';
    END IF;
    REPLACE INTO frame_fee (corpid, organ, code, provider, traffic_fee, sum_fee, recdate, startdate, enddate, operator, remark)
      SELECT as_corpid, IF(f.organ_code <> '', f.organ_code, f.organ), c.code, IFNULL(f.provider, ''), c.amount,
        c.amount, NOW(), f.startdate, f.enddate, as_operator, as_id
      FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '' AND IFNULL(c.amount, 0) > 0;
    INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, sum_fee, remark)
      SELECT as_corpid, as_id, f.bill_type, IFNULL(f.busdate, CURDATE()), IF(f.organ_code <> '', f.organ_code, f.organ), f.provider, f.contractid, '堆头专架费用', SUM(fee.sum_fee), f.remark
      FROM adjust_fath f INNER JOIN frame_fee fee ON fee.remark = f.id WHERE f.id = as_id AND IFNULL(f.provider, '') <> '' GROUP BY f.id;
    UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
    LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND (startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销价格或促销日期无效!';
  END IF;
  -- 促销商品: 录了价格的明细商品 (会员卡类返利只录返利率即可), 折扣率与单头卡类别 (空为所有顾客) 随它写入;
  -- 会员卡类折扣促销与返利的供应商、类别、部门、商场、会员价折扣 (kind): 明细编码是供应商、类别、部门或门店 (窗口的下拉), 只录折扣率,
  -- 写入供应商的、类别 (含下级类别) 的、部门或门店所经营 (sell_data) 的各商品, 部门与门店的商品只在该部门或门店的部门; 折扣促销的价格按折扣率由售价 (会员价折扣由会员价) 算出
  REPLACE INTO pop_info (id, depart, code, price, memprice, minamou_buy, agio, vip_type, startdate, enddate, bill_type, organ, kd)
    SELECT c.id, d.code, IF(c.kind = '', c.code, g.code),
      IF(c.kind <> '' AND f.bill_type = '会员卡类折扣促销', ROUND(IF(c.kind = '会员价折扣' AND g.memprice > 0, g.memprice, g.price) * c.agio / 100, 2), IF(f.bill_type = '商品会员特价', 0, IFNULL(c.price_new, 0))),
      IF(f.bill_type = '商品会员特价' AND IFNULL(c.memp_new, 0) = 0, IFNULL(c.price_new, 0), IFNULL(c.memp_new, 0)),
      IFNULL(c.minamou_buy, 0), IFNULL(c.agio, 0), f.vip_type, f.startdate, f.enddate, f.bill_type, d.organ_code, UUID()
    FROM (SELECT c.id, c.code, c.price_new, c.memp_new, c.minamou_buy, c.agio, IF(f.bill_type IN ('会员卡类折扣促销', '会员卡类返利')
        AND f.provider IN ('供应商折扣', '类别折扣', '部门折扣', '商场折扣', '会员价折扣'), f.provider, '') AS kind FROM adjust_chi c INNER JOIN adjust_fath f ON f.id = c.id WHERE c.id = as_id) c
      INNER JOIN adjust_fath f ON f.id = c.id
      INNER JOIN sys_depart d ON d.state = '正常' AND IF(IFNULL(f.depart, '') <> '', d.code = f.depart,
        IF(TRIM(BOTH ',' FROM IFNULL(f.moreitem, '')) <> '', FIND_IN_SET(d.organ_code, TRIM(BOTH ',' FROM f.moreitem)) OR FIND_IN_SET(d.code, TRIM(BOTH ',' FROM f.moreitem)), d.organ_code = IF(f.organ_code <> '', f.organ_code, f.organ)))
        AND (c.kind NOT IN ('部门折扣', '商场折扣', '会员价折扣') OR IF(c.kind = '部门折扣', d.code, d.organ_code) = c.code)
      LEFT JOIN commodity g ON (c.kind = '供应商折扣' AND g.provider = c.code) OR (c.kind = '类别折扣' AND g.sort LIKE CONCAT(c.code, '%'))
        OR (c.kind IN ('部门折扣', '商场折扣', '会员价折扣') AND g.code IN (SELECT s.code FROM sell_data s WHERE s.depart = d.code))
    WHERE IF(c.kind = '', c.price_new > 0 OR c.memp_new > 0 OR (f.bill_type = '会员卡类返利' AND c.agio > 0), c.agio > 0 AND g.code IS NOT NULL);
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '促销价格或促销日期无效!';
  END IF;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
