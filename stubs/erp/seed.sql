-- Stand-in for the ERP's base data. In the real installation the ERP that owns this database
-- keeps dealers, areas, categories, brands, colours, sizes, goods with their SKUs, prices, stock
-- and pictures, the bank accounts and the site settings; the ERP is not here, so this file loads
-- a small, plain set of that data after the schema and the procedures.
-- Nothing here touches b2b_auth: the registration table stays empty.

set names utf8mb4;

-- Dealers (passwords: test01 / 123456, test02 / 654321, as UPPER-case hex MD5).
insert into Btype (btypeid, parid, usercode, btypename, userpwd, linkman, tel, headimg,
                   recname, recaddress, rectel, discount, balance, SonNum, Deleted, b2benable) values
('1001', '0', 'test01', '广州天河诺沃服饰商行', 'E10ADC3949BA59ABBE56E057F20F883E', '张伟', '020-38881234', '',
 '张伟', '广东省广州市天河区天河路385号', '13800138001', 1, 0, 0, 0, 1),
('1002', '0', 'test02', '杭州西湖锦绣服装店', 'C33367701511B4F6020EC61DED352059', '李娜', '0571-87651234', '',
 '李娜', '浙江省杭州市西湖区文三路90号', '13900139002', 1, 0, 0, 0, 1);

-- Areas: province (parid '0') -> city -> county.
insert into area (areaid, areaname, parid, sortno) values
('440000', '广东省', '0', 1),
('440100', '广州市', '440000', 1),
('440104', '越秀区', '440100', 1),
('440106', '天河区', '440100', 2),
('440300', '深圳市', '440000', 2),
('440304', '福田区', '440300', 1),
('440305', '南山区', '440300', 2),
('330000', '浙江省', '0', 2),
('330100', '杭州市', '330000', 1),
('330102', '上城区', '330100', 1),
('330106', '西湖区', '330100', 2),
('330200', '宁波市', '330000', 2),
('330203', '海曙区', '330200', 1),
('330212', '鄞州区', '330200', 2);

-- Categories (two levels).
insert into ctg (ctgid, ctgname, parid, sortno) values
('01', '男装', '0', 1),
('0101', 'T恤', '01', 1),
('0102', '衬衫', '01', 2),
('0103', '休闲裤', '01', 3),
('02', '女装', '0', 2),
('0201', '连衣裙', '02', 1),
('0202', '针织衫', '02', 2),
('0203', '牛仔裤', '02', 3);

-- Brands (roots have parid '-1'; B0101 is a line of B01).
insert into brand (brandid, brandname, parid, sortno) values
('B01', '诺沃', '-1', 1),
('B0101', '诺沃商务', 'B01', 1),
('B02', '锦绣', '-1', 2),
('B03', '逸风', '-1', 3);

insert into color (colorid, colorname, sortno) values
('C01', '白色', 1),
('C02', '黑色', 2),
('C03', '藏青', 3),
('C04', '灰色', 4),
('C05', '红色', 5),
('C06', '卡其', 6);

insert into size (sizeid, sizename, sortno) values
('S01', 'S', 1),
('S02', 'M', 2),
('S03', 'L', 3),
('S04', 'XL', 4),
('S05', 'XXL', 5);

-- Goods. P012 is off sale (issj 0).
insert into ptype (ptypeid, goodscode, goodsname, ctgid, brandid, unit, price, retailprice, minqty, issj,
                   skuflag, skuname, crowd, season, ishot, isrec, ispromo, ordercount, content, createtime) values
('P001', 'NW-T001', '男士纯棉圆领短袖T恤', '0101', 'B01', '件', 39, 79, 1, 1, 1, '颜色/尺码', '男士', '夏季', 1, 0, 0, 128,
 '<p>精梳纯棉面料，透气舒适，经典圆领设计。</p>', '2025-03-01 09:00:00'),
('P002', 'YF-T002', '男士V领短袖T恤', '0101', 'B03', '件', 45, 99, 1, 1, 1, '颜色/尺码', '男士', '夏季', 0, 1, 0, 64,
 '<p>V领修身版型，弹力棉面料。</p>', '2025-03-05 09:00:00'),
('P003', 'NW-C003', '男士商务长袖衬衫', '0102', 'B0101', '件', 89, 199, 1, 1, 1, '颜色/尺码', '男士', '四季', 1, 1, 0, 96,
 '<p>免烫工艺，挺括有型，适合商务场合。</p>', '2025-02-20 09:00:00'),
('P004', 'NW-C004', '男士牛津纺休闲衬衫', '0102', 'B01', '件', 69, 159, 1, 1, 1, '颜色/尺码', '男士', '春季', 0, 0, 1, 45,
 '<p>牛津纺面料，休闲百搭。</p>', '2025-03-10 09:00:00'),
