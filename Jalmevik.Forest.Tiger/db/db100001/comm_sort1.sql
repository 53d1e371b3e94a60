-- 商品类别的副本 (启动时由 comm_sort 重建, 用来求 parent)
CREATE TABLE comm_sort1 (
  code varchar(20) NOT NULL,
  name varchar(64) NOT NULL DEFAULT '',
  parent varchar(20) NOT NULL DEFAULT '',
  grade int NOT NULL DEFAULT 0,
  state varchar(8) NOT NULL DEFAULT '正常',
  PRIMARY KEY (code)
) DEFAULT CHARSET=utf8mb4;
