-- 表名目录 (登录时 insert ... from sysobjects where name='system_config' 取一行)
CREATE VIEW sysobjects AS SELECT table_name AS name FROM information_schema.tables WHERE table_schema = 'db100001';
