-- 费用、往来、结算、合同、银行帐户流水 (account_bank) 单据的审核/取消审核过程
DROP PROCEDURE IF EXISTS up_cashfee_verify;
DROP PROCEDURE IF EXISTS up_r_balance_invoice_two;
DROP PROCEDURE IF EXISTS up_repo_blance_ly;
DROP PROCEDURE IF EXISTS up_voucher_verify;
DROP PROCEDURE IF EXISTS up_commseller_verify;
DROP PROCEDURE IF EXISTS up_cashfee_rollback;
DROP PROCEDURE IF EXISTS up_fee_item_rollback;
DROP PROCEDURE IF EXISTS up_cashfee_pay_rollback;
DROP PROCEDURE IF EXISTS up_customer_fee_verify;
DROP PROCEDURE IF EXISTS up_customer_fee_rollback;
DROP PROCEDURE IF EXISTS up_feeadjust_verify;
DROP PROCEDURE IF EXISTS up_feeadjust_rollback;
DROP PROCEDURE IF EXISTS up_pay_record_post;
DROP PROCEDURE IF EXISTS up_pay_record_unpost;
DROP PROCEDURE IF EXISTS up_bank_verify;
DROP PROCEDURE IF EXISTS up_bank_rollback;
DROP PROCEDURE IF EXISTS up_income_verify;
DROP PROCEDURE IF EXISTS up_income_rollback;
DROP PROCEDURE IF EXISTS up_loan_verify;
DROP PROCEDURE IF EXISTS up_loan_rollback;
DROP PROCEDURE IF EXISTS up_loanrepay_verify;
DROP PROCEDURE IF EXISTS up_loanrepay_rollback;
DROP PROCEDURE IF EXISTS up_invoice_verify;
DROP PROCEDURE IF EXISTS up_invoice_rollback;
DROP PROCEDURE IF EXISTS up_pay_rollback;
DROP PROCEDURE IF EXISTS up_balance_rollback;
DROP PROCEDURE IF EXISTS up_balance_treasurer;
DROP PROCEDURE IF EXISTS up_balance_trea_rollback;
DROP PROCEDURE IF EXISTS up_pf_balance_verify;
DROP PROCEDURE IF EXISTS up_pf_balance_rollback;
DROP PROCEDURE IF EXISTS up_outbusy_verify;
DROP PROCEDURE IF EXISTS up_outbusy_rollback;
DROP PROCEDURE IF EXISTS up_contract_verify;
DROP PROCEDURE IF EXISTS up_contract_rollback;
DELIMITER //
-- 现金费用登记单审核: 与厂商费用登记单相同, 每个费用明细记一行供应商费用流水 (待现金收取确认)
CREATE PROCEDURE up_cashfee_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_prov_verify(as_corpid, as_id, as_operator);
END //
-- 现金费用登记单/费用项目单取消审核: 已收取的不能取消, 删除费用流水
CREATE PROCEDURE up_cashfee_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_prov_rollback(as_corpid, as_id, as_operator);
END //
CREATE PROCEDURE up_fee_item_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_fee_prov_rollback(as_corpid, as_id, as_operator);
END //
-- 现金费用收取确认单取消审核: 本单收取的费用流水退回未收, 清除审核人
CREATE PROCEDURE up_cashfee_pay_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE account_fee SET payid = '' WHERE payid = as_id;
  UPDATE fee_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 客户费用登记单 (支出) 审核: 各客户的支出费用冲减客户往来的费用 (sum_fee 记负数)
