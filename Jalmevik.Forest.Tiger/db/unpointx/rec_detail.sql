-- 收款明细 (模板服务器): 费用单 billid 的收款, 有订单号 orderid 即已收取 (软件费用收款单、客户费用收取登记单按收取状态查询)
CREATE TABLE rec_detail (
  billid varchar(20) NOT NULL,
  orderid varchar(40) DEFAULT NULL,
  KEY billid (billid)
) DEFAULT CHARSET=utf8mb4;
