-- 结算单的明细: 供应商 (合同、门店) 截止日期前未结清的往来票据, 每张一行
DROP PROCEDURE IF EXISTS up_balance_genarate;
DELIMITER //
CREATE PROCEDURE up_balance_genarate(IN as_corpid varchar(20), IN as_id varchar(20), IN as_provider varchar(20), IN as_contractid varchar(32), IN ad_enddate date,
    IN as_organ varchar(20), IN as_bill_type varchar(20), IN as_operator varchar(20), IN as_organ_code varchar(20), IN as_now varchar(20))
BEGIN
  DELETE FROM balance_chi WHERE id = as_id;
  INSERT INTO balance_chi (id, voucher, bill_type, accountdate, occur_sum, sum_paid, reced_sum, resu)
    SELECT as_id, voucher, bill_type, busdate, occur_sum, sum_paid, 0, '0' FROM account_prov
    WHERE provider = as_provider AND (as_contractid = '' OR contractid = as_contractid) AND (as_organ = '' OR organ = as_organ)
      AND IFNULL(busdate, ad_enddate) <= ad_enddate AND occur_sum - sum_paid <> 0 AND resu = 0;
END //
DELIMITER ;
