-- 满省促销销售流水: 销售流水加满省金额
CREATE TABLE sell_waste_disc LIKE sell_waste_day;
ALTER TABLE sell_waste_disc ADD COLUMN IF NOT EXISTS discount decimal(12,2) NOT NULL DEFAULT 0;