CREATE PROCEDURE up_customer_fee_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM fee_chi WHERE id = as_id AND money <> 0 AND provider <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据没有客户费用!';
  END IF;
  INSERT INTO account_client (corpid, voucher, bill_type, busdate, organ, client, contractid, resume, occur_sum, sum_fee, sum_paid, resu, remark)
    SELECT as_corpid, f.id, f.bill_type, IFNULL(f.busdate, CURDATE()), IF(f.organ = '', f.organ_code, f.organ), c.provider, MAX(c.contractid), '客户费用支出', 0, -SUM(c.money), 0, 0, f.remark
    FROM fee_chi c INNER JOIN fee_fath f ON f.id = c.id WHERE c.id = as_id AND c.provider <> '' GROUP BY f.id, c.provider;
  UPDATE fee_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_customer_fee_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_service_fee_rollback(as_corpid, as_id, as_operator);
END //
-- 应付款专项调整单审核: 各供应商的调整金额记入供应商往来的应付发生额
CREATE PROCEDURE up_feeadjust_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM fee_chi WHERE id = as_id AND money <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有调整金额的明细!';
  END IF;
  INSERT INTO account_prov (corpid, voucher, bill_type, busdate, organ, provider, contractid, resume, occur_sum, remark)
    SELECT as_corpid, f.id, f.bill_type, IFNULL(f.busdate, CURDATE()), IF(f.organ = '', f.organ_code, f.organ), IF(c.provider = '', f.provider, c.provider),
      MAX(IF(c.contractid = '', f.contractid, c.contractid)), '专项调整', SUM(c.money), f.remark
    FROM fee_chi c INNER JOIN fee_fath f ON f.id = c.id WHERE c.id = as_id AND c.money <> 0 GROUP BY f.id, IF(c.provider = '', f.provider, c.provider);
  UPDATE fee_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 应付款专项调整单取消审核: 已付款或已结算的不能取消, 删除往来
CREATE PROCEDURE up_feeadjust_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM fee_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM account_prov WHERE voucher = as_id AND (sum_paid <> 0 OR resu <> 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据已经结算,不能取消审核!';
  END IF;
  DELETE FROM account_prov WHERE voucher = as_id;
  UPDATE fee_fath SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 收付款单审核: 金额按 ai_sign 记入帐户 bank_code 的流水 (1 收入, -1 支出), 单头记审核人
CREATE PROCEDURE up_pay_record_post(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20), IN ai_sign int)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND (bank_code = '' OR sum_paid <= 0)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入帐户与金额!';
  END IF;
  INSERT INTO account_bank (corpid, organ, code, busdate, bill_type, billid, resume, sum_in, sum_out, remark)
    SELECT as_corpid, organ_code, bank_code, busdate, bill_type, id, bill_type, IF(ai_sign > 0, sum_paid, 0), IF(ai_sign < 0, sum_paid, 0), remark FROM pay_record WHERE id = as_id;
  UPDATE pay_record SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 收付款单取消审核: 删除本单的帐户流水, 清除审核人
CREATE PROCEDURE up_pay_record_unpost(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  DELETE FROM account_bank WHERE billid = as_id;
  UPDATE pay_record SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 帐户变更单审核: 金额从转出帐户 (bank_code) 转入转入帐户 (balaid)
CREATE PROCEDURE up_bank_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND (balaid = '' OR balaid = bank_code)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '转入帐户无效!';
  END IF;
  CALL up_pay_record_post(as_corpid, as_id, as_operator, -1);
  INSERT INTO account_bank (corpid, organ, code, busdate, bill_type, billid, resume, sum_in, sum_out, remark)
    SELECT as_corpid, organ_code, balaid, busdate, bill_type, id, bill_type, sum_paid, 0, remark FROM pay_record WHERE id = as_id;
END //
CREATE PROCEDURE up_bank_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_unpost(as_corpid, as_id, as_operator);
END //
-- 收入登记单审核: 记入帐户收入 (营业外支出登记单记支出)
CREATE PROCEDURE up_income_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_post(as_corpid, as_id, as_operator, IF(EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND bill_type = '营业外支出登记单'), -1, 1));
END //
CREATE PROCEDURE up_income_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_unpost(as_corpid, as_id, as_operator);
END //
-- 营业外支出登记单审核: 记入帐户支出
CREATE PROCEDURE up_outbusy_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_post(as_corpid, as_id, as_operator, -1);
END //
CREATE PROCEDURE up_outbusy_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_unpost(as_corpid, as_id, as_operator);
END //
-- 借款登记单审核: 借给借款人 (provider) 的金额记为帐户支出
CREATE PROCEDURE up_loan_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND provider = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入借款人!';
  END IF;
  CALL up_pay_record_post(as_corpid, as_id, as_operator, -1);
