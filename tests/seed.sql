INSERT INTO SYS_USER VALUES (2, 'operator', 'operator'), (3, 'guest', 'guest');
INSERT INTO SYS_USER_RIGHT VALUES (2, '502', '1');
INSERT INTO GW_OP VALUES (1, '移动通道'), (2, '联通通道');
INSERT INTO GW_CLIENT VALUES ('C1', '客户一', '张三', '13800000000');
INSERT INTO GW_SP VALUES ('SP01', 'C1', '帐号一'), ('SP02', 'C1', '帐号二');
INSERT INTO GW_AP VALUES (1, 'AP1', 7001, 'code1', '134', '130', '133', NULL),
    (2, 'AP2', 7002, 'code2', '135', '131', '153', '{"apInThreshold":10,"apPendingThreshold":0}'),
    (3, 'AP3', 7003, 'code3', '', '', '', NULL);
INSERT INTO GW_OP_GROUP VALUES (1, 'G1', '[{"opid":1,"weight":5}]'), (9, 'G9', '[{"opid":2,"weight":1}]');
INSERT INTO GW_RPT_CODE VALUES ('DELIVRD', '0', '2026-01-01 10:00:00', '成功'), ('EXPIRED', '1', '2026-01-01 10:00:00', '过期'),
    ('REJECTD', '2', '2026-01-01 10:00:00', '拒绝');
INSERT INTO GW_AUDIT_CACHE (HASH_CODE, SP_ID, BUSINESS_CODE, CONTENT, FORMAT_CONTENT, STATUS, CREATE_TIME) VALUES
    ('H1', 'SP01', 'B1', '验证码1234', '验证码*', 0, '2026-01-01 10:00:00'),
    ('H1', 'SP01', 'B1', '验证码5678', '验证码*', 0, '2026-01-01 10:01:00'),
    ('H2', 'SP02', 'B2', '促销活动', '促销活动', 0, '2026-01-01 11:00:00'),
    ('H3', 'SP01', 'B1', '通知三', '通知三', 0, '2026-01-01 12:00:00'),
    ('H4', 'SP01', 'B1', '通知四', '通知四', 0, '2026-01-01 12:00:00'),
    ('H5', 'SP01', 'B1', '通知五', '通知五', 0, '2026-01-01 12:00:00');
