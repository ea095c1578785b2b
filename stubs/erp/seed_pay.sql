-- The payment settings the ERP keeps for the shop (loaded after seed.sql): the Alipay partner id,
-- MD5 key and the account its receipts post to; the WeChat Pay app id, merchant id, API key, app
-- secret and account. They match the stand-in gateway (stubs/paygate), which signs and checks
-- with the same partner/merchant and keys. Both kinds of receipt post to the company account AC01.
update b2b_config c
set c.ali_pid = '2088000000000001', c.ali_shkey = 'alipaystandinmd5key0000000000001', c.ali_accountid = 'AC01',
    c.wx_appid = 'wxstandin0000001', c.wx_mchid = '1900000001', c.wx_key = 'wxpaystandinapikey00000000000001',
    c.wx_appsecret = 'wxstandinappsecret00000000000001', c.wx_accountid = 'AC01'
where c.id = 1;
