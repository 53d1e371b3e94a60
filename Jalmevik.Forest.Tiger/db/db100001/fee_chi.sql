-- 软件收费单明细: 客户 (provider) 的收费项目与金额
CREATE TABLE fee_chi (
  id varchar(20) NOT NULL,
  provider varchar(20) NOT NULL,
  feecode varchar(20) NOT NULL DEFAULT '',
  corpid varchar(20) NOT NULL DEFAULT '',
  feestart date DEFAULT NULL,
  feeend date DEFAULT NULL,
  money decimal(14,2) NOT NULL DEFAULT 0,
  remark varchar(64) NOT NULL DEFAULT '',
  PRIMARY KEY (id, provider, feecode)
) DEFAULT CHARSET=utf8mb4;
-- 现金费用收取确认单明细: 所收的费用单 code 与流水 acckd
ALTER TABLE fee_chi ADD COLUMN IF NOT EXISTS code varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS acckd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS contractid varchar(20) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS organ varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS unit varchar(8) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS counttarget varchar(20) NOT NULL DEFAULT '';
-- 厂商费用登记单/货架陈列费: 明细行标识 kd、排序 tick、合同费用 contract_kd、标准 amount、费用 traffic_fee/sum_fee、货架 zgcode
ALTER TABLE fee_chi ADD COLUMN IF NOT EXISTS kd varchar(40) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS tick int NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS contract_kd varchar(40) NOT NULL DEFAULT '',
  ADD COLUMN IF NOT EXISTS mark varchar(20) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS amount decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS traffic_fee decimal(14,2) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS sum_fee decimal(14,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS zgcode varchar(20) NOT NULL DEFAULT '';
-- 行键为明细行标识 kd (同一费用可有多行: 多门店各店同一费用、应付款专项调整单、现金费用的同一项目); 不写 kd 的单据 (专项调整、现金费用收取、合同费用生成等) 每行由触发器给一个
ALTER TABLE fee_chi DROP PRIMARY KEY, ADD PRIMARY KEY (id, kd);
DELIMITER //
CREATE TRIGGER fee_chi_kd_insert BEFORE INSERT ON fee_chi FOR EACH ROW
BEGIN
  IF NEW.kd = '' THEN SET NEW.kd = UUID(); END IF;
END //
DELIMITER ;
-- 堆头/专架陈列费: 陈列的起止日期
ALTER TABLE fee_chi ADD COLUMN IF NOT EXISTS startdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS enddate date DEFAULT NULL, MODIFY provider varchar(20) NOT NULL DEFAULT '';
-- 软件服务费明细的已收金额 (分佣结算时为年度佣金)
ALTER TABLE fee_chi ADD COLUMN IF NOT EXISTS sum_paid decimal(14,2) NOT NULL DEFAULT 0;
-- 堆头专架费用报表 分配给供应商 写的陈列费行: 陈列起止 startdate/enddate (行上不写供应商)
ALTER TABLE fee_chi ADD COLUMN IF NOT EXISTS startdate date DEFAULT NULL, ADD COLUMN IF NOT EXISTS enddate date DEFAULT NULL, MODIFY provider varchar(20) NOT NULL DEFAULT '';
