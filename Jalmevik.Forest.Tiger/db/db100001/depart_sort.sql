-- 门店类别对应部门: 门店 organ 的类别 sort 的商品归部门 depart
DROP TABLE IF EXISTS depart_sort;
CREATE TABLE depart_sort (
  corpid varchar(20) NOT NULL DEFAULT '',
  organ varchar(20) NOT NULL,
  sort varchar(20) NOT NULL,
  depart varchar(20) NOT NULL DEFAULT '',
  PRIMARY KEY (organ, sort)
) DEFAULT CHARSET=utf8mb4;
