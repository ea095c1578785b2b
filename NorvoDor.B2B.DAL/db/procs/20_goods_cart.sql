-- Procedures of the goods list, goods details and cart (MariaDB).
-- Conventions as in 10_base.sql: OUT errorcode/errmessage are always
-- set (0/'' on success, <0 and a Chinese message on error); paging is 1-based inclusive
-- startindex..endindex with the total in sumindex; no transaction statements (the cart procedures
-- run inside the caller's transaction); columns are qualified with table aliases because parameter
-- names shadow columns. A dealer's price: nowprice = round(ptype.price * Btype.discount, 2).
-- Packed strings: "colorid,sizeid,qty;..." (cart, one goods), "ptypeid,colorid,sizeid,qty;..."
-- (several goods), "id,id,..." (cart ids). Long strings arrive in chunks, one call per chunk.

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Helpers
-- ---------------------------------------------------------------------------------------------

-- Parses a packed SKU string into tmp_gc_sku (seq, ptypeid, colorid, sizeid, qty); "" gives it empty.
-- withgoods = 1: entries are "ptypeid,colorid,sizeid,qty", else "colorid,sizeid,qty" of goodsid.
-- summode = 1: a SKU given twice has its quantities added, else the last one counts.
-- Errors: -1 an entry without its fields, -2 a quantity that is not a number.
drop procedure if exists pB2B_GoodsCart_ParseSKU$$
create procedure pB2B_GoodsCart_ParseSKU(
  in str longtext,
  in withgoods int,
  in goodsid varchar(50),
  in summode int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_rest longtext default ifnull(str, '');
  declare v_item varchar(8000);
  declare v_pos int;
  declare v_n int default case when withgoods = 1 then 4 else 3 end;
  declare v_goods varchar(50);
  declare v_color varchar(50);
  declare v_size varchar(50);
  declare v_qty varchar(50);

  set errorcode = 0, errmessage = '';
  drop temporary table if exists tmp_gc_sku;
  create temporary table tmp_gc_sku (
    seq int not null auto_increment primary key,
    ptypeid varchar(50) not null,
    colorid varchar(50) not null,
    sizeid varchar(50) not null,
    qty decimal(18,4) not null,
    unique key uq_tmp_gc_sku (ptypeid, colorid, sizeid)
  );

  while v_rest <> '' and errorcode = 0 do
    set v_pos = locate(';', v_rest);
    if v_pos = 0 then
      set v_item = trim(v_rest), v_rest = '';
    else
      set v_item = trim(left(v_rest, v_pos - 1)), v_rest = substring(v_rest, v_pos + 1);
    end if;
    if v_item <> '' then
      if length(v_item) - length(replace(v_item, ',', '')) + 1 <> v_n then
        set errorcode = -1, errmessage = '商品规格数据格式错误！';
      else
        if withgoods = 1 then
          set v_goods = trim(substring_index(v_item, ',', 1));
          set v_item = substring(v_item, locate(',', v_item) + 1);
        else
          set v_goods = trim(ifnull(goodsid, ''));
        end if;
        set v_color = trim(substring_index(v_item, ',', 1));
        set v_size = trim(substring_index(substring_index(v_item, ',', 2), ',', -1));
        set v_qty = trim(substring_index(v_item, ',', -1));
        if v_qty not rlike '^[+-]?([0-9]{1,12}([.][0-9]*)?|[.][0-9]+)$' then
          set errorcode = -2, errmessage = '购买数量格式错误！';
        elseif summode = 1 then
          insert into tmp_gc_sku (ptypeid, colorid, sizeid, qty)
          values (v_goods, v_color, v_size, cast(v_qty as decimal(18,4)))
          on duplicate key update qty = tmp_gc_sku.qty + cast(v_qty as decimal(18,4));
        else
          insert into tmp_gc_sku (ptypeid, colorid, sizeid, qty)
          values (v_goods, v_color, v_size, cast(v_qty as decimal(18,4)))
          on duplicate key update qty = cast(v_qty as decimal(18,4));
        end if;
      end if;
    end if;
  end while;
end$$

-- Fills tmp_gc_pick (ptypeid) with the goods on sale of one kind of list:
--   searchtype 0 keyword (goods code, name, category or brand; empty = all goods),
--   otherwise the typestt of pB2B_Goods_GetByType: 1 category name, 2 category id (and its
--   children), 3 crowd, 4 season, 5 brand id (and its child brands), 6 goods related to goods
--   searchtext (same category), 7 hot, 8 recommended, 9 promoted, 10/11 home group 1/2;
--   an empty searchtext with 1-5, or any other type, gives all goods.
drop procedure if exists pB2B_GoodsCart_Pick$$
create procedure pB2B_GoodsCart_Pick(
  in searchtype int,
  in searchtext varchar(200))
begin
  declare v_stt int default ifnull(searchtype, 0);
  declare v_text varchar(200) default trim(ifnull(searchtext, ''));
  declare v_kind int default 0;
  declare v_ctgid varchar(50) default null;

  if v_stt = 0 then
    set v_kind = case when v_text = '' then -2 else 0 end;
  elseif v_stt in (1, 2) then
    if v_text = '' then
      set v_kind = -2;
    else
      set v_kind = 1;
      if v_stt = 1 then
        set v_ctgid = (select c.ctgid from ctg c where c.ctgname = v_text and c.deleted = 0
                       order by c.parid <> '0', c.sortno, c.ctgid limit 1);
      else
        set v_ctgid = (select c.ctgid from ctg c where c.ctgid = v_text and c.deleted = 0);
      end if;
    end if;
  elseif v_stt in (3, 4, 5) then
    set v_kind = case when v_text = '' then -2 else v_stt end;
  elseif v_stt = 6 then
    set v_kind = 6;
    set v_ctgid = (select p.ctgid from ptype p where p.ptypeid = v_text);
  elseif v_stt in (7, 8, 9) then
    set v_kind = v_stt;
  elseif v_stt in (10, 11) then
    set v_kind = 1;
    set v_ctgid = (select h.ctgid from home_group h where h.groupno = v_stt - 9);
  else
    set v_kind = -2;
  end if;

  drop temporary table if exists tmp_gc_pick;
  create temporary table tmp_gc_pick (ptypeid varchar(50) not null primary key);

  insert into tmp_gc_pick (ptypeid)
  select p.ptypeid
  from ptype p
  left join ctg c on c.ctgid = p.ctgid
  left join ctg pc on pc.ctgid = c.parid
  left join brand b on b.brandid = p.brandid
  where p.deleted = 0 and p.issj = 1
    and (   v_kind = -2
         or (v_kind = 0 and (   p.goodscode like concat('%', v_text, '%')
                             or p.goodsname like concat('%', v_text, '%')
                             or c.ctgname like concat('%', v_text, '%')
                             or pc.ctgname like concat('%', v_text, '%')
                             or b.brandname like concat('%', v_text, '%')))
         or (v_kind = 1 and (c.ctgid = v_ctgid or c.parid = v_ctgid))
         or (v_kind = 3 and p.crowd = v_text)
         or (v_kind = 4 and p.season = v_text)
         or (v_kind = 5 and (b.brandid = v_text or b.parid = v_text))
         or (v_kind = 6 and p.ctgid = v_ctgid and p.ptypeid <> v_text)
         or (v_kind = 7 and p.ishot = 1)
         or (v_kind = 8 and p.isrec = 1)
         or (v_kind = 9 and p.ispromo = 1));
end$$

-- One page of tmp_gc_pick in the columns of pB2B_Goods_GetByType; sumindex = all rows.
-- sort: 1 order count, 2 price, else create time. sorttype: 0 ascending, else descending.
drop procedure if exists pB2B_GoodsCart_PickPage$$
create procedure pB2B_GoodsCart_PickPage(
  in startindex int,
  in endindex int,
  in sort int,
  in sorttype int,
  in userid varchar(50),
  out sumindex int)
begin
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end int default ifnull(endindex, 20);
  declare v_sort int default ifnull(sort, 3);
  declare v_desc int default case when sorttype = 0 then 0 else 1 end;
  declare v_discount decimal(18,4) default 1;

  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);
  set sumindex = (select count(*) from tmp_gc_pick);

  select x.rn as rowno, p.ptypeid, p.goodscode, p.goodsname, p.ctgid, c.ctgname, p.brandid, b.brandname,
         p.unit, p.price, p.retailprice, round(p.price * v_discount, 2) as nowprice, p.minqty,
         p.issj, p.skuflag, p.skuname, p.crowd, p.season, p.ishot, p.isrec, p.ispromo, p.ordercount,
         p.createtime,
         ifnull((select i.picname from ptype_img i where i.ptypeid = p.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as picname,
         ifnull((select sum(k.stockqty) from ptype_sku k where k.ptypeid = p.ptypeid), 0) as stockqty
  from (select t.ptypeid,
               row_number() over (order by
                 case when v_sort = 1 and v_desc = 0 then g.ordercount end asc,
                 case when v_sort = 1 and v_desc = 1 then g.ordercount end desc,
                 case when v_sort = 2 and v_desc = 0 then g.price end asc,
                 case when v_sort = 2 and v_desc = 1 then g.price end desc,
                 case when v_sort not in (1, 2) and v_desc = 0 then g.createtime end asc,
                 case when v_sort not in (1, 2) and v_desc = 1 then g.createtime end desc,
                 g.ptypeid) as rn
        from tmp_gc_pick t
        join ptype g on g.ptypeid = t.ptypeid) x
  join ptype p on p.ptypeid = x.ptypeid
  left join ctg c on c.ctgid = p.ctgid
  left join brand b on b.brandid = p.brandid
  where x.rn between v_start and v_end
  order by x.rn;
end$$


-- ---------------------------------------------------------------------------------------------
-- Goods list
-- ---------------------------------------------------------------------------------------------

-- Keyword search over goods code, name, category and brand (goods on sale only), one page.
-- qryid = the top category all matches share ('' when they are of several), for the filter
-- attributes; ctgpath = the breadcrumb text.
drop procedure if exists pB2B_Goods_GetBySearch$$
create procedure pB2B_Goods_GetBySearch(
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  in sort int,
  in sorttype int,
  in userid varchar(50),
  out sumindex int,
  out qryid varchar(50),
  out ctgpath varchar(500))
begin
  declare v_text varchar(200) default trim(ifnull(searchtext, ''));
  declare v_tops int default 0;

  set sumindex = 0, qryid = '', ctgpath = case when v_text = '' then '全部商品' else concat('搜索：', v_text) end;
  call pB2B_GoodsCart_Pick(0, v_text);

  select count(distinct x.top), ifnull(min(x.top), '') into v_tops, qryid
  from (select case when c.parid = '0' then c.ctgid else c.parid end as top
        from tmp_gc_pick t join ptype p on p.ptypeid = t.ptypeid join ctg c on c.ctgid = p.ctgid) x;
  if v_tops <> 1 then
    set qryid = '';
  end if;

  call pB2B_GoodsCart_PickPage(startindex, endindex, sort, sorttype, userid, sumindex);
  drop temporary table if exists tmp_gc_pick;
end$$

-- The goods list of a search (searchtype 0) or of a type (searchtype = typestt, searchtext =
-- typeid), narrowed by the chosen filter ids (attidlist "id,id": attribute values of
-- pB2B_Goods_GetAttrDetail or sub-category ids; one match per group is enough, every chosen
-- group must match) and by the dealer's price (minprice/maxprice, < 0 = no bound).
drop procedure if exists pB2B_Goods_GetByAtt$$
create procedure pB2B_Goods_GetByAtt(
  in userid varchar(50),
  in searchtype int,
  in searchtext varchar(200),
  in attidlist text,
  in minprice double,
  in maxprice double,
  in startindex int,
  in endindex int,
  in sort int,
  in sorttype int,
  out sumindex int)
begin
  declare v_rest text default concat(replace(ifnull(attidlist, ''), ' ', ''), ',');
  declare v_id varchar(50);
  declare v_groups int default 0;
  declare v_discount decimal(18,4) default 1;

  set sumindex = 0;
  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);
  call pB2B_GoodsCart_Pick(ifnull(searchtype, 1), searchtext);

  drop temporary table if exists tmp_gc_att;
  create temporary table tmp_gc_att (attid varchar(50) not null primary key, grp varchar(50) not null, isctg int not null);
  while v_rest <> '' do
    set v_id = substring_index(v_rest, ',', 1), v_rest = substring(v_rest, char_length(v_id) + 2);
    if v_id <> '' then
      insert ignore into tmp_gc_att (attid, grp, isctg)
      select a.attid, a.parid, 0 from attr a where a.attid = v_id and a.parid <> '0'
      union all
      select c.ctgid, '#ctg', 1 from ctg c where c.ctgid = v_id and c.deleted = 0;
    end if;
  end while;
  set v_groups = (select count(distinct s.grp) from tmp_gc_att s);

  if v_groups > 0 then
    delete t from tmp_gc_pick t
    where v_groups > (select count(distinct s.grp) from tmp_gc_att s
                      where (s.isctg = 0 and exists (select 1 from ptype_attr pa
                                                     where pa.ptypeid = t.ptypeid and pa.attid = s.attid))
                         or (s.isctg = 1 and exists (select 1 from ptype p join ctg c on c.ctgid = p.ctgid
                                                     where p.ptypeid = t.ptypeid
                                                       and (c.ctgid = s.attid or c.parid = s.attid))));
  end if;
  if ifnull(minprice, -1) >= 0 or ifnull(maxprice, -1) >= 0 then
    delete t from tmp_gc_pick t
    where not exists (select 1 from ptype p where p.ptypeid = t.ptypeid
                        and (ifnull(minprice, -1) < 0 or round(p.price * v_discount, 2) >= minprice)
                        and (ifnull(maxprice, -1) < 0 or round(p.price * v_discount, 2) <= maxprice));
  end if;

  call pB2B_GoodsCart_PickPage(startindex, endindex, sort, sorttype, userid, sumindex);
  drop temporary table if exists tmp_gc_att;
  drop temporary table if exists tmp_gc_pick;
end$$

-- The filter groups (品牌/版型/风格/面料 ...) offered for the category qryid (groups of all
-- categories and of its top category).
drop procedure if exists pB2B_Goods_GetAttr$$
create procedure pB2B_Goods_GetAttr(
  in qryid varchar(50))
begin
  declare v_top varchar(50) default ifnull((select case when c.parid = '0' then c.ctgid else c.parid end
                                             from ctg c where c.ctgid = trim(ifnull(qryid, ''))), '');

  select a.attid, a.attname, a.atttype, a.parid, a.sortno
  from attr a
  where a.parid = '0' and (a.ctgid = '' or a.ctgid = v_top)
  order by a.sortno, a.attid;
end$$

-- The filter values for the category qryid: its sub-categories (atttype 分类, parid = qryid)
-- and the values of the groups of pB2B_Goods_GetAttr (parid = the group's attid).
drop procedure if exists pB2B_Goods_GetAttrDetail$$
create procedure pB2B_Goods_GetAttrDetail(
  in qryid varchar(50))
begin
  declare v_id varchar(50) default trim(ifnull(qryid, ''));
  declare v_top varchar(50) default ifnull((select case when c.parid = '0' then c.ctgid else c.parid end
                                             from ctg c where c.ctgid = trim(ifnull(qryid, ''))), '');

  select x.attid, x.attname, x.atttype, x.parid, x.sortno
  from (
    select c.ctgid as attid, c.ctgname as attname, '分类' as atttype, c.parid, c.sortno, 0 as grpsort
    from ctg c
    where v_id <> '' and c.parid = v_id and c.deleted = 0
    union all
    select a.attid, a.attname, a.atttype, a.parid, a.sortno, g.sortno + 1
    from attr a
    join attr g on g.attid = a.parid and g.parid = '0'
    where g.ctgid = '' or g.ctgid = v_top
  ) x
  order by x.grpsort, x.parid, x.sortno, x.attid;
end$$

-- The number of SKUs of each goods in goodsidstr ("id,id").
drop procedure if exists pB2B_Goods_GetSKUCount$$
create procedure pB2B_Goods_GetSKUCount(
  in goodsidstr text,
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  select p.ptypeid as goodsid, count(k.ptypeid) as skucount
  from ptype p
  left join ptype_sku k on k.ptypeid = p.ptypeid
  where find_in_set(p.ptypeid, replace(ifnull(goodsidstr, ''), ' ', '')) > 0
  group by p.ptypeid
  order by p.ptypeid;
end$$

-- SKU-level search (one row per colour x size of goods on sale) for the quick-order page.
drop procedure if exists pB2B_GoodsSKU_GetBySearch$$
create procedure pB2B_GoodsSKU_GetBySearch(
  in userid varchar(50),
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  out sumindex int)
begin
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end int default ifnull(endindex, 20);
  declare v_discount decimal(18,4) default 1;

  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);
  call pB2B_GoodsCart_Pick(0, searchtext);
  set sumindex = (select count(*) from tmp_gc_pick t join ptype_sku k on k.ptypeid = t.ptypeid);

  select x.rn as rowno, p.ptypeid, p.goodscode, p.goodsname, p.unit, x.colorid, co.colorname,
         x.sizeid, sz.sizename, round(p.price * v_discount, 2) as nowprice, p.minqty,
         cast(x.stockqty as signed) as stockqty,
         ifnull((select i.picname from ptype_img i where i.ptypeid = p.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as picname
  from (select k.ptypeid, k.colorid, k.sizeid, k.stockqty,
               row_number() over (order by g.goodscode, ifnull(c.sortno, 0), k.colorid,
                                           ifnull(s.sortno, 0), k.sizeid) as rn
        from tmp_gc_pick t
        join ptype g on g.ptypeid = t.ptypeid
        join ptype_sku k on k.ptypeid = t.ptypeid
        left join color c on c.colorid = k.colorid
        left join size s on s.sizeid = k.sizeid) x
  join ptype p on p.ptypeid = x.ptypeid
  left join color co on co.colorid = x.colorid
  left join size sz on sz.sizeid = x.sizeid
  where x.rn between v_start and v_end
  order by x.rn;

  drop temporary table if exists tmp_gc_pick;
end$$

-- ---------------------------------------------------------------------------------------------
-- Goods details
-- ---------------------------------------------------------------------------------------------

-- One goods with the dealer's price, main picture and total stock.
drop procedure if exists pB2B_Goods_GetData$$
create procedure pB2B_Goods_GetData(
  in ptypeid varchar(50),
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));
  declare v_discount decimal(18,4) default 1;

  set errorcode = 0, errmessage = '';
  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);
  if not exists (select 1 from ptype p where p.ptypeid = v_goods and p.deleted = 0) then
    set errorcode = -1, errmessage = '商品不存在！';
  end if;

  select p.ptypeid, p.goodscode, p.goodsname, p.ctgid, c.ctgname, p.brandid, b.brandname, p.unit,
         p.price, p.retailprice, round(p.price * v_discount, 2) as nowprice, p.minqty, p.issj,
         p.skuflag, p.skuname, p.crowd, p.season, p.ordercount, p.content, p.createtime,
         ifnull((select i.picname from ptype_img i where i.ptypeid = p.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as picname,
         ifnull((select sum(k.stockqty) from ptype_sku k where k.ptypeid = p.ptypeid), 0) as stockqty
  from ptype p
  left join ctg c on c.ctgid = p.ctgid
  left join brand b on b.brandid = p.brandid
  where p.ptypeid = v_goods and p.deleted = 0;
end$$

-- The display pictures of a goods, the main one first.
drop procedure if exists pB2B_Goods_GetGoodsImgData$$
create procedure pB2B_Goods_GetGoodsImgData(
  in ptypeid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  select i.id, i.ptypeid, i.picname, i.sortno
  from ptype_img i
  where i.ptypeid = trim(ifnull(ptypeid, '')) and i.imgtype = 1
  order by i.sortno, i.id;
end$$

-- The detail (description) pictures of a goods.
drop procedure if exists pB2B_Goods_GetGoodsDetailImgData$$
create procedure pB2B_Goods_GetGoodsDetailImgData(
  in ptypeid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  select i.id, i.ptypeid, i.picname, i.sortno
  from ptype_img i
  where i.ptypeid = trim(ifnull(ptypeid, '')) and i.imgtype = 2
  order by i.sortno, i.id;
end$$

-- The SKUs of a goods by colour then size, with their stock. skuflag 1 = colour x size matrix,
-- skuname = the spec text.
drop procedure if exists pB2B_Goods_GetSKUByGoods$$
create procedure pB2B_Goods_GetSKUByGoods(
  in ptypeid varchar(50),
  out errorcode int,
  out errmessage varchar(200),
  out skuflag int,
  out skuname varchar(100))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));

  set errorcode = 0, errmessage = '', skuflag = 0, skuname = '';
  if not exists (select 1 from ptype p where p.ptypeid = v_goods and p.deleted = 0) then
    set errorcode = -1, errmessage = '商品不存在！';
  else
    select p.skuflag, p.skuname into skuflag, skuname from ptype p where p.ptypeid = v_goods;
  end if;

  select k.ptypeid, k.colorid, ifnull(c.colorname, k.colorid) as colorname,
         k.sizeid, ifnull(s.sizename, k.sizeid) as sizename, cast(k.stockqty as signed) as stockqty
  from ptype_sku k
  join ptype p on p.ptypeid = k.ptypeid and p.deleted = 0
  left join color c on c.colorid = k.colorid
  left join size s on s.sizeid = k.sizeid
  where k.ptypeid = v_goods
  order by ifnull(c.sortno, 0), k.colorid, ifnull(s.sortno, 0), k.sizeid;
end$$

-- The quick-order basket "ptypeid,colorid,sizeid,qty;..." as display rows with the dealer's
-- price, picture and names, in the order given (a SKU given twice is added up).
drop procedure if exists pB2B_Goods_GetListByID$$
create procedure pB2B_Goods_GetListByID(
  in userid varchar(50),
  in idstr longtext,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_discount decimal(18,4) default 1;
  declare v_bad varchar(200) default null;

  set errorcode = 0, errmessage = '';
  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);
  call pB2B_GoodsCart_ParseSKU(idstr, 1, '', 1, errorcode, errmessage);
  if errorcode = 0 then
    set v_bad = (select concat(t.ptypeid, ',', t.colorid, ',', t.sizeid) from tmp_gc_sku t
                 where not exists (select 1 from ptype_sku k join ptype p on p.ptypeid = k.ptypeid
                                   where k.ptypeid = t.ptypeid and k.colorid = t.colorid
                                     and k.sizeid = t.sizeid and p.deleted = 0)
                 order by t.seq limit 1);
    if v_bad is not null then
      set errorcode = -4, errmessage = concat('商品规格不存在：', v_bad);
    end if;
  end if;

  select t.seq as rowno, p.ptypeid, p.goodscode, p.goodsname, p.unit, round(p.price * v_discount, 2) as nowprice,
         p.minqty, p.issj,
         ifnull((select i.picname from ptype_img i where i.ptypeid = p.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as picname,
         t.colorid, ifnull(c.colorname, t.colorid) as colorname, t.sizeid, ifnull(s.sizename, t.sizeid) as sizename,
         cast(k.stockqty as signed) as stockqty, t.qty
  from tmp_gc_sku t
  join ptype p on p.ptypeid = t.ptypeid
  join ptype_sku k on k.ptypeid = t.ptypeid and k.colorid = t.colorid and k.sizeid = t.sizeid
  left join color c on c.colorid = t.colorid
  left join size s on s.sizeid = t.sizeid
  where errorcode = 0
  order by t.seq;

  drop temporary table if exists tmp_gc_sku;
end$$

-- ---------------------------------------------------------------------------------------------
-- Cart
-- ---------------------------------------------------------------------------------------------

-- Checks the cart lines in tmp_gc_sku of goods goodsid before they are added or set: the dealer,
-- the goods on sale (only for lines with qty > 0), no negative quantity, every SKU with qty > 0
-- known. Errors: -1 dealer/goods, -2 off sale, -3 negative qty, -4 unknown SKU.
drop procedure if exists pB2B_GoodsCart_CheckLines$$
create procedure pB2B_GoodsCart_CheckLines(
  in userid varchar(50),
  in goodsid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_bad varchar(200) default null;

  set errorcode = 0, errmessage = '';
  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户登录信息已失效，请重新登录！';
  elseif exists (select 1 from tmp_gc_sku t where t.qty < 0) then
    set errorcode = -3, errmessage = '购买数量不能小于0！';
  elseif exists (select 1 from tmp_gc_sku t where t.qty > 0) then
    if not exists (select 1 from ptype p where p.ptypeid = goodsid and p.deleted = 0) then
      set errorcode = -1, errmessage = '商品不存在！';
    elseif not exists (select 1 from ptype p where p.ptypeid = goodsid and p.issj = 1) then
      set errorcode = -2, errmessage = '该商品已下架！';
    else
      set v_bad = (select concat(t.colorid, ',', t.sizeid) from tmp_gc_sku t
                   where t.qty > 0
                     and not exists (select 1 from ptype_sku k where k.ptypeid = goodsid
                                       and k.colorid = t.colorid and k.sizeid = t.sizeid)
                   order by t.seq limit 1);
      if v_bad is not null then
        set errorcode = -4, errmessage = concat('商品规格不存在：', v_bad);
      end if;
    end if;
  end if;
end$$

-- Add to cart (加入购物车): adds each qty of "colorid,sizeid,qty;..." to the dealer's line of
-- that SKU of goods ptypeid, inserting missing lines; entries with qty 0 are skipped.
drop procedure if exists pB2B_Car_BatchUpdateData$$
create procedure pB2B_Car_BatchUpdateData(
  in userid varchar(50),
  in ptypeid varchar(50),
  in colsizeidstr longtext,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));

  set errorcode = 0, errmessage = '';
  if v_goods = '' then
    set errorcode = -1, errmessage = '参数错误！';
  else
    call pB2B_GoodsCart_ParseSKU(colsizeidstr, 0, v_goods, 1, errorcode, errmessage);
    if errorcode = 0 then
      call pB2B_GoodsCart_CheckLines(userid, v_goods, errorcode, errmessage);
    end if;
    if errorcode = 0 and not exists (select 1 from tmp_gc_sku t where t.qty > 0) then
      set errorcode = -3, errmessage = '请输入购买数量！';
    end if;
    if errorcode = 0 then
      insert into cart (btypeid, ptypeid, colorid, sizeid, qty)
      select userid, t.ptypeid, t.colorid, t.sizeid, t.qty
      from tmp_gc_sku t
      where t.qty > 0
      on duplicate key update qty = cart.qty + values(qty);
    end if;
    drop temporary table if exists tmp_gc_sku;
  end if;
end$$

-- Change cart quantities (更改购物车数量): sets the dealer's line of each SKU of goods ptypeid
-- to the qty given; qty 0 deletes the line; a missing line is inserted when qty > 0.
drop procedure if exists pB2B_Car_BatchUpdateQty$$
create procedure pB2B_Car_BatchUpdateQty(
  in userid varchar(50),
  in ptypeid varchar(50),
  in colsizeidstr longtext,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));

  set errorcode = 0, errmessage = '';
  if v_goods = '' then
    set errorcode = -1, errmessage = '参数错误！';
  else
    call pB2B_GoodsCart_ParseSKU(colsizeidstr, 0, v_goods, 0, errorcode, errmessage);
    if errorcode = 0 then
      call pB2B_GoodsCart_CheckLines(userid, v_goods, errorcode, errmessage);
    end if;
    if errorcode = 0 then
      delete c from cart c
      join tmp_gc_sku t on t.colorid = c.colorid and t.sizeid = c.sizeid and t.qty = 0
      where c.btypeid = userid and c.ptypeid = v_goods;

      insert into cart (btypeid, ptypeid, colorid, sizeid, qty)
      select userid, t.ptypeid, t.colorid, t.sizeid, t.qty
      from tmp_gc_sku t
      where t.qty > 0
      on duplicate key update qty = values(qty);
    end if;
    drop temporary table if exists tmp_gc_sku;
  end if;
end$$

-- Quick add from the goods list: sets the dealer's line of one SKU to qty (0 deletes it) and
-- returns its carid (0 when deleted).
drop procedure if exists pB2B_Car_UpdateData$$
create procedure pB2B_Car_UpdateData(
  in userid varchar(50),
  in ptypeid varchar(50),
  in colorid varchar(50),
  in sizeid varchar(50),
  in qty int,
  out carid int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));
  declare v_color varchar(50) default trim(ifnull(colorid, ''));
  declare v_size varchar(50) default trim(ifnull(sizeid, ''));
  declare v_qty int default ifnull(qty, 0);

  set carid = 0, errorcode = 0, errmessage = '';
  if v_goods = '' or v_color = '' or v_size = '' then
    set errorcode = -1, errmessage = '参数错误！';
  else
    call pB2B_GoodsCart_ParseSKU(concat(v_color, ',', v_size, ',', v_qty), 0, v_goods, 0, errorcode, errmessage);
    if errorcode = 0 then
      call pB2B_GoodsCart_CheckLines(userid, v_goods, errorcode, errmessage);
    end if;
    drop temporary table if exists tmp_gc_sku;
  end if;

  if errorcode = 0 and v_qty = 0 then
    delete c from cart c
    where c.btypeid = userid and c.ptypeid = v_goods and c.colorid = v_color and c.sizeid = v_size;
  elseif errorcode = 0 then
    insert into cart (btypeid, ptypeid, colorid, sizeid, qty)
    values (userid, v_goods, v_color, v_size, v_qty)
    on duplicate key update qty = v_qty;
    set carid = (select c.carid from cart c where c.btypeid = userid and c.ptypeid = v_goods
                   and c.colorid = v_color and c.sizeid = v_size);
  end if;
end$$

-- Adds bugqty (sic: the buy qty) of every SKU of goods ptypeid to the dealer's cart. Returns the
-- SKUs added (colorid, sizeid, qty = bugqty); carqty = the cart's total qty afterwards, picname =
-- the goods' main picture.
drop procedure if exists pB2B_Car_AddAllSKU$$
create procedure pB2B_Car_AddAllSKU(
  in userid varchar(50),
  in ptypeid varchar(50),
  in bugqty varchar(50),
  out errorcode int,
  out errmessage varchar(200),
  out carqty decimal(18,4),
  out picname varchar(200))
begin
  declare v_goods varchar(50) default trim(ifnull(ptypeid, ''));
  declare v_qty varchar(50) default trim(ifnull(bugqty, ''));

  set errorcode = 0, errmessage = '', carqty = 0, picname = '';
  call pB2B_GoodsCart_ParseSKU('', 0, v_goods, 1, errorcode, errmessage);
  if v_goods = '' or v_qty = '' then
    set errorcode = -1, errmessage = '参数错误！';
  elseif v_qty not rlike '^[+-]?([0-9]{1,12}([.][0-9]*)?|[.][0-9]+)$' then
    set errorcode = -2, errmessage = '购买数量格式错误！';
  elseif cast(v_qty as decimal(18,4)) <= 0 then
    set errorcode = -3, errmessage = '购买数量必须大于0！';
  elseif not exists (select 1 from ptype_sku k where k.ptypeid = v_goods) then
    set errorcode = -4, errmessage = '该商品没有可订购的规格！';
  else
    insert into tmp_gc_sku (ptypeid, colorid, sizeid, qty)
    select k.ptypeid, k.colorid, k.sizeid, cast(v_qty as decimal(18,4))
    from ptype_sku k
    left join color c on c.colorid = k.colorid
    left join size s on s.sizeid = k.sizeid
    where k.ptypeid = v_goods
    order by ifnull(c.sortno, 0), k.colorid, ifnull(s.sortno, 0), k.sizeid;
    call pB2B_GoodsCart_CheckLines(userid, v_goods, errorcode, errmessage);
    if errorcode = 0 then
      insert into cart (btypeid, ptypeid, colorid, sizeid, qty)
      select userid, t.ptypeid, t.colorid, t.sizeid, t.qty
      from tmp_gc_sku t
      on duplicate key update qty = cart.qty + values(qty);
      set carqty = ifnull((select sum(c.qty) from cart c where c.btypeid = userid), 0);
      set picname = ifnull((select i.picname from ptype_img i where i.ptypeid = v_goods and i.imgtype = 1
                            order by i.sortno, i.id limit 1), '');
    end if;
  end if;

  select t.colorid, t.sizeid, t.qty
  from tmp_gc_sku t
  where errorcode = 0
  order by t.seq;
  drop temporary table if exists tmp_gc_sku;
end$$

-- Deletes the dealer's cart lines whose carid is in IDStr ("id,id"); other dealers' lines and
-- unknown ids are left alone.
drop procedure if exists pB2B_Car_DelData$$
create procedure pB2B_Car_DelData(
  in IDStr longtext,
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if replace(ifnull(IDStr, ''), ' ', '') = '' then
    set errorcode = -1, errmessage = '请选择要删除的商品！';
  else
    delete c from cart c
    where c.btypeid = userid and find_in_set(c.carid, replace(IDStr, ' ', '')) > 0;
  end if;
end$$

-- The rows of pB2B_Car_GetList for the dealer and the cart ids IDStr (all lines when empty).
drop procedure if exists pB2B_GoodsCart_Lines$$
create procedure pB2B_GoodsCart_Lines(
  in userid varchar(50),
  in IDStr longtext)
begin
  declare v_ids longtext default replace(ifnull(IDStr, ''), ' ', '');
  declare v_discount decimal(18,4) default 1;

  set v_discount = ifnull((select b.discount from Btype b where b.btypeid = userid), 1);

  select c.carid, c.ptypeid, p.goodscode, p.goodsname, p.unit, round(p.price * v_discount, 2) as nowprice,
         p.minqty, p.issj,
         ifnull((select i.picname from ptype_img i where i.ptypeid = p.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as picname,
         c.colorid, ifnull(co.colorname, c.colorid) as colorname, c.sizeid, ifnull(sz.sizename, c.sizeid) as sizename,
         c.qty, round(p.price * v_discount, 2) * c.qty as total,
         ifnull(cast(k.stockqty as signed), 0) as stockqty, c.createtime
  from cart c
  join ptype p on p.ptypeid = c.ptypeid and p.deleted = 0
  left join ptype_sku k on k.ptypeid = c.ptypeid and k.colorid = c.colorid and k.sizeid = c.sizeid
  left join color co on co.colorid = c.colorid
  left join size sz on sz.sizeid = c.sizeid
  where c.btypeid = userid and (v_ids = '' or find_in_set(c.carid, v_ids) > 0)
  order by (select min(f.carid) from cart f where f.btypeid = c.btypeid and f.ptypeid = c.ptypeid),
           ifnull(co.sortno, 0), c.colorid, ifnull(sz.sortno, 0), c.sizeid;
end$$

-- The dealer's cart lines (one row per SKU), the goods in the order they were first put in.
drop procedure if exists pB2B_Car_GetList$$
create procedure pB2B_Car_GetList(
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if ifnull(userid, '') = '' then
    set errorcode = -1, errmessage = '用户登录信息已失效，请重新登录！';
  end if;
  call pB2B_GoodsCart_Lines(ifnull(userid, ''), '');
end$$

-- The dealer's cart lines of the cart ids IDStr ("id,id").
drop procedure if exists pB2B_Car_GetListByIDStr$$
create procedure pB2B_Car_GetListByIDStr(
  in IDStr longtext,
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if replace(ifnull(IDStr, ''), ' ', '') = '' then
    set errorcode = -1, errmessage = '请选择购物车中的商品！';
    call pB2B_GoodsCart_Lines('', '');
  else
    call pB2B_GoodsCart_Lines(ifnull(userid, ''), IDStr);
  end if;
end$$

-- Empties the dealer's cart (清空购物车).
drop procedure if exists pB2B_Car_ClearData$$
create procedure pB2B_Car_ClearData(
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  delete c from cart c where c.btypeid = userid;
end$$

-- CarData.AddCarData: adds qty of one SKU (colorid, sizeid) of goods ptypeid to the dealer's cart,
-- as 加入购物车 (pB2B_Car_BatchUpdateData) does.
drop procedure if exists pB2B_Car_AddData$$
create procedure pB2B_Car_AddData(
  in userid varchar(50),
  in ptypeid varchar(50),
  in colorid varchar(50),
  in sizeid varchar(50),
  in qty int,
  out errorcode int,
  out errmessage varchar(200))
begin
  call pB2B_Car_BatchUpdateData(userid, ptypeid, concat(ifnull(colorid, ''), ',', ifnull(sizeid, ''), ',', ifnull(qty, 0)),
                                errorcode, errmessage);
end$$

DELIMITER ;
