-- Procedures of the orders (MariaDB): cart or quick-order lines to an order, my orders with their
-- status tabs and pages, order head and lines, confirm receipt, delete, the order counts of the user
-- head, and the order head the submit-success page shows.
-- Conventions as in 10_base.sql: OUT errorcode/errmessage are always set (0/'' on success, <0 and a
-- Chinese message on error); paging is 1-based inclusive startindex..endindex; no transaction
-- statements (the callers run these inside their own transaction); columns are qualified with table
-- aliases because parameter names shadow columns.
-- Order status (EnumUtils.Order_Stt; OrderUtils.GetOrderSttText): a new order is 2 处理中 (processing);
-- the ERP ships it (3 已发货); the dealer confirms receipt (4 已完成). 1 (and 0) in a filter means all.
-- An order can be deleted while it is not shipped and nothing is paid on it; deleted orders are kept
-- with deleted = 1 and no procedure shows them.
-- Bill numbers: DD + yyyyMMdd + a 4-digit sequence of the day (TB_OrderType 'DD').

DELIMITER $$

-- An order id as sent by the C# (a string): its number, or 0 when it is not one.
drop function if exists fB2B_OrderID$$
create function fB2B_OrderID(id varchar(50)) returns int deterministic
begin
  return case when trim(ifnull(id, '')) regexp '^[0-9]{1,9}$' then cast(trim(id) as unsigned) else 0 end;
end$$

-- Makes an order from the entries staged under @key by FZDealVarchar8000, one
-- "ptypeid,colorid,sizeid,qty" each (OrderData.CarToOrder, FastOrderToOrder). Entries with qty 0 or
-- less are left out; the same SKU twice is added up. The price is the dealer's price; the goods must be
-- on sale, the SKU must exist and each goods must reach its minimum qty. A @total above 0 must match
-- the order's total (the prices may have changed since the confirm page). The address is copied from
-- the dealer's address @recid, or from the dealer's default receiver when no @recid is given.
-- The staged rows of @key are deleted. The cart is not touched (CarToOrder removes the ordered lines).
drop procedure if exists pB2B_Order_BatchBuyToOrder$$
create procedure pB2B_Order_BatchBuyToOrder(
  in userid varchar(50),
  in `key` varchar(50),
  in total decimal(18,4),
  in recid varchar(50),
  in deliverytype int,
  in remark varchar(500),
  in vchcode varchar(50),
  out orderid int,
  out errorcode int,
  out errmessage varchar(200))
