-- 买送免单促销单单头 (bill_083), 与调价单单头同构
CREATE TABLE msadjust_fath LIKE adjust_fath;
