DROP TABLE IF EXISTS sys_lock;
-- 扎帐锁: 盘点结存刷新期间的一行, 刷新结束删除
CREATE TABLE sys_lock (
  recdate datetime NOT NULL
) DEFAULT CHARSET=utf8mb4;