main: begin
  declare v_key varchar(50) default ifnull(`key`, '');
  declare v_discount decimal(18,4) default null;
  declare v_recid int default fB2B_OrderID(recid);
  declare v_recname varchar(50) default '';
  declare v_recaddress varchar(500) default '';
  declare v_rectel varchar(50) default '';
  declare v_name varchar(300) default null;
  declare v_qty decimal(18,4) default 0;
  declare v_total decimal(18,4) default 0;
  declare v_day date default null;
  declare v_seq int default 0;
  declare v_vchcode varchar(50) default trim(ifnull(vchcode, ''));

  set orderid = 0, errorcode = 0, errmessage = '';

  drop temporary table if exists tmp_order_entry;
  create temporary table tmp_order_entry (
    seq      int not null auto_increment primary key,
    ptypeid  varchar(50) not null,
    colorid  varchar(50) not null,
    sizeid   varchar(50) not null,
    qty      decimal(18,4) null,
    fields   int not null
  );
  insert into tmp_order_entry (ptypeid, colorid, sizeid, qty, fields)
  select trim(substring_index(f.data, ',', 1)),
         trim(substring_index(substring_index(f.data, ',', 2), ',', -1)),
         trim(substring_index(substring_index(f.data, ',', 3), ',', -1)),
         case when trim(substring_index(f.data, ',', -1)) regexp '^-?[0-9]+(\\.[0-9]+)?$'
              then cast(trim(substring_index(f.data, ',', -1)) as decimal(18,4)) end,
         length(f.data) - length(replace(f.data, ',', '')) + 1
  from fz_varchar8000 f
  where f.`key` = v_key
  order by f.id;
  delete f from fz_varchar8000 f where f.`key` = v_key;

  set v_discount = (select b.discount from Btype b
                    where b.btypeid = userid and b.Deleted = 0 and b.b2benable = 1);
  if v_discount is null then
    set errorcode = -1, errmessage = '用户不存在或已停用！';
    leave main;
  end if;
  if v_vchcode = '' or exists (select 1 from order_head h where h.vchcode = v_vchcode) then
    set errorcode = -2, errmessage = '订单已提交，请勿重复提交！';
    leave main;
  end if;
  if exists (select 1 from tmp_order_entry e where e.fields <> 4 or e.qty is null or e.ptypeid = '') then
    set errorcode = -3, errmessage = '商品数据错误！';
    leave main;
  end if;

  drop temporary table if exists tmp_order_line;
  create temporary table tmp_order_line (
    seq      int not null,
    ptypeid  varchar(50) not null,
    colorid  varchar(50) not null,
    sizeid   varchar(50) not null,
    qty      decimal(18,4) not null,
    price    decimal(18,4) null,
    primary key (ptypeid, colorid, sizeid)
  );
  insert into tmp_order_line (seq, ptypeid, colorid, sizeid, qty)
  select min(e.seq), e.ptypeid, e.colorid, e.sizeid, sum(e.qty)
  from tmp_order_entry e
  where e.qty > 0
  group by e.ptypeid, e.colorid, e.sizeid;
  drop temporary table if exists tmp_order_entry;

  if not exists (select 1 from tmp_order_line l) then
    set errorcode = -4, errmessage = '没有可以提交的商品';
    leave main;
  end if;

  set v_name = (select l.ptypeid from tmp_order_line l
                left join ptype p on p.ptypeid = l.ptypeid and p.deleted = 0 and p.issj = 1
                where p.ptypeid is null order by l.seq limit 1);
  if v_name is not null then
    set errorcode = -5,
        errmessage = concat('商品【', ifnull((select p.goodsname from ptype p where p.ptypeid = v_name), v_name), '】已下架或不存在！');
    leave main;
  end if;

  set v_name = (select concat(p.goodsname, '（', ifnull(c.colorname, l.colorid), ' ', ifnull(s.sizename, l.sizeid), '）')
                from tmp_order_line l
                join ptype p on p.ptypeid = l.ptypeid
                left join ptype_sku k on k.ptypeid = l.ptypeid and k.colorid = l.colorid and k.sizeid = l.sizeid
                left join color c on c.colorid = l.colorid
                left join size s on s.sizeid = l.sizeid
                where k.ptypeid is null order by l.seq limit 1);
  if v_name is not null then
    set errorcode = -6, errmessage = concat('商品【', v_name, '】的规格不存在！');
    leave main;
  end if;

  set v_name = (select concat('商品【', p.goodsname, '】的订货数量不能少于', trim(trailing '.' from trim(trailing '0' from p.minqty)))
                from (select l.ptypeid, sum(l.qty) qty, min(l.seq) seq from tmp_order_line l group by l.ptypeid) g
                join ptype p on p.ptypeid = g.ptypeid
                where g.qty < p.minqty order by g.seq limit 1);
  if v_name is not null then
    set errorcode = -7, errmessage = v_name;
    leave main;
  end if;

  update tmp_order_line l join ptype p on p.ptypeid = l.ptypeid
  set l.price = round(p.price * v_discount, 2);
  select sum(l.qty), sum(l.qty * l.price) into v_qty, v_total from tmp_order_line l;

  if ifnull(total, 0) > 0 and abs(total - v_total) >= 0.01 then
    set errorcode = -8, errmessage = '商品价格已变动，请刷新后重新提交订单！';
    leave main;
  end if;

  if v_recid > 0 then
    if not exists (select 1 from recv r where r.recvid = v_recid and r.btypeid = userid) then
      set errorcode = -9, errmessage = '收货地址不存在！';
      leave main;
    end if;
    select r.recname, r.rectel,
           concat(ifnull(ap.areaname, ''), ifnull(ac.areaname, ''), ifnull(ax.areaname, ''), r.recaddr)
      into v_recname, v_rectel, v_recaddress
    from recv r
    left join area ap on ap.areaid = r.proid
    left join area ac on ac.areaid = r.cityid
    left join area ax on ax.areaid = r.countyid
    where r.recvid = v_recid;
  else
    select b.recname, b.recaddress, b.rectel into v_recname, v_recaddress, v_rectel
    from Btype b where b.btypeid = userid;
  end if;

  insert ignore into TB_OrderType (typecode, codeday, codemaxid) values ('DD', null, 0);
  select t.codeday, t.codemaxid into v_day, v_seq from TB_OrderType t where t.typecode = 'DD' for update;
  set v_seq = case when v_day = curdate() then v_seq + 1 else 1 end;
  update TB_OrderType t set t.codeday = curdate(), t.codemaxid = v_seq where t.typecode = 'DD';

  insert into order_head (billnumber, vchcode, btypeid, ordertime, orderstt, deliverytype, recid,
                          recname, recaddress, rectel, remark, qty, total, paytotal)
  values (concat('DD', date_format(curdate(), '%Y%m%d'), lpad(v_seq, 4, '0')), v_vchcode, userid, now(), 2,
          case when deliverytype in (1, 2) then deliverytype else 1 end, v_recid,
          ifnull(v_recname, ''), ifnull(v_recaddress, ''), ifnull(v_rectel, ''), left(ifnull(remark, ''), 500),
          v_qty, v_total, 0);
  set orderid = last_insert_id();

  insert into order_detail (orderid, rowno, ptypeid, colorid, sizeid, qty, price, total)
  select orderid, row_number() over (order by l.seq), l.ptypeid, l.colorid, l.sizeid, l.qty, l.price, l.qty * l.price
  from tmp_order_line l;

  drop temporary table if exists tmp_order_line;
