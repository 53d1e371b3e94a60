-- 重新生成收银员对帐表: 日期段内某店 (前缀) 的付款、找钱、退货流水 (未登帐的与已登帐的) 按日、店、收银员汇总
DELIMITER //
CREATE PROCEDURE up_receive_repo_genarate(IN as_corpid varchar(20), IN as_organ varchar(20), IN ad_start datetime, IN ad_end datetime)
BEGIN
  DELETE FROM receive_repo WHERE busdate >= DATE(ad_start) AND busdate <= DATE(ad_end) AND organ LIKE CONCAT(as_organ, '%');
  INSERT INTO receive_repo (busdate, organ, code, name, sum_cash, sum_xyk, sum_alipay, sum_wzf, sum_other, recnum, sum_reced, sum_all)
    SELECT DATE(s.selldate), d.organ, s.receid, IFNULL(MAX(p.name), ''),
      SUM(CASE WHEN s.type IN ('付款', '找钱') AND s.payment = '现金' THEN s.sum_sell ELSE 0 END),
      SUM(CASE WHEN s.type IN ('付款', '找钱') AND s.payment = '信用卡' THEN s.sum_sell ELSE 0 END),
      SUM(CASE WHEN s.type IN ('付款', '找钱') AND s.payment = '支付宝' THEN s.sum_sell ELSE 0 END),
      SUM(CASE WHEN s.type IN ('付款', '找钱') AND s.payment = '微支付' THEN s.sum_sell ELSE 0 END),
      SUM(CASE WHEN s.type IN ('付款', '找钱') AND s.payment NOT IN ('现金', '信用卡', '支付宝', '微支付') THEN s.sum_sell ELSE 0 END),
      COUNT(DISTINCT CASE WHEN s.type = '付款' THEN CONCAT(s.posid, '-', s.receipt) END),
      SUM(CASE WHEN s.type = '退货' THEN s.sum_sell ELSE 0 END),
      SUM(CASE WHEN s.type IN ('付款', '找钱') THEN s.sum_sell ELSE 0 END)
    FROM (SELECT selldate, posid, receid, receipt, type, payment, depart, sum_sell FROM sell_waste_day
      UNION ALL SELECT selldate, posid, receid, receipt, type, payment, depart, sum_sell FROM sell_waste_all) s
      JOIN sys_depart d ON d.code = s.depart LEFT JOIN personnel p ON p.code = s.receid
    WHERE s.selldate >= DATE(ad_start) AND s.selldate < DATE_ADD(DATE(ad_end), INTERVAL 1 DAY) AND d.organ LIKE CONCAT(as_organ, '%')
    GROUP BY DATE(s.selldate), d.organ, s.receid;
END //
DELIMITER ;
