-- The merchant database (schema and seed rows) behind the stand-ins of the merchant database client
-- (com.gbicc.database.udao.AddressDBUtil) and the merchant, points and range-merchant services.
-- Run into a fresh SQLite database (App_Data/merchant.db) when the site first uses it.

-- Rewards of the merchants a promoter recommended (ReceiverTel: the promoter's phone).
CREATE TABLE MerchantReward (
  ID INTEGER PRIMARY KEY, RewardMoney NUMERIC NOT NULL, SettleStatus INTEGER NOT NULL DEFAULT 0,
  RewardNoteID TEXT, TotalAmount NUMERIC NOT NULL, AddTime TEXT NOT NULL, RecommendMerchantID INTEGER NOT NULL,
  BussinsID INTEGER NOT NULL, ReceiverTel TEXT NOT NULL, OrderNo TEXT, InDoing INTEGER NOT NULL DEFAULT 0,
  IsDelete INTEGER NOT NULL DEFAULT 0);

-- Promotion positions a wallet holds.
CREATE TABLE PopularizePosition (ID INTEGER PRIMARY KEY, WalletId TEXT NOT NULL, IsDelete INTEGER NOT NULL DEFAULT 0);

-- Merchants (the merchant service's list).
CREATE TABLE MApp_L_ComMerchants (ID INTEGER PRIMARY KEY, Name TEXT NOT NULL);

-- Work points of a wallet holder (AdditionIntegral in units of 10^-AdditionIntegralOriginDecimal).
CREATE TABLE MWorkerIntegral (
  WalletID TEXT NOT NULL, MobilePhone TEXT, Withdraw_Amount NUMERIC NOT NULL DEFAULT 0,
  AdditionIntegral INTEGER NOT NULL DEFAULT 0, AdditionIntegralOriginDecimal INTEGER NOT NULL DEFAULT 0,
  Surplus INTEGER NOT NULL DEFAULT 0);

-- Range merchants: the reward money a promoter earned on merchants of his range.
CREATE TABLE MRangeMerchant (WalletId TEXT NOT NULL, Phone TEXT, RewardMoney NUMERIC NOT NULL DEFAULT 0);

-- Merchant business centres: the recommendation code (with the check code handed out with it), the
-- logo and the address of the merchant's report QR code.
CREATE TABLE MerchantBusinessCenter (
  ID INTEGER PRIMARY KEY, Name TEXT NOT NULL, LogoImg TEXT, MyRecommendationCode TEXT NOT NULL UNIQUE,
  CheckCode TEXT NOT NULL, ReportQrCode TEXT);

INSERT INTO MApp_L_ComMerchants (ID, Name) VALUES (42, '示例商户'), (43, '校园书店');

INSERT INTO MerchantReward (ID, RewardMoney, SettleStatus, RewardNoteID, TotalAmount, AddTime, RecommendMerchantID, BussinsID, ReceiverTel, OrderNo, InDoing, IsDelete) VALUES
  (1, 12.50, 0, 'RN-0001', 250.00, '2026-11-05 10:00:00', 42, 1, '13800000050', NULL, 0, 0),
  (2, 8.00, 1, 'RN-0002', 160.00, '2026-12-02 09:30:00', 43, 2, '13800000050', NULL, 0, 0),
  (3, 5.00, 0, 'RN-0003', 100.00, '2026-12-03 09:30:00', 42, 1, '13800000050', 'SO-PAID-1', 0, 0),
  (4, 6.00, 0, 'RN-0004', 120.00, '2026-12-04 09:30:00', 42, 1, '13800000050', NULL, 1, 0),
  (5, 7.00, 0, 'RN-0005', 140.00, '2026-12-05 09:30:00', 42, 1, '13800000050', NULL, 0, 1),
  (6, 9.00, 0, 'RN-0006', 180.00, '2026-12-06 09:30:00', 42, 1, '13800000005', NULL, 0, 0),
  (7, 3.00, 0, 'RN-0007', 60.00, '2026-12-07 09:30:00', 99, 9, '13800000050', NULL, 0, 0);

INSERT INTO PopularizePosition (ID, WalletId, IsDelete) VALUES
  (1, '200000000000005001', 0), (2, '200000000000005001', 0), (3, '200000000000005001', 1), (4, '200000000000003002', 0);

INSERT INTO MWorkerIntegral (WalletID, MobilePhone, Withdraw_Amount, AdditionIntegral, AdditionIntegralOriginDecimal, Surplus) VALUES
  ('200000000000005001', '13800000050', 30.00, 123456, 2, 800);

INSERT INTO MRangeMerchant (WalletId, Phone, RewardMoney) VALUES ('200000000000005001', '13800000050', 88.5);

INSERT INTO MerchantBusinessCenter (ID, Name, LogoImg, MyRecommendationCode, CheckCode, ReportQrCode) VALUES
  (1, '示例商户', 'logo-42.png', 'RC-42', 'C42X', NULL),
  (2, '校园书店', 'logo-43.png', 'RC-43', 'C43Y', NULL);
