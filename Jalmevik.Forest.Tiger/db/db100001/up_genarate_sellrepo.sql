-- 收银员缴款单自动检索: 日期段内每日、每店、每收银员、每种付款方式的应交 sum_acc (付款与找钱, 代金券找钱不计) 与已审核缴款单已交的 sum_act
DROP PROCEDURE IF EXISTS up_genarate_sellrepo;
DELIMITER //
CREATE PROCEDURE up_genarate_sellrepo(IN as_organ varchar(20), IN as_receid varchar(20), IN as_start varchar(10), IN as_end varchar(10), IN as_type varchar(20))
BEGIN
  SELECT DATE_FORMAT(t.busdate, '%Y-%m-%d') AS busdate, t.organ AS organ_code, t.organ, t.receid AS code, IFNULL(MAX(p.name), '') AS name, t.payment,
      SUM(t.sum_sell) AS sum_acc,
      IFNULL((SELECT SUM(c.sum_sell) FROM casherror_fath f JOIN casherror_chi c ON c.id = f.id WHERE f.busdate = t.busdate AND f.organ = t.organ
        AND f.receiver = t.receid AND c.payment = t.payment AND IFNULL(f.verifier, '') <> ''), 0) AS sum_act
    FROM (SELECT DATE(s.selldate) AS busdate, d.organ, s.receid, s.payment, CASE WHEN s.payment = '代金券' AND s.type = '找钱' THEN 0 ELSE s.sum_sell END AS sum_sell
            FROM sell_waste_day s JOIN sys_depart d ON d.code = s.depart
            WHERE s.type IN ('付款', '找钱') AND s.selldate >= as_start AND s.selldate < DATE_ADD(as_end, INTERVAL 1 DAY)
          UNION ALL
          SELECT DATE(s.selldate), d.organ, s.receid, s.payment, CASE WHEN s.payment = '代金券' AND s.type = '找钱' THEN 0 ELSE s.sum_sell END
            FROM sell_waste_all s JOIN sys_depart d ON d.code = s.depart
            WHERE s.type IN ('付款', '找钱') AND s.selldate >= as_start AND s.selldate < DATE_ADD(as_end, INTERVAL 1 DAY)) t
      LEFT JOIN personnel p ON p.code = t.receid
    WHERE (as_organ = '' OR t.organ = as_organ) AND (as_receid = '' OR t.receid = as_receid)
    GROUP BY t.busdate, t.organ, t.receid, t.payment;
END //
DELIMITER ;