END //
-- 借款登记单取消审核: 取消后借款人的还款不能超过借款
CREATE PROCEDURE up_loan_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF (SELECT IFNULL(SUM(IF(r.bill_type = '借款登记单', r.sum_paid, -r.sum_paid)), 0) FROM pay_record r INNER JOIN pay_record l ON l.provider = r.provider AND l.id = as_id
      WHERE r.bill_type IN ('借款登记单', '还款登记单') AND IFNULL(r.verifier, '') <> '' AND r.id <> as_id) < 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '借款已经还款,不能取消审核!';
  END IF;
  CALL up_pay_record_unpost(as_corpid, as_id, as_operator);
END //
-- 还款登记单审核: 不能超过借款人未还的借款, 还款记为帐户收入
CREATE PROCEDURE up_loanrepay_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF (SELECT IFNULL(SUM(IF(r.bill_type = '借款登记单', r.sum_paid, -r.sum_paid)), 0) FROM pay_record r INNER JOIN pay_record p ON p.provider = r.provider AND p.id = as_id
      WHERE r.bill_type IN ('借款登记单', '还款登记单') AND IFNULL(r.verifier, '') <> '') < (SELECT sum_paid FROM pay_record WHERE id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '还款金额超过未还借款!';
  END IF;
  CALL up_pay_record_post(as_corpid, as_id, as_operator, 1);
END //
CREATE PROCEDURE up_loanrepay_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  CALL up_pay_record_unpost(as_corpid, as_id, as_operator);
END //
-- 税票记录单审核: 税票金额记入结算单 (balaid) 的已开票金额
CREATE PROCEDURE up_invoice_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM pay_record p INNER JOIN balance_fath b ON b.id = p.balaid WHERE p.id = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入结算单号!';
  END IF;
  UPDATE balance_fath INNER JOIN pay_record ON pay_record.balaid = balance_fath.id SET balance_fath.sum_invoice = balance_fath.sum_invoice + pay_record.sum_paid WHERE pay_record.id = as_id;
  UPDATE pay_record SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
CREATE PROCEDURE up_invoice_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE balance_fath INNER JOIN pay_record ON pay_record.balaid = balance_fath.id SET balance_fath.sum_invoice = balance_fath.sum_invoice - pay_record.sum_paid WHERE pay_record.id = as_id;
  UPDATE pay_record SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 付款记录单取消审核: 所付金额从结算单的实付中退回, 删除供应商往来的付款与付款帐户的支出
CREATE PROCEDURE up_pay_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pay_record WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  UPDATE balance_fath INNER JOIN pay_record ON pay_record.balaid = balance_fath.id SET balance_fath.sum_pay = balance_fath.sum_pay - pay_record.sum_paid WHERE pay_record.id = as_id;
  DELETE FROM account_prov WHERE voucher = as_id;
  DELETE FROM account_bank WHERE billid = as_id;
  UPDATE pay_record SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 厂商结算单取消审核: 已财务审核或已有付款/开票的不能取消, 结算的往来票据退回未结算, 清除审核人
CREATE PROCEDURE up_balance_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') OR EXISTS (SELECT 1 FROM pay_record WHERE balaid = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '结算单已经付款或财务审核,不能取消审核!';
  END IF;
  UPDATE account_prov a INNER JOIN balance_chi c ON c.voucher = a.voucher INNER JOIN balance_fath f ON f.id = c.id AND f.provider = a.provider AND (f.organ = '' OR a.organ = f.organ)
    SET a.resu = 0 WHERE c.id = as_id AND c.reced_sum <> 0;
  UPDATE balance_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 结算单财务审核: 已审核的结算单记财务审核人
CREATE PROCEDURE up_balance_treasurer(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') <> '' AND IFNULL(treasurer, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、未审核或已财务审核!';
  END IF;
  UPDATE balance_fath SET treasurer = as_operator, tre_date = NOW() WHERE id = as_id;
END //
-- 结算单取消财务审核: 已有付款的不能取消, 清除财务审核人
CREATE PROCEDURE up_balance_trea_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(treasurer, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或未财务审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM pay_record WHERE balaid = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '结算单已经付款,不能取消!';
  END IF;
  UPDATE balance_fath SET treasurer = NULL, tre_date = NULL WHERE id = as_id;
END //
-- 客户结算单审核: 各行本次结算 reced_sum 记入客户往来的已收款, 收清的记结算标记; 结算金额为其合计
CREATE PROCEDURE up_pf_balance_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM balance_chi WHERE id = as_id AND reced_sum <> 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '没有本次结算的票据!';
  END IF;
  IF EXISTS (SELECT 1 FROM balance_chi c INNER JOIN balance_fath f ON f.id = c.id INNER JOIN account_client a ON a.voucher = c.voucher AND a.client = f.provider
             WHERE c.id = as_id AND c.reced_sum > a.occur_sum + a.sum_fee - a.sum_paid) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '结算金额超过票据未收金额!';
  END IF;
  UPDATE account_client a INNER JOIN balance_chi c ON c.voucher = a.voucher INNER JOIN balance_fath f ON f.id = c.id AND f.provider = a.client
    SET a.resu = IF(a.sum_paid + c.reced_sum >= a.occur_sum + a.sum_fee, 1, 0), a.sum_paid = a.sum_paid + c.reced_sum WHERE c.id = as_id;
  UPDATE balance_fath SET sum_bala = (SELECT SUM(reced_sum) FROM balance_chi WHERE balance_chi.id = as_id), verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 客户结算单取消审核: 已财务审核的不能取消, 客户往来的已收款与结算标记退回
CREATE PROCEDURE up_pf_balance_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM balance_fath WHERE id = as_id AND IFNULL(verifier, '') <> '' AND IFNULL(treasurer, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在、未审核或已财务审核!';
  END IF;
  UPDATE account_client a INNER JOIN balance_chi c ON c.voucher = a.voucher INNER JOIN balance_fath f ON f.id = c.id AND f.provider = a.client
    SET a.resu = 0, a.sum_paid = a.sum_paid - c.reced_sum WHERE c.id = as_id;
  UPDATE balance_fath SET verifier = NULL, ver_date = NULL WHERE id = as_id;
END //
-- 供应商合同审核: 须有供应商与有效的合同期间, 审核后合同生效 (单据引用)
CREATE PROCEDURE up_contract_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM contract WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '合同不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM contract WHERE id = as_id AND (provider = '' OR startdate IS NULL OR enddate IS NULL OR enddate < startdate)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入供应商与有效的合同期间!';
  END IF;
  UPDATE contract SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 供应商合同取消审核: 已有审核单据或往来引用的合同不能取消
CREATE PROCEDURE up_contract_rollback(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM contract WHERE id = as_id AND IFNULL(verifier, '') <> '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '合同不存在或未审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM billdata_fath WHERE contractid = as_id AND IFNULL(verifier, '') <> '') OR EXISTS (SELECT 1 FROM account_prov WHERE contractid = as_id) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '合同已有业务发生,不能取消审核!';
  END IF;
  UPDATE contract SET verifier = '', ver_date = NULL WHERE id = as_id;
END //
-- 结算与发票 (超市端): 期间内已审核的供应商结算单 (客户结算单除外) 按供应商、门店合计结算、实付与发票金额; 门店列表以 # 分隔 (报表把逗号换成 #), 门店、供应商按所输前缀
CREATE PROCEDURE up_r_balance_invoice_two(IN as_corpid varchar(20), IN as_startdate date, IN as_enddate date, IN as_moreorgan varchar(2000), IN as_organ varchar(20), IN as_provider varchar(20))
BEGIN
  SELECT f.provider, (SELECT p.name FROM provider p WHERE p.code = f.provider LIMIT 1) AS provider_name, f.organ,
    SUM(f.sum_bala) AS sum_bala, SUM(f.sum_pay) AS sum_pay, SUM(f.sum_invoice) AS sum_invoice
  FROM balance_fath f
  WHERE f.corpid = as_corpid AND f.bill_type <> '客户结算单' AND IFNULL(f.verifier, '') <> '' AND f.busdate >= as_startdate AND f.busdate <= as_enddate
    AND (REPLACE(IFNULL(as_moreorgan, ''), '#', '') = '' OR INSTR(as_moreorgan, CONCAT('#', f.organ, '#')) > 0)
    AND f.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND f.provider LIKE CONCAT(IFNULL(as_provider, ''), '%')
  GROUP BY f.provider, f.organ;
END //
-- 联营结算单报表: 期间内已审核的联营供应商结算单及其结算的票据
CREATE PROCEDURE up_repo_blance_ly(IN as_startdate date, IN as_enddate date, IN as_organ varchar(20), IN as_id varchar(20), IN as_provider varchar(20), IN as_contractid varchar(32))
BEGIN
  SELECT f.id, f.organ, f.provider, p.name AS provider_name, f.contractid, f.busdate, c.voucher, c.bill_type, c.occur_sum, c.reced_sum, f.sum_fee, f.sum_pay
  FROM balance_fath f INNER JOIN balance_chi c ON c.id = f.id INNER JOIN provider p ON p.code = f.provider AND p.jyfs = '联营'
  WHERE f.bill_type = '厂商结算单' AND IFNULL(f.verifier, '') <> '' AND f.busdate >= IFNULL(as_startdate, '2000-01-01') AND f.busdate <= IFNULL(as_enddate, '2099-12-31')
    AND f.organ LIKE CONCAT(IFNULL(as_organ, ''), '%') AND f.id LIKE CONCAT(IFNULL(as_id, ''), '%')
    AND f.provider LIKE CONCAT(IFNULL(as_provider, ''), '%') AND f.contractid LIKE CONCAT(IFNULL(as_contractid, ''), '%')
  ORDER BY f.id, c.voucher;
END //
-- 记帐凭证审核: 须有分录且借贷平衡
CREATE PROCEDURE up_voucher_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM kd_voucher_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM kd_voucher_chi WHERE id = as_id AND md + mc <> 0) OR (SELECT SUM(md) - SUM(mc) FROM kd_voucher_chi WHERE id = as_id) <> 0 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '凭证没有分录或借贷不平衡!';
  END IF;
  UPDATE kd_voucher_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
-- 营业员商品设置审核: 明细商品在门店的营业员 (manager, 没有时单头的) 与提成比例自单头期间起记入营业员商品
CREATE PROCEDURE up_commseller_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM frame_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  IF EXISTS (SELECT 1 FROM frame_chi c INNER JOIN frame_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '' AND c.manager = '' AND f.manager = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '请输入营业员!';
  END IF;
  INSERT INTO frame_dtl (organ, code, manager, rate, startdate, enddate)
    SELECT IF(c.organ <> '', c.organ, IF(f.organ = '', f.organ_code, f.organ)), c.code, IF(c.manager <> '', c.manager, f.manager), IF(c.rate <> 0, c.rate, f.rate), IFNULL(f.startdate, CURDATE()), f.enddate
    FROM frame_chi c INNER JOIN frame_fath f ON f.id = c.id WHERE c.id = as_id AND c.code <> '';
  UPDATE frame_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
