-- Schema of the B2B ordering database (MariaDB, utf8mb4, InnoDB).
-- The ERP owns the base tables (Btype, area, ctg, brand, color, size, ptype, ptype_sku, ptype_img,
-- attr, ptype_attr, account, b2b_config); the shop writes recv, cart, orders, pay orders, returns,
-- news and the staging table. Column names are the keys the C# reads (it lower-cases result
-- columns). Ids of ERP records are strings; ids the shop generates are INT AUTO_INCREMENT (the C#
-- handles all of them as strings). Money and quantities are DECIMAL(18,4).
-- Table names are case-sensitive here: Btype keeps its spelling (CheckRegCode reads dbo.Btype).

set names utf8mb4;
set default_storage_engine = InnoDB;

-- Dealers (往来单位 WLDW). btypeid is the session UserID and every @userid.
create table Btype (
  btypeid     varchar(50)   not null primary key,
  parid       varchar(50)   not null default '0',        -- parent class in the ERP tree
  usercode    varchar(50)   not null,                    -- login name
  btypename   varchar(200)  not null,
  userpwd     char(32)      not null default '',         -- UPPER-case hex MD5 of the password
  linkman     varchar(50)   not null default '',
  tel         varchar(50)   not null default '',
  headimg     varchar(200)  not null default '',         -- head image file name
  recname     varchar(50)   not null default '',         -- default receiver (pB2B_WLDW_UpdateRecInfo)
  recaddress  varchar(500)  not null default '',
  rectel      varchar(50)   not null default '',
  discount    decimal(18,4) not null default 1,          -- dealer price = ptype.price * discount
  balance     decimal(18,4) not null default 0,          -- prepaid balance (预收余额)
  SonNum      int           not null default 0,          -- children in the ERP tree; 0 = a dealer
  Deleted     tinyint       not null default 0,
  b2benable   tinyint       not null default 1,          -- may log in to the shop
  createtime  datetime      not null default current_timestamp,
  unique key uq_btype_usercode (usercode)
) default charset = utf8mb4;

-- Areas: province -> city -> county; provinces have parid '0'.
create table area (
  areaid    varchar(50)  not null primary key,
  areaname  varchar(100) not null,
  parid     varchar(50)  not null default '0',
  sortno    int          not null default 0,
  key ix_area_parid (parid)
) default charset = utf8mb4;

-- Receiving addresses of a dealer (recvid is the recid orders refer to).
create table recv (
  recvid     int          not null auto_increment primary key,
  btypeid    varchar(50)  not null,
  proid      varchar(50)  not null default '',
  cityid     varchar(50)  not null default '',
  countyid   varchar(50)  not null default '',
  recaddr    varchar(500) not null default '',          -- street address
  recname    varchar(50)  not null default '',
  rectel     varchar(50)  not null default '',
  isdefault  tinyint      not null default 0,
  createtime datetime     not null default current_timestamp,
  key ix_recv_btypeid (btypeid)
) default charset = utf8mb4;

-- Goods categories, two levels; roots have parid '0'.
create table ctg (
  ctgid    varchar(50)  not null primary key,
  ctgname  varchar(100) not null,
  parid    varchar(50)  not null default '0',
  sortno   int          not null default 0,
  deleted  tinyint      not null default 0,
  key ix_ctg_parid (parid)
) default charset = utf8mb4;

-- Brands, two levels; roots have parid '-1'.
create table brand (
  brandid    varchar(50)  not null primary key,
  brandname  varchar(100) not null,
  parid      varchar(50)  not null default '-1',
  sortno     int          not null default 0,
  deleted    tinyint      not null default 0,
  key ix_brand_parid (parid)
) default charset = utf8mb4;

-- SKU dimension 1 (label b2b_config.colorname, 颜色).
create table color (
  colorid    varchar(50)  not null primary key,
  colorname  varchar(50)  not null,
  sortno     int          not null default 0
) default charset = utf8mb4;

-- SKU dimension 2 (label b2b_config.sizename, 尺码).
create table size (
  sizeid    varchar(50)  not null primary key,
  sizename  varchar(50)  not null,
  sortno    int          not null default 0
) default charset = utf8mb4;