('P005', 'YF-K005', '男士弹力休闲长裤', '0103', 'B03', '条', 99, 229, 1, 1, 1, '颜色/尺码', '男士', '四季', 0, 0, 0, 37,
 '<p>弹力面料，直筒版型，久坐不皱。</p>', '2025-02-15 09:00:00'),
('P006', 'NW-K006', '男士工装束脚裤', '0103', 'B01', '条', 79, 179, 1, 1, 1, '颜色/尺码', '男士', '秋季', 0, 0, 1, 22,
 '<p>多口袋工装设计，束脚裤型。</p>', '2025-03-12 09:00:00'),
('P007', 'JX-Q007', '女士碎花雪纺连衣裙', '0201', 'B02', '件', 129, 299, 1, 1, 1, '颜色/尺码', '女士', '夏季', 1, 1, 0, 150,
 '<p>轻薄雪纺，碎花印花，收腰显瘦。</p>', '2025-03-15 09:00:00'),
('P008', 'JX-Q008', '女士收腰衬衫裙', '0201', 'B02', '件', 109, 259, 1, 1, 1, '颜色/尺码', '女士', '春季', 0, 0, 1, 58,
 '<p>衬衫领设计，腰带收腰。</p>', '2025-03-08 09:00:00'),
('P009', 'JX-Z009', '女士V领针织开衫', '0202', 'B02', '件', 99, 219, 1, 1, 1, '颜色/尺码', '女士', '秋季', 0, 1, 0, 73,
 '<p>柔软针织，V领开衫，易搭配。</p>', '2025-02-25 09:00:00'),
('P010', 'YF-Z010', '女士圆领羊毛衫', '0202', 'B03', '件', 159, 359, 1, 1, 1, '颜色/尺码', '女士', '冬季', 1, 0, 0, 81,
 '<p>羊毛混纺，保暖不扎身。</p>', '2025-01-20 09:00:00'),
('P011', 'JX-N011', '女士高腰直筒牛仔裤', '0203', 'B02', '条', 119, 269, 1, 1, 1, '颜色/尺码', '女士', '四季', 0, 0, 1, 66,
 '<p>高腰直筒，修饰腿型。</p>', '2025-03-02 09:00:00'),
('P012', 'YF-N012', '女士九分破洞牛仔裤', '0203', 'B03', '条', 99, 229, 1, 0, 1, '颜色/尺码', '女士', '春季', 0, 0, 0, 12,
 '<p>九分裤长，破洞设计（已下架）。</p>', '2024-12-01 09:00:00');

-- SKUs: the colours and sizes of each goods, with stock.
insert into ptype_sku (ptypeid, colorid, sizeid, stockqty)
select g.ptypeid, c.colorid, s.sizeid, 20 + (c.sortno * 7 + s.sortno * 5) % 60
from (select 'P001' ptypeid, 'C01,C02,C04' colors, 'S02,S03,S04' sizes
      union all select 'P002', 'C01,C03', 'S02,S03,S04,S05'
      union all select 'P003', 'C01,C03', 'S02,S03,S04'
      union all select 'P004', 'C01,C06', 'S02,S03,S04'
      union all select 'P005', 'C02,C06', 'S02,S03,S04,S05'
      union all select 'P006', 'C02,C04', 'S02,S03,S04'
      union all select 'P007', 'C05,C01', 'S01,S02,S03'
      union all select 'P008', 'C03,C06', 'S01,S02,S03'
      union all select 'P009', 'C04,C05,C01', 'S01,S02,S03'
      union all select 'P010', 'C02,C04', 'S01,S02,S03,S04'
      union all select 'P011', 'C03', 'S01,S02,S03,S04'
      union all select 'P012', 'C03,C04', 'S01,S02,S03') g
join color c on find_in_set(c.colorid, g.colors) > 0
join size s on find_in_set(s.sizeid, g.sizes) > 0;

-- A few sold-out SKUs.
update ptype_sku set stockqty = 0
where (ptypeid, colorid, sizeid) in (('P001', 'C04', 'S04'), ('P007', 'C05', 'S01'), ('P010', 'C02', 'S04'));

-- Pictures: two display pictures (sortno 1 = main) and one detail picture per goods.
insert into ptype_img (ptypeid, picname, imgtype, sortno)
select p.ptypeid, concat(p.ptypeid, '_1.jpg'), 1, 1 from ptype p
union all select p.ptypeid, concat(p.ptypeid, '_2.jpg'), 1, 2 from ptype p
union all select p.ptypeid, concat(p.ptypeid, '_d1.jpg'), 2, 1 from ptype p;

