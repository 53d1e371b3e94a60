-- 合同费用更正单审核: 更正后的金额、付款方式、期间写回合同费用行, 单头记审核人
DELIMITER //
CREATE PROCEDURE up_contract_fee_modify_verify(IN as_corpid varchar(20), IN as_id varchar(20), IN as_operator varchar(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM adjust_fath WHERE id = as_id AND IFNULL(verifier, '') = '') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据不存在或已审核!';
  END IF;
  UPDATE contract_fee INNER JOIN contract_fee_chi ON contract_fee_chi.contract_kd = contract_fee.kd
    SET contract_fee.amount = contract_fee_chi.amount, contract_fee.sum_pay = contract_fee_chi.sum_pay,
      contract_fee.paystyle = contract_fee_chi.paystyle, contract_fee.startdate = contract_fee_chi.startdate,
      contract_fee.enddate = contract_fee_chi.enddate
    WHERE contract_fee_chi.id = as_id;
  UPDATE adjust_fath SET verifier = as_operator, ver_date = NOW() WHERE id = as_id;
END //
DELIMITER ;
