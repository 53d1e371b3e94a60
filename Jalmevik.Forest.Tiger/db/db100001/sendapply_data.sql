DROP TABLE IF EXISTS sendapply_data;
-- 要货处理(旧)的分货数据: 门店 organ 每个商品的要货部门 depart、发货部门 export、发货门店 store_organ 和数量; 订货处理补齐空的部门, 作废处理删去数量为0的行 (代码里没有写入它的地方)
CREATE TABLE sendapply_data (
  organ varchar(20) NOT NULL DEFAULT '',
  store_organ varchar(20) NOT NULL DEFAULT '',
  depart varchar(20) NOT NULL DEFAULT '',
  export varchar(20) NOT NULL DEFAULT '',
  code varchar(20) NOT NULL,
  amount decimal(14,3) NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;