-- Filter attributes: groups (parid '0') and values.
insert into attr (attid, attname, atttype, parid, ctgid, sortno) values
('A01', '版型', '版型', '0', '', 1),
('A0101', '修身', '版型', 'A01', '', 1),
('A0102', '宽松', '版型', 'A01', '', 2),
('A0103', '常规', '版型', 'A01', '', 3),
('A02', '风格', '风格', '0', '', 2),
('A0201', '商务', '风格', 'A02', '', 1),
('A0202', '休闲', '风格', 'A02', '', 2),
('A0203', '通勤', '风格', 'A02', '', 3),
('A03', '面料', '面料', '0', '', 3),
('A0301', '纯棉', '面料', 'A03', '', 1),
('A0302', '雪纺', '面料', 'A03', '', 2),
('A0303', '羊毛', '面料', 'A03', '', 3),
('A0304', '牛仔', '面料', 'A03', '', 4);

insert into ptype_attr (ptypeid, attid) values
('P001', 'A0103'), ('P001', 'A0202'), ('P001', 'A0301'),
('P002', 'A0101'), ('P002', 'A0202'), ('P002', 'A0301'),
('P003', 'A0101'), ('P003', 'A0201'), ('P003', 'A0301'),
('P004', 'A0103'), ('P004', 'A0202'), ('P004', 'A0301'),
('P005', 'A0103'), ('P005', 'A0203'),
('P006', 'A0102'), ('P006', 'A0202'),
('P007', 'A0101'), ('P007', 'A0202'), ('P007', 'A0302'),
('P008', 'A0101'), ('P008', 'A0203'),
('P009', 'A0102'), ('P009', 'A0203'),
('P010', 'A0103'), ('P010', 'A0203'), ('P010', 'A0303'),
('P011', 'A0101'), ('P011', 'A0202'), ('P011', 'A0304'),
('P012', 'A0102'), ('P012', 'A0202'), ('P012', 'A0304');

-- Home page category groups.
insert into home_group (groupno, sttname, ctgid) values
(1, '男装精选', '01'),
(2, '女装专区', '02');

insert into slide (title, picname, linkurl, sortno) values
('春季新品上市', 'slide1.jpg', '/Goods/GoodsList?typestt=2&typeid=02', 1),
('男士衬衫专场', 'slide2.jpg', '/Goods/GoodsList?typestt=2&typeid=0102', 2),
('订货会优惠', 'slide3.jpg', '/Goods/GoodsList?typestt=9', 3);

insert into news (title, content, author, createtime) values
('2025春季订货会通知', '<p>2025春季订货会将于3月20日在广州举行，欢迎各经销商参加。</p>', '管理员', '2025-03-01 10:00:00'),
('关于调整部分商品价格的通知', '<p>自3月10日起，部分衬衫类商品批发价下调。</p>', '管理员', '2025-03-05 10:00:00'),
('清明节放假及发货安排', '<p>4月4日至4月6日放假，期间订单于4月7日起依次发货。</p>', '管理员', '2025-03-28 10:00:00'),
('新品女士连衣裙到货', '<p>碎花雪纺连衣裙已到货，欢迎订购。</p>', '客服部', '2025-04-02 10:00:00'),
('银行转账付款说明', '<p>转账后请在付款单中上传凭证，财务核对后确认。</p>', '财务部', '2025-04-10 10:00:00'),
('五一劳动节促销活动', '<p>促销商品订满2000元享额外折扣。</p>', '管理员', '2025-04-20 10:00:00');

-- Site settings (one row). The payment settings (ali_*, wx_*) are filled in by the payment work.
insert into b2b_config (id, b2bname, b2bhotqq, b2bhottel, b2brightinfo, b2blinkurl, logo, wxno,
                        logon_logo, logon_banner, colorname, sizename, picpath, dbguid,
                        ali_pid, ali_shkey, ali_accountid, wx_appid, wx_mchid, wx_key, wx_appsecret, wx_accountid) values
(1, '诺沃服饰B2B订货平台', '800012345', '400-800-1234', 'Copyright © 2025 诺沃服饰 版权所有', 'http://www.example.com/',
 'logo.png', 'wxno.png', 'logon_logo.png', 'logon_banner.jpg', '颜色', '尺码', '/tmp/b2b-pictures',
 'CD63D816-F23B-45CB-9CB4-7A1740AAE261',
 null, null, null, null, null, null, null, null);

insert into account (accountid, accountname, bankname, bankno, sortno) values
('AC01', '广州诺沃服饰有限公司', '中国工商银行广州天河支行', '6222020200112345678', 1);

-- Bill number counters: DD sales orders, FK pay orders, TH return orders.
insert into TB_OrderType (typecode, codeday, codemaxid) values
('DD', null, 0),
('FK', null, 0),
('TH', null, 0);