end$$

-- A buy-now order of one goods: "colorid,sizeid,qty;…" for @ptypeid, made as pB2B_Order_BatchBuyToOrder
-- makes it (OrderData.BuyToOrder).
drop procedure if exists pB2B_Order_BuyToOrder$$
create procedure pB2B_Order_BuyToOrder(
  in userid varchar(50),
  in ptypeid varchar(50),
  in colsizeidstr varchar(8000),
  in total decimal(18,4),
  in recid varchar(50),
  in deliverytype int,
  in remark varchar(500),
  in vchcode varchar(50),
  out orderid int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_key varchar(50) default replace(uuid(), '-', '');
  declare v_rest varchar(8000) default ifnull(colsizeidstr, '');
  declare v_item varchar(8000);

  while v_rest <> '' do
    set v_item = trim(substring_index(v_rest, ';', 1));
    set v_rest = if(locate(';', v_rest) > 0, substring(v_rest, locate(';', v_rest) + 1), '');
    if v_item <> '' then
      insert into fz_varchar8000 (`key`, data) values (v_key, concat(trim(ifnull(ptypeid, '')), ',', v_item));
    end if;
  end while;

  call pB2B_Order_BatchBuyToOrder(userid, v_key, total, recid, deliverytype, remark, vchcode,
                                  orderid, errorcode, errmessage);
end$$

-- One page of the dealer's orders, newest first. orderstt: 0 or 1 = all, 2/3/4 = that status.
-- startdate/enddate ('yyyy-MM-dd', '' = no bound) limit the order date; searchtext matches the bill
-- number, the remark, the receiver or the name or code of a goods in the order.
drop procedure if exists pB2B_Order_GetList$$
create procedure pB2B_Order_GetList(
  in startdate varchar(30),
  in enddate varchar(30),
  in userid varchar(50),
  in orderstt int,
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  out sumindex int)
begin
  declare v_stt int default ifnull(orderstt, 1);
  declare v_text varchar(200) default trim(ifnull(searchtext, ''));
  declare v_begin date default case when trim(ifnull(startdate, '')) regexp '^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}'
                                    then str_to_date(left(trim(startdate), 10), '%Y-%m-%d') end;
  declare v_end date default case when trim(ifnull(enddate, '')) regexp '^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}'
                                  then str_to_date(left(trim(enddate), 10), '%Y-%m-%d') end;
  declare v_count int default greatest(ifnull(endindex, 20) - greatest(ifnull(startindex, 1), 1) + 1, 0);
  declare v_offset int default greatest(ifnull(startindex, 1), 1) - 1;

  drop temporary table if exists tmp_order_list;
  create temporary table tmp_order_list (
    orderid int not null primary key
  );
  insert into tmp_order_list (orderid)
  select h.orderid
  from order_head h
  where h.btypeid = userid and h.deleted = 0
    and (v_stt <= 1 or h.orderstt = v_stt)
    and (v_begin is null or h.ordertime >= v_begin)
    and (v_end is null or h.ordertime < v_end + interval 1 day)
    and (v_text = ''
         or h.billnumber like concat('%', v_text, '%')
         or h.remark like concat('%', v_text, '%')
         or h.recname like concat('%', v_text, '%')
         or exists (select 1 from order_detail d join ptype p on p.ptypeid = d.ptypeid
                    where d.orderid = h.orderid
                      and (p.goodsname like concat('%', v_text, '%') or p.goodscode like concat('%', v_text, '%'))));

  set sumindex = (select count(*) from tmp_order_list);

  select h.orderid, h.billnumber, h.ordertime, h.orderstt, h.deliverytype, h.recname, h.recaddress, h.rectel,
         h.remark, h.qty, h.total, h.paytotal, h.total - h.paytotal as unpaytotal,
         (select count(*) from order_detail d where d.orderid = h.orderid) as linecount,
         ifnull((select sum(d.deliveryqty) from order_detail d where d.orderid = h.orderid), 0) as deliveryqty
  from tmp_order_list t
  join order_head h on h.orderid = t.orderid
  order by h.ordertime desc, h.orderid desc
  limit v_count offset v_offset;

  drop temporary table if exists tmp_order_list;
end$$

-- One order head of the dealer (OrderDetailData.GetOrderInfo, GetOrderGoodsDetail).
drop procedure if exists pB2B_Order_GetOrder$$
create procedure pB2B_Order_GetOrder(
  in userid varchar(50),
  in orderid varchar(50))
begin
  select h.orderid, h.billnumber, h.vchcode, h.ordertime, h.orderstt, h.deliverytype, h.recid,
         h.recname, h.recaddress, h.rectel, h.remark, h.qty, h.total, h.paytotal,
         h.total - h.paytotal as unpaytotal, h.deliverytime, h.finishtime
  from order_head h
  where h.orderid = fB2B_OrderID(orderid) and h.btypeid = userid and h.deleted = 0;
end$$

-- The SKU lines of one order of the dealer, in their order, with goods, colour and size names and the
-- goods' main picture (imgname).
drop procedure if exists pB2B_Order_GetDetail$$
create procedure pB2B_Order_GetDetail(
  in orderid varchar(50),
  in userid varchar(50))
begin
  select d.orderid, d.rowno, d.ptypeid, ifnull(p.goodscode, '') as goodscode, ifnull(p.goodsname, d.ptypeid) as goodsname,
         ifnull(p.unit, '') as unit, d.colorid, ifnull(c.colorname, d.colorid) as colorname,
         d.sizeid, ifnull(s.sizename, d.sizeid) as sizename, d.qty, d.price, d.total, d.deliveryqty, d.returnqty,
         ifnull((select i.picname from ptype_img i where i.ptypeid = d.ptypeid and i.imgtype = 1
                 order by i.sortno, i.id limit 1), '') as imgname
  from order_head h
  join order_detail d on d.orderid = h.orderid
  left join ptype p on p.ptypeid = d.ptypeid
  left join color c on c.colorid = d.colorid
  left join size s on s.sizeid = d.sizeid
  where h.orderid = fB2B_OrderID(orderid) and h.btypeid = userid and h.deleted = 0
  order by d.rowno, d.id;
end$$

-- The dealer's order counts (user head): all orders and those of each status.
drop procedure if exists pB2B_Order_GetCount$$
create procedure pB2B_Order_GetCount(
  in userid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  select count(*) as `全部订单`,
         ifnull(sum(h.orderstt = 2), 0) as `处理中`,
         ifnull(sum(h.orderstt = 3), 0) as `已发货`,
         ifnull(sum(h.orderstt = 4), 0) as `已完成`
  from order_head h
  where h.btypeid = userid and h.deleted = 0;
end$$

-- 确认收货: a shipped order (3) of the dealer becomes completed (4).
drop procedure if exists pB2B_Order_SureReceipt$$
create procedure pB2B_Order_SureReceipt(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id int default fB2B_OrderID(orderid);
  declare v_stt int default null;

  set errorcode = 0, errmessage = '';
  set v_stt = (select h.orderstt from order_head h where h.orderid = v_id and h.btypeid = userid and h.deleted = 0);

  if v_stt is null then
    set errorcode = -1, errmessage = '订单不存在！';
  elseif v_stt = 4 then
    set errorcode = -2, errmessage = '订单已确认收货！';
  elseif v_stt <> 3 then
    set errorcode = -3, errmessage = '订单尚未发货，不能确认收货！';
  else
    update order_head h set h.orderstt = 4, h.finishtime = now() where h.orderid = v_id;
  end if;
end$$

-- Deletes (marks deleted) an order of the dealer that is not shipped and has nothing paid on it.
drop procedure if exists pB2B_Order_Del$$
create procedure pB2B_Order_Del(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id int default fB2B_OrderID(orderid);
  declare v_stt int default null;

  set errorcode = 0, errmessage = '';
  set v_stt = (select h.orderstt from order_head h where h.orderid = v_id and h.btypeid = userid and h.deleted = 0);

  if v_stt is null then
    set errorcode = -1, errmessage = '订单不存在！';
  elseif v_stt >= 3 then
    set errorcode = -2, errmessage = '订单已发货，不能删除！';
  elseif exists (select 1 from order_head h where h.orderid = v_id and h.paytotal > 0)
      or exists (select 1 from payorder_detail pd join payorder po on po.orderid = pd.orderid and po.deleted = 0
                 where pd.ogorderid = v_id) then
    set errorcode = -3, errmessage = '订单已有付款记录，不能删除！';
  else
    update order_head h set h.deleted = 1 where h.orderid = v_id;
  end if;
end$$

DELIMITER ;
