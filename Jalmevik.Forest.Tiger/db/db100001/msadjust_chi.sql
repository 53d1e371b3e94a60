-- 买送免单促销单明细, 与调价单明细同构
CREATE TABLE msadjust_chi LIKE adjust_chi;
