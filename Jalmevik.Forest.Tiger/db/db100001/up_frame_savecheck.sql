-- 商品货位图设置 转实盘单 (w_bill_comframe): 所选货位图 (单号以 ; 分隔) 各生成一张未审核的商品实盘单 (盘点部门为货位图部门, 盘点日期为 ad_busdate), 明细为货位图商品、实盘数量待录; 返回新单号, 每个后跟逗号
DROP PROCEDURE IF EXISTS up_frame_savecheck;
DELIMITER //
CREATE PROCEDURE up_frame_savecheck(IN as_corpid varchar(20), IN as_ids text, IN ad_busdate date, IN as_operator varchar(20))
BEGIN
  DECLARE ls_frame, ls_id varchar(20);
  DECLARE ls_prefix varchar(60);
  DECLARE ls_ids text DEFAULT '';
  DECLARE lb_done int DEFAULT 0;
  DECLARE cur_frame CURSOR FOR SELECT id FROM frame_fath WHERE FIND_IN_SET(id, REPLACE(as_ids, ';', ',')) AND EXISTS (SELECT 1 FROM frame_chi WHERE frame_chi.id = frame_fath.id AND frame_chi.code <> '') ORDER BY id;
  DECLARE CONTINUE HANDLER FOR NOT FOUND SET lb_done = 1;
  OPEN cur_frame;
  lp: LOOP
    FETCH cur_frame INTO ls_frame;
    IF lb_done = 1 THEN LEAVE lp; END IF;
    SET ls_prefix = CONCAT(SUBSTRING((SELECT IF(organ_code <> '', organ_code, organ) FROM frame_fath WHERE id = ls_frame), 3), LEFT(IFNULL((SELECT message FROM system_config WHERE code = 'bill_015'), ''), 2), DATE_FORMAT(CURDATE(), '%y%m%d'));
    SET ls_id = uf_get_billid(as_corpid, 'bill_015', ls_prefix, CHAR_LENGTH(ls_prefix) + 4);
    INSERT INTO check_fath (id, corpid, bill_type, organ_code, organ, import, sourceid, busdate, operator, recdate, remark)
      SELECT ls_id, as_corpid, '商品实盘单', organ_code, IFNULL((SELECT organ FROM sys_depart WHERE code = frame_fath.depart), organ), depart, id, ad_busdate, as_operator, NOW(), CONCAT('货位图', id) FROM frame_fath WHERE id = ls_frame;
    INSERT IGNORE INTO check_chi (id, code, barcode) SELECT ls_id, code, barcode FROM frame_chi WHERE id = ls_frame AND code <> '';
    SET ls_ids = CONCAT(ls_ids, ls_id, ',');
  END LOOP;
  CLOSE cur_frame;
  SELECT ls_ids;
END //
DELIMITER ;
