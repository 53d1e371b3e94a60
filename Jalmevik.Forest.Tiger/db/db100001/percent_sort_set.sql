-- 门店类别设置: bill_type 类别提成设置 (提成 integral 起点 integral_line) / 门店类别品项数 (品项数 nums, 刷新数据 counts it)
DROP TABLE IF EXISTS percent_sort_set;
CREATE TABLE percent_sort_set (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL,
  sort varchar(20) NOT NULL,
  bill_type varchar(20) NOT NULL,
  integral_line decimal(14,2) NOT NULL DEFAULT 0,
  integral decimal(14,2) NOT NULL DEFAULT 0,
  notes varchar(255) NOT NULL DEFAULT '',
  state varchar(8) NOT NULL DEFAULT '正常',
  nums decimal(12,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (organ, sort, bill_type)
) DEFAULT CHARSET=utf8mb4;