-- Goods. price = wholesale list price (the dealer's nowprice = price * Btype.discount);
-- retailprice = suggested retail. issj = on sale (上架). ishot/isrec/ispromo drive the home
-- groups 市场热销/推荐商品/促销商品; ordercount is the "order count" sort.
create table ptype (
  ptypeid      varchar(50)   not null primary key,
  goodscode    varchar(50)   not null,
  goodsname    varchar(200)  not null,
  ctgid        varchar(50)   not null default '',
  brandid      varchar(50)   not null default '',
  unit         varchar(20)   not null default '件',
  price        decimal(18,4) not null default 0,
  retailprice  decimal(18,4) not null default 0,
  minqty       decimal(18,4) not null default 1,         -- minimum order qty
  issj         tinyint       not null default 1,
  skuflag      tinyint       not null default 1,         -- 1 = colour x size matrix
  skuname      varchar(100)  not null default '',        -- spec text
  crowd        varchar(50)   not null default '',        -- 人群 (typestt 3)
  season       varchar(50)   not null default '',        -- 季节 (typestt 4)
  ishot        tinyint       not null default 0,
  isrec        tinyint       not null default 0,
  ispromo      tinyint       not null default 0,
  ordercount   int           not null default 0,
  content      mediumtext    null,                       -- HTML description
  createtime   datetime      not null default current_timestamp,
  deleted      tinyint       not null default 0,
  unique key uq_ptype_goodscode (goodscode),
  key ix_ptype_ctgid (ctgid),
  key ix_ptype_brandid (brandid)
) default charset = utf8mb4;

-- SKUs of a goods with their stock.
create table ptype_sku (
  ptypeid   varchar(50)   not null,
  colorid   varchar(50)   not null,
  sizeid    varchar(50)   not null,
  stockqty  decimal(18,4) not null default 0,
  primary key (ptypeid, colorid, sizeid)
) default charset = utf8mb4;

-- Goods pictures: imgtype 1 = display (the lowest sortno is the main picture), 2 = detail.
create table ptype_img (
  id       int          not null auto_increment primary key,
  ptypeid  varchar(50)  not null,
  picname  varchar(200) not null,
  imgtype  tinyint      not null default 1,
  sortno   int          not null default 0,
  key ix_ptype_img (ptypeid, imgtype, sortno)
) default charset = utf8mb4;

-- Filter attributes: groups (parid '0', e.g. 版型) and their values (parid = group attid).
-- atttype is the group name; ctgid limits a group to a top category ('' = all categories).
create table attr (
  attid    varchar(50)  not null primary key,
  attname  varchar(100) not null,
  atttype  varchar(50)  not null default '',
  parid    varchar(50)  not null default '0',
  ctgid    varchar(50)  not null default '',
  sortno   int          not null default 0,
  key ix_attr_parid (parid)
) default charset = utf8mb4;

create table ptype_attr (
  ptypeid  varchar(50) not null,
  attid    varchar(50) not null,
  primary key (ptypeid, attid),
  key ix_ptype_attr_attid (attid)
) default charset = utf8mb4;

-- Home page category groups: groupno 1 = typeone, 2 = typetwo; goods of ctgid and its children.
create table home_group (
  groupno  int          not null primary key,
  sttname  varchar(100) not null,
  ctgid    varchar(50)  not null
) default charset = utf8mb4;

-- Cart lines; one line per dealer and SKU.
create table cart (
  carid       int           not null auto_increment primary key,
  btypeid     varchar(50)   not null,
  ptypeid     varchar(50)   not null,
  colorid     varchar(50)   not null,
  sizeid      varchar(50)   not null,
  qty         decimal(18,4) not null default 0,
  createtime  datetime      not null default current_timestamp,
  unique key uq_cart_sku (btypeid, ptypeid, colorid, sizeid)
) default charset = utf8mb4;

-- Sales orders (OrderForm_orderhead). orderstt: 2 处理中 processing (new), 3 已发货 shipped,
-- 4 已完成 completed. deliverytype 1 = 物流送货. paytotal = paid so far.
create table order_head (
  orderid       int           not null auto_increment primary key,
  billnumber    varchar(50)   not null default '',
  vchcode       varchar(50)   not null,                   -- client voucher code (18 chars), unique
  btypeid       varchar(50)   not null,
  ordertime     datetime      not null default current_timestamp,
  orderstt      int           not null default 2,
  deliverytype  int           not null default 1,
  recid         int           not null default 0,
  recname       varchar(50)   not null default '',
  recaddress    varchar(500)  not null default '',
  rectel        varchar(50)   not null default '',
  remark        varchar(500)  not null default '',
  qty           decimal(18,4) not null default 0,
  total         decimal(18,4) not null default 0,
  paytotal      decimal(18,4) not null default 0,
  deliverytime  datetime      null,
  finishtime    datetime      null,
  deleted       tinyint       not null default 0,
  unique key uq_order_vchcode (vchcode),
  key ix_order_btype (btypeid, ordertime)
) default charset = utf8mb4;

-- Order lines; one line per order and SKU. deliveryqty = shipped by the ERP, returnqty = returned.
create table order_detail (
  id           int           not null auto_increment primary key,
  orderid      int           not null,
  rowno        int           not null default 0,
  ptypeid      varchar(50)   not null,
  colorid      varchar(50)   not null,
  sizeid       varchar(50)   not null,
  qty          decimal(18,4) not null default 0,
  price        decimal(18,4) not null default 0,
  total        decimal(18,4) not null default 0,
  deliveryqty  decimal(18,4) not null default 0,
  returnqty    decimal(18,4) not null default 0,
  unique key uq_order_detail_sku (orderid, ptypeid, colorid, sizeid)
) default charset = utf8mb4;

-- The seller's bank accounts (transfers).
create table account (
  accountid    varchar(50)  not null primary key,
  accountname  varchar(100) not null,
  bankname     varchar(100) not null default '',
  bankno       varchar(50)  not null default '',
  sortno       int          not null default 0
) default charset = utf8mb4;

-- Pay orders (收付款单). paystt 0 = pending, 1 = paid. paytype = PayOrder_OrderForm,
-- paymode = PayOrder_PayType (1 bank transfer, 2 online), payform = PayOrder_PayForm (online only).
create table payorder (
  orderid     int           not null auto_increment primary key,
  ordercode   varchar(50)   not null default '',
  btypeid     varchar(50)   not null,
  paytype     int           not null default 0,
  paymode     int           not null default 1,
  payform     int           null,
  paydate     datetime      not null default current_timestamp,
  paytotal    decimal(18,4) not null default 0,
  accountid   varchar(50)   not null default '',
  imgsrc      varchar(500)  not null default '',          -- voucher image path
  img         varchar(200)  not null default '',
  `explain`   varchar(500)  not null default '',
  paystt      int           not null default 0,
  paytime     datetime      null,                         -- when it was marked paid
  trade_no    varchar(100)  not null default '',          -- gateway transaction number
  createtime  datetime      not null default current_timestamp,
  deleted     tinyint       not null default 0,
  key ix_payorder_btype (btypeid, paydate)
) default charset = utf8mb4;

-- Sales orders a pay order covers, with the amount applied to each.
create table payorder_detail (
  id         int           not null auto_increment primary key,
  orderid    int           not null,                      -- payorder.orderid
  ogorderid  int           not null,                      -- order_head.orderid
  paytotal   decimal(18,4) not null default 0,
  key ix_payorder_detail (orderid),
  key ix_payorder_detail_og (ogorderid)
) default charset = utf8mb4;

-- Return orders. orderstt 0 = not yet processed (editable, deletable), 1 = processed by the ERP.
-- ogorderid = the source order when all lines come from one order, else 0.
create table returned_head (
  orderid    int           not null auto_increment primary key,
  ordercode  varchar(50)   not null default '',
  btypeid    varchar(50)   not null,
  ogorderid  int           not null default 0,
  orderdate  datetime      not null default current_timestamp,
  orderstt   int           not null default 0,
  remark     varchar(500)  not null default '',
  qty        decimal(18,4) not null default 0,
  total      decimal(18,4) not null default 0,
  deleted    tinyint       not null default 0,
  key ix_returned_btype (btypeid, orderdate)
) default charset = utf8mb4;

create table returned_detail (
  id         int           not null auto_increment primary key,
  orderid    int           not null,                      -- returned_head.orderid
  ogorderid  int           not null,                      -- order_head.orderid the goods came from
  ptypeid    varchar(50)   not null,
  colorid    varchar(50)   not null,
  sizeid     varchar(50)   not null,
  qty        decimal(18,4) not null default 0,
  price      decimal(18,4) not null default 0,
  total      decimal(18,4) not null default 0,
  key ix_returned_detail (orderid),
  key ix_returned_detail_og (ogorderid, ptypeid, colorid, sizeid)
) default charset = utf8mb4;

-- Notices / news.
create table news (
  newsid      int           not null auto_increment primary key,
  title       varchar(200)  not null default '',
  content     mediumtext    null,
  author      varchar(50)   not null default '',
  createtime  datetime      not null default current_timestamp,
  updatetime  datetime      null
) default charset = utf8mb4;

-- Home page carousel.
create table slide (
  slideid  int          not null auto_increment primary key,
  title    varchar(100) not null default '',
  picname  varchar(200) not null,
  linkurl  varchar(500) not null default '',
  sortno   int          not null default 0
) default charset = utf8mb4;

-- Site settings, one row. Image columns hold file names under the b2b/ picture folder.
-- colorname/sizename are the SKU dimension labels. ali_*/wx_* are the payment settings.
create table b2b_config (
  id             int           not null primary key,
  b2bname        varchar(100)  not null default '',
  b2bhotqq       varchar(50)   not null default '',
  b2bhottel      varchar(50)   not null default '',
  b2brightinfo   varchar(500)  not null default '',
  b2blinkurl     varchar(1000) not null default '',
  logo           varchar(200)  not null default '',
  wxno           varchar(200)  not null default '',
  logon_logo     varchar(200)  not null default '',
  logon_banner   varchar(200)  not null default '',
  colorname      varchar(50)   not null default '颜色',
  sizename       varchar(50)   not null default '尺码',
  picpath        varchar(500)  not null default '',
  dbguid         varchar(50)   not null default '',
  ali_pid        varchar(100)  null,
  ali_shkey      varchar(100)  null,
  ali_accountid  varchar(50)   null,
  wx_appid       varchar(100)  null,
  wx_mchid       varchar(100)  null,
  wx_key         varchar(100)  null,
  wx_appsecret   varchar(100)  null,
  wx_accountid   varchar(50)   null
) default charset = utf8mb4;

-- Product registration read by pB2B_Auth_GetData. Ships EMPTY and nothing fills it.
create table b2b_auth (
  regdate    datetime not null,
  usercount  int      not null default 0
) default charset = utf8mb4;

-- Staging for FZDealVarchar8000: one row per entry, read in id order and deleted by the consumer.
create table fz_varchar8000 (
  id          int           not null auto_increment primary key,
  `key`       varchar(50)   not null,
  data        varchar(8000) not null,
  createtime  datetime      not null default current_timestamp,
  key ix_fz_key (`key`, id)
) default charset = utf8mb4;

-- Bill number counters: typecode, the day of the last number and the last sequence of that day.
create table TB_OrderType (
  typecode   varchar(20) not null primary key,
  codeday    date        null,
  codemaxid  int         not null default 0
) default charset = utf8mb4;

-- Sylavio.OTO UserUtils (no live caller).
create table Sylavio_UserLogin (
  bizid   varchar(50)   not null,
  acntid  varchar(50)   not null default '',
  dbcon   varchar(1000) not null default '',
  plugid  varchar(50)   not null default '',
  whsid   varchar(50)   not null default '',
  primary key (bizid)
) default charset = utf8mb4;

-- The setup tool lists databases with "select name from sysdatabases ...".
create or replace view sysdatabases as select schema_name as name from information_schema.schemata;
