-- Procedures of the login, home and shared page parts (MariaDB).
-- Conventions: OUT errorcode/errmessage are always set
-- (0/'' on success, <0 and a Chinese message on error); paging is 1-based inclusive
-- startindex..endindex; no transaction statements; columns are qualified with table aliases
-- because parameter names shadow columns.
-- A dealer's price: nowprice = round(ptype.price * Btype.discount, 2).

DELIMITER $$

-- The product registration (CommentData.CheckRegCode reads regdate and usercount).
-- b2b_auth ships empty, so this returns no row and the check answers "注册码错误".
drop procedure if exists pB2B_Auth_GetData$$
create procedure pB2B_Auth_GetData()
begin
  select a.regdate, a.usercount
  from b2b_auth a
  order by a.regdate desc
  limit 1;
end$$

-- Dealer login: username = usercode, userpwd = UPPER-case hex MD5. Returns btypeid, btypename.
drop procedure if exists pB2B_WLDW_Login$$
create procedure pB2B_WLDW_Login(
  in username varchar(50),
  in userpwd varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_btypeid varchar(50) default null;

  set errorcode = 0, errmessage = '';

  if trim(ifnull(username, '')) = '' then
    set errorcode = -1, errmessage = '请输入用户名！';
  else
    set v_btypeid = (select b.btypeid from Btype b
                     where b.usercode = trim(username) and b.SonNum = 0
                       and upper(b.userpwd) = upper(trim(ifnull(userpwd, '')))
                     limit 1);
    if v_btypeid is null then
      set errorcode = -1, errmessage = '用户名或密码错误！';
    elseif exists (select 1 from Btype b where b.btypeid = v_btypeid
                     and (b.Deleted <> 0 or b.b2benable <> 1)) then
      set errorcode = -2, errmessage = '该用户未开通订货权限或已停用！';
      set v_btypeid = null;
    end if;
  end if;

  select b.btypeid, b.btypename, b.usercode
  from Btype b
  where b.btypeid = v_btypeid;
end$$

-- The dealer's profile (UserCenterData.GetUserInfo).
drop procedure if exists pB2B_WLDW_GetData$$
create procedure pB2B_WLDW_GetData(
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户不存在！';
  end if;

  select b.btypeid, b.usercode, b.btypename, b.linkman, b.tel, b.headimg,
         b.recname, b.recaddress, b.rectel, b.discount, b.balance, b.createtime
  from Btype b
  where b.btypeid = userid and b.Deleted = 0;
end$$

-- Site settings shown in the footer, the contact box and the login page.
drop procedure if exists pB2B_Config_GetData$$
create procedure pB2B_Config_GetData()
begin
  select c.b2bname, c.b2bhotqq, c.b2bhottel, c.b2brightinfo, c.b2blinkurl
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- Home page carousel.
drop procedure if exists pB2B_Config_Slide$$
create procedure pB2B_Config_Slide()
begin
  select s.slideid, s.title, s.picname, s.linkurl, s.sortno
  from slide s
  order by s.sortno, s.slideid;
end$$

-- Site image file names (logo, WeChat QR, login logo and banner).
drop procedure if exists pB2B_Config_SysImg$$
create procedure pB2B_Config_SysImg()
begin
  select c.logo, c.wxno, c.logon_logo, c.logon_banner
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- A page of news, newest first; the total goes to NewsCount.
drop procedure if exists pB2B_News_GetDataList$$
create procedure pB2B_News_GetDataList(
  in userid varchar(50),
  in startidx int,
  in endidx int,
  out NewsCount int)
begin
  declare v_start int default greatest(ifnull(startidx, 1), 1);
  declare v_count int default greatest(ifnull(endidx, 20) - greatest(ifnull(startidx, 1), 1) + 1, 0);
  declare v_offset int default greatest(ifnull(startidx, 1), 1) - 1;

  set NewsCount = (select count(*) from news n);

  select n.newsid, n.title, n.author, n.createtime, n.updatetime
  from news n
  order by n.createtime desc, n.newsid desc
  limit v_count offset v_offset;
end$$

-- One page of goods by type (GoodsListData.GetPagerDataByTypeID, GoodsBusiness related goods,
-- HomeData.GetHomeGoodsList). typestt:
--   1 category name, 2 category id (the category and its children; empty typeid = all goods),
--   3 crowd, 4 season, 5 brand id (and its child brands), 6 goods related to goods typeid
--   (same category), 7 hot (ishot), 8 recommended (isrec), 9 promoted (ispromo),
--   10/11 home group 1/2 (home_group.ctgid and its children); anything else = all goods.
-- sort: 1 order count, 2 price, else create time. sorttype: 0 ascending, else descending.
-- Only goods on sale (issj = 1) and not deleted. Outputs: sumindex = total rows,
-- sttname = the group or category name, qryid = the category id to load attributes for,
-- ctgpath = breadcrumb text.
drop procedure if exists pB2B_Goods_GetByType$$
create procedure pB2B_Goods_GetByType(
  in typestt int,
  in typeid varchar(200),
  in startindex int,
  in endindex int,
  in sort int,
  in sorttype int,
  in userid varchar(50),
  out sumindex int,
  out sttname varchar(200),
  out qryid varchar(50),
  out ctgpath varchar(500))
begin
  declare v_stt int default ifnull(typestt, 0);
  declare v_id varchar(200) default trim(ifnull(typeid, ''));
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end int default ifnull(endindex, 20);
  declare v_sort int default ifnull(sort, 3);
  declare v_kind int default 0;            -- 0 all, 1 category, 3 crowd, 4 season, 5 brand, 6 related, 7/8/9 flags, -1 none
  declare v_ctgid varchar(50) default null;
  declare v_relctg varchar(50) default null;

  set sumindex = 0, sttname = '', qryid = '', ctgpath = '';

  if v_stt in (1, 2) then
    if v_id = '' then
      set v_kind = 0;
    else
      set v_kind = 1;
      if v_stt = 1 then
        set v_ctgid = (select c.ctgid from ctg c where c.ctgname = v_id and c.deleted = 0
                       order by c.parid <> '0', c.sortno, c.ctgid limit 1);
      else
        set v_ctgid = (select c.ctgid from ctg c where c.ctgid = v_id and c.deleted = 0);
      end if;
      if v_ctgid is null then
        set v_kind = -1;
      end if;
    end if;
  elseif v_stt in (3, 4, 5) then
    set v_kind = case when v_id = '' then 0 else v_stt end;
  elseif v_stt = 6 then
    set v_kind = 6;
    set v_relctg = (select p.ctgid from ptype p where p.ptypeid = v_id);
    if v_relctg is null then
      set v_kind = -1;
    end if;
  elseif v_stt in (7, 8, 9) then
    set v_kind = v_stt;
  elseif v_stt in (10, 11) then
    set v_kind = 1;
    set v_ctgid = (select h.ctgid from home_group h where h.groupno = v_stt - 9);
    set sttname = ifnull((select h.sttname from home_group h where h.groupno = v_stt - 9), '');
    if v_ctgid is null then
      set v_kind = -1;
    end if;
  end if;

  -- names of the list
  if v_stt in (10, 11) then
    set qryid = ifnull(v_ctgid, ''), ctgpath = sttname;
  elseif v_kind = 1 then
    select c.ctgname,
           concat(ifnull(concat(pc.ctgname, ' > '), ''), c.ctgname),
           c.ctgid
      into sttname, ctgpath, qryid
    from ctg c left join ctg pc on pc.ctgid = c.parid and c.parid <> '0'
    where c.ctgid = v_ctgid;
  elseif v_kind in (3, 4) then
    set sttname = v_id, ctgpath = v_id;
  elseif v_kind = 5 then
    set sttname = ifnull((select b.brandname from brand b where b.brandid = v_id), '');
    set ctgpath = sttname;
  elseif v_kind = 6 then
    set sttname = '相关商品';
    set ctgpath = ifnull((select c.ctgname from ctg c where c.ctgid = v_relctg), '');
  elseif v_kind = 7 then
    set sttname = '市场热销', ctgpath = '市场热销';
  elseif v_kind = 8 then
    set sttname = '推荐商品', ctgpath = '推荐商品';
  elseif v_kind = 9 then
    set sttname = '促销商品', ctgpath = '促销商品';
  elseif v_kind = 0 then
    set sttname = '全部商品', ctgpath = '全部商品';
  end if;

  -- the goods and the page: the same picking as the goods list (20_goods_cart.sql)
  call pB2B_GoodsCart_Pick(v_stt, v_id);
  call pB2B_GoodsCart_PickPage(v_start, v_end, v_sort, sorttype, userid, sumindex);
  drop temporary table if exists tmp_gc_pick;
end$$

-- The category tree (two levels; roots have parid '0'). isall = 1 adds a first root
-- "全部分类" with ctgid '' (a list of all goods).
drop procedure if exists pB2B_Goods_Ctg$$
create procedure pB2B_Goods_Ctg(
  in userid varchar(50),
  in isall int)
begin
  select x.ctgid, x.ctgname, x.parid, x.sortno
  from (
    select '' as ctgid, '全部分类' as ctgname, '0' as parid, 0 as sortno, 0 as ord1, 0 as ord2
    from dual
    where ifnull(isall, 0) = 1
    union all
    select c.ctgid, c.ctgname, c.parid, c.sortno,
           ifnull(pc.sortno, c.sortno), case when c.parid = '0' then 0 else c.sortno end
    from ctg c
    left join ctg pc on pc.ctgid = c.parid and c.parid <> '0'
    where c.deleted = 0
  ) x
  order by x.ord1, x.parid <> '0', x.ord2, x.ctgid;
end$$

-- The brand tree (two levels; roots have parid '-1'). isall = 1 adds a first root
-- "全部品牌" with brandid ''.
drop procedure if exists pB2B_Goods_Brand$$
create procedure pB2B_Goods_Brand(
  in userid varchar(50),
  in isall int)
begin
  select x.brandid, x.brandname, x.parid, x.sortno
  from (
    select '' as brandid, '全部品牌' as brandname, '-1' as parid, 0 as sortno, 0 as ord1, 0 as ord2
    from dual
    where ifnull(isall, 0) = 1
    union all
    select b.brandid, b.brandname, b.parid, b.sortno,
           ifnull(pb.sortno, b.sortno), case when b.parid = '-1' then 0 else b.sortno end
    from brand b
    left join brand pb on pb.brandid = b.parid and b.parid <> '-1'
    where b.deleted = 0
  ) x
  order by x.ord1, x.parid <> '-1', x.ord2, x.brandid;
end$$

-- The labels of SKU dimension 1 and 2 (颜色 / 尺码).
drop procedure if exists pB2B_Goods_GetSKUName$$
create procedure pB2B_Goods_GetSKUName()
begin
  select c.colorname, c.sizename
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- The server picture folder (the setup tool reads the first column).
drop procedure if exists pB2B_SYS_PicPath$$
create procedure pB2B_SYS_PicPath()
begin
  select c.picpath
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- The database guid (the picture sub-folder name).
drop procedure if exists pb2b_sys_getdbid$$
create procedure pb2b_sys_getdbid(
  out dbguid varchar(50))
begin
  set dbguid = ifnull((select c.dbguid from b2b_config c order by c.id limit 1), '');
end$$

-- Staging for long strings: stores one entry (@Data) under @Key. The consumer procedures
-- (pB2B_Order_BatchBuyToOrder, pB2B_PayOrder_Save, pB2B_ReturnedOrder_Save) read the rows of
-- their key in id order and delete them. Empty entries are not stored.
drop procedure if exists FZDealVarchar8000$$
create procedure FZDealVarchar8000(
  in `Key` varchar(50),
  in `Data` varchar(8000))
begin
  if ifnull(`Key`, '') <> '' and ifnull(`Data`, '') <> '' then
    insert into fz_varchar8000 (`key`, data) values (`Key`, `Data`);
  end if;
end$$

DELIMITER ;
