-- Procedures of the returns (ReturnGoodsData) and the reports (ReportData) (MariaDB).
-- Conventions as in 10_base.sql: OUT errorcode/errmessage always set; paging 1-based inclusive
-- startindex..endindex with the total in sumindex; no transaction statements; columns qualified
-- with table aliases (parameters shadow columns).
-- Returnable qty of an order line = order_detail.deliveryqty - order_detail.returnqty: a saved
-- return adds its qty to returnqty, deleting (voiding) it gives the qty back.
-- Return orders: returned_head.orderstt 0 = not yet processed (may be edited or deleted),
-- 1 = processed by the ERP. Ordercodes are TH + yyyymmdd + 4-digit sequence (TB_OrderType 'TH').
-- Date filters arrive as 'yyyy-MM-dd' strings; '' means no bound; an end date includes its day.

DELIMITER $$

-- A 'yyyy-MM-dd' text as a date; '' or another text gives null.
drop function if exists fB2B_TextToDate$$
create function fB2B_TextToDate(txt varchar(50)) returns date deterministic
begin
  declare v varchar(50) default trim(ifnull(txt, ''));
  if v regexp '^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}' then
    return str_to_date(substring_index(v, ' ', 1), '%Y-%m-%d');
  end if;
  return null;
end$$

-- The order lines of the user that can still be returned (delivered less returned), newest
-- order first; orderid '0' or '' = every order. searchtext: bill number, goods code or name.
drop procedure if exists pB2B_Goods_GetCanReturnedList$$
create procedure pB2B_Goods_GetCanReturnedList(
  in begtime varchar(50),
  in endtime varchar(50),
  in userid varchar(50),
  in searchtext varchar(200),
  in orderid varchar(50),
  in startindex int,
  in endindex int,
  out sumindex int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_beg date default fB2B_TextToDate(begtime);
  declare v_end date default fB2B_TextToDate(endtime);
  declare v_search varchar(200) default trim(ifnull(searchtext, ''));
  declare v_order int default case when trim(ifnull(orderid, '')) regexp '^[0-9]+$' then cast(trim(orderid) as unsigned) else 0 end;
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end_idx int default ifnull(endindex, 20);

  set sumindex = 0, errorcode = 0, errmessage = '';

  drop temporary table if exists tmp_canreturn;
  create temporary table tmp_canreturn (
    id int not null primary key,
    rn int not null
  );

  insert into tmp_canreturn (id, rn)
  select d.id, row_number() over (order by h.ordertime desc, h.orderid desc, d.rowno, d.id)
  from order_head h
  join order_detail d on d.orderid = h.orderid
  left join ptype p on p.ptypeid = d.ptypeid
  where h.btypeid = v_user and h.deleted = 0
    and d.deliveryqty - d.returnqty > 0
    and (v_order = 0 or h.orderid = v_order)
    and (v_beg is null or h.ordertime >= v_beg)
    and (v_end is null or h.ordertime < v_end + interval 1 day)
    and (v_search = '' or h.billnumber like concat('%', v_search, '%')
         or p.goodscode like concat('%', v_search, '%') or p.goodsname like concat('%', v_search, '%'));

  set sumindex = (select count(*) from tmp_canreturn);

  select t.rn as rowno, concat(h.orderid, '') as orderid, h.billnumber, h.ordertime, d.ptypeid,
         p.goodscode, p.goodsname, d.colorid, c.colorname, d.sizeid, s.sizename,
         d.price, d.qty, d.deliveryqty, d.returnqty, d.deliveryqty - d.returnqty as canreturnqty
  from tmp_canreturn t
  join order_detail d on d.id = t.id
  join order_head h on h.orderid = d.orderid
  left join ptype p on p.ptypeid = d.ptypeid
  left join color c on c.colorid = d.colorid
  left join size s on s.sizeid = d.sizeid
  where t.rn between v_start and v_end_idx
  order by t.rn;

  drop temporary table if exists tmp_canreturn;
end$$

-- Saves a return order from the staged entries of @key ("ogorderid,ptypeid,colorid,sizeid,qty",
-- one per FZDealVarchar8000 row). orderid '' or '0' = a new return order; otherwise the
-- unprocessed return order of the user whose lines are replaced. The qty of each line may not be
-- more than delivered less returned before (the lines of the edited order count as not returned).
-- The staged rows are deleted.
drop procedure if exists pB2B_ReturnedOrder_Save$$
create procedure pB2B_ReturnedOrder_Save(
  in userid varchar(50),
  in orderid varchar(50),
  in `key` varchar(50),
  in remark varchar(500),
  out errorcode int,
  out errmessage varchar(200))
main: begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_id varchar(50) default trim(ifnull(orderid, ''));
  declare v_retid int default 0;
  declare v_stt int default null;
  declare v_bad varchar(200) default null;
  declare v_seq int default 0;
  declare v_og int default 0;

  set errorcode = 0, errmessage = '';

  drop temporary table if exists tmp_return_in;
  create temporary table tmp_return_in (
    id int not null primary key,
    data varchar(8000) not null
  );
  insert into tmp_return_in (id, data)
  select f.id, trim(f.data) from fz_varchar8000 f where f.`key` = `key` and trim(f.data) <> '';
  delete f from fz_varchar8000 f where f.`key` = `key`;

  if v_user = '' then
    set errorcode = -1, errmessage = '用户登录信息已失效，请重新登录！';
    leave main;
  end if;

  if v_id not in ('', '0') then
    if not v_id regexp '^[0-9]+$' then
      set errorcode = -1, errmessage = '退货单不存在！';
      leave main;
    end if;
    set v_retid = cast(v_id as unsigned);
    set v_stt = (select r.orderstt from returned_head r
                 where r.orderid = v_retid and r.btypeid = v_user and r.deleted = 0);
    if v_stt is null then
      set errorcode = -1, errmessage = '退货单不存在！';
      leave main;
    elseif v_stt <> 0 then
      set errorcode = -2, errmessage = '退货单已处理，不能修改！';
      leave main;
    end if;
  end if;

  if not exists (select 1 from tmp_return_in) then
    set errorcode = -1, errmessage = '请选择要退货的商品！';
    leave main;
  end if;

  if exists (select 1 from tmp_return_in t
             where (length(t.data) - length(replace(t.data, ',', ''))) <> 4
                or not trim(substring_index(t.data, ',', 1)) regexp '^[0-9]+$'
                or not trim(substring_index(t.data, ',', -1)) regexp '^[0-9]+(\\.[0-9]+)?$') then
    set errorcode = -1, errmessage = '退货数据格式错误！';
    leave main;
  end if;

  drop temporary table if exists tmp_return_line;
  create temporary table tmp_return_line (
    ogorderid int not null,
    ptypeid varchar(50) not null,
    colorid varchar(50) not null,
    sizeid varchar(50) not null,
    qty decimal(18,4) not null,
    detailid int null,
    primary key (ogorderid, ptypeid, colorid, sizeid)
  );
  insert into tmp_return_line (ogorderid, ptypeid, colorid, sizeid, qty)
  select cast(trim(substring_index(t.data, ',', 1)) as unsigned),
         trim(substring_index(substring_index(t.data, ',', 2), ',', -1)),
         trim(substring_index(substring_index(t.data, ',', 3), ',', -1)),
         trim(substring_index(substring_index(t.data, ',', 4), ',', -1)),
         cast(trim(substring_index(t.data, ',', -1)) as decimal(18,4))
  from tmp_return_in t
  on duplicate key update qty = tmp_return_line.qty + values(qty);

  delete l from tmp_return_line l where l.qty = 0;
  if not exists (select 1 from tmp_return_line) then
    set errorcode = -1, errmessage = '退货数量必须大于0！';
    leave main;
  end if;

  update tmp_return_line l
  join order_head h on h.orderid = l.ogorderid and h.btypeid = v_user and h.deleted = 0
  join order_detail d on d.orderid = h.orderid and d.ptypeid = l.ptypeid
                      and d.colorid = l.colorid and d.sizeid = l.sizeid
  set l.detailid = d.id;

  if exists (select 1 from tmp_return_line l where l.detailid is null) then
    set errorcode = -1, errmessage = '退货商品不在订单中！';
    leave main;
  end if;

  set v_bad = (select concat(ifnull(p.goodscode, l.ptypeid), ' ', ifnull(c.colorname, l.colorid), ' ',
                             ifnull(s.sizename, l.sizeid))
               from tmp_return_line l
               join order_detail d on d.id = l.detailid
               left join ptype p on p.ptypeid = l.ptypeid
               left join color c on c.colorid = l.colorid
               left join size s on s.sizeid = l.sizeid
               where l.qty > d.deliveryqty - d.returnqty
                            + ifnull((select sum(rd.qty) from returned_detail rd
                                      where rd.orderid = v_retid and rd.ogorderid = d.orderid
                                        and rd.ptypeid = d.ptypeid and rd.colorid = d.colorid
                                        and rd.sizeid = d.sizeid), 0)
               order by l.ogorderid, l.ptypeid, l.colorid, l.sizeid
               limit 1);
  if v_bad is not null then
    set errorcode = -3, errmessage = concat('退货数量超过可退数量（已发货数量减已退数量）：', v_bad);
    leave main;
  end if;

  if v_retid = 0 then
    insert into TB_OrderType (typecode, codeday, codemaxid)
    values ('TH', curdate(), 1)
    on duplicate key update codemaxid = if(TB_OrderType.codeday = curdate(), TB_OrderType.codemaxid + 1, 1),
                            codeday = curdate();
    set v_seq = (select o.codemaxid from TB_OrderType o where o.typecode = 'TH');
    insert into returned_head (ordercode, btypeid, remark)
    values (concat('TH', date_format(curdate(), '%Y%m%d'), lpad(v_seq, 4, '0')), v_user, ifnull(remark, ''));
    set v_retid = last_insert_id();
  else
    -- the old lines give their qty back before the new ones are taken
    update order_detail d
    join (select rd.ogorderid, rd.ptypeid, rd.colorid, rd.sizeid, sum(rd.qty) as qty
          from returned_detail rd where rd.orderid = v_retid
          group by rd.ogorderid, rd.ptypeid, rd.colorid, rd.sizeid) o
      on o.ogorderid = d.orderid and o.ptypeid = d.ptypeid and o.colorid = d.colorid and o.sizeid = d.sizeid
    set d.returnqty = d.returnqty - o.qty;
    delete rd from returned_detail rd where rd.orderid = v_retid;
    update returned_head r set r.remark = ifnull(remark, '') where r.orderid = v_retid;
  end if;

  insert into returned_detail (orderid, ogorderid, ptypeid, colorid, sizeid, qty, price, total)
  select v_retid, l.ogorderid, l.ptypeid, l.colorid, l.sizeid, l.qty, d.price, round(l.qty * d.price, 2)
  from tmp_return_line l
  join order_detail d on d.id = l.detailid
  order by l.ogorderid, l.ptypeid, l.colorid, l.sizeid;

  update order_detail d
  join tmp_return_line l on l.detailid = d.id
  set d.returnqty = d.returnqty + l.qty;

  set v_og = (select case when count(distinct l.ogorderid) = 1 then min(l.ogorderid) else 0 end
              from tmp_return_line l);
  update returned_head r
  set r.ogorderid = v_og,
      r.qty = (select sum(rd.qty) from returned_detail rd where rd.orderid = v_retid),
      r.total = (select sum(rd.total) from returned_detail rd where rd.orderid = v_retid)
  where r.orderid = v_retid;

  drop temporary table if exists tmp_return_line;
  drop temporary table if exists tmp_return_in;
end$$

-- One page of the user's return orders, newest first. orderstt: 0 = all, 1 = not yet processed,
-- 2 = processed. searchtext: return ordercode, remark, source bill number, goods code or name.
drop procedure if exists pB2B_ReturnedOrder_GetList$$
create procedure pB2B_ReturnedOrder_GetList(
  in begtime varchar(50),
  in endtime varchar(50),
  in userid varchar(50),
  in orderstt int,
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  out sumindex int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_beg date default fB2B_TextToDate(begtime);
  declare v_end date default fB2B_TextToDate(endtime);
  declare v_stt int default ifnull(orderstt, 0);
  declare v_search varchar(200) default trim(ifnull(searchtext, ''));
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end_idx int default ifnull(endindex, 20);

  set sumindex = 0, errorcode = 0, errmessage = '';

  drop temporary table if exists tmp_returnlist;
  create temporary table tmp_returnlist (
    orderid int not null primary key,
    rn int not null
  );

  insert into tmp_returnlist (orderid, rn)
  select r.orderid, row_number() over (order by r.orderdate desc, r.orderid desc)
  from returned_head r
  where r.btypeid = v_user and r.deleted = 0
    and (v_stt not in (1, 2) or r.orderstt = v_stt - 1)
    and (v_beg is null or r.orderdate >= v_beg)
    and (v_end is null or r.orderdate < v_end + interval 1 day)
    and (v_search = '' or r.ordercode like concat('%', v_search, '%') or r.remark like concat('%', v_search, '%')
         or exists (select 1 from returned_detail rd
                    join order_head h on h.orderid = rd.ogorderid
                    left join ptype p on p.ptypeid = rd.ptypeid
                    where rd.orderid = r.orderid
                      and (h.billnumber like concat('%', v_search, '%') or p.goodscode like concat('%', v_search, '%')
                           or p.goodsname like concat('%', v_search, '%'))));

  set sumindex = (select count(*) from tmp_returnlist);

  select t.rn as rowno, concat(r.orderid, '') as orderid, r.ordercode, r.orderdate, r.orderstt,
         case when r.orderstt = 0 then '未处理' else '已处理' end as orderstttext,
         concat(r.ogorderid, '') as ogorderid, ifnull(h.billnumber, '') as billnumber,
         r.qty, r.total, r.remark
  from tmp_returnlist t
  join returned_head r on r.orderid = t.orderid
  left join order_head h on h.orderid = r.ogorderid
  where t.rn between v_start and v_end_idx
  order by t.rn;

  drop temporary table if exists tmp_returnlist;
end$$

-- The head of one return order of the user.
drop procedure if exists pB2B_ReturnedOrder_GetOrder$$
create procedure pB2B_ReturnedOrder_GetOrder(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id int default case when trim(ifnull(orderid, '')) regexp '^[0-9]+$' then cast(trim(orderid) as unsigned) else 0 end;

  set errorcode = 0, errmessage = '';
  if not exists (select 1 from returned_head r where r.orderid = v_id and r.btypeid = ifnull(userid, '') and r.deleted = 0) then
    set errorcode = -1, errmessage = '退货单不存在！';
  end if;

  select concat(r.orderid, '') as orderid, r.ordercode, r.orderdate, r.orderstt,
         case when r.orderstt = 0 then '未处理' else '已处理' end as orderstttext,
         concat(r.ogorderid, '') as ogorderid, ifnull(h.billnumber, '') as billnumber,
         r.remark, r.qty, r.total
  from returned_head r
  left join order_head h on h.orderid = r.ogorderid
  where r.orderid = v_id and r.btypeid = ifnull(userid, '') and r.deleted = 0;
end$$

-- The lines of one return order of the user, with the qty that could be returned on each line
-- when editing (delivered less returned, plus this line's own qty).
drop procedure if exists pB2B_ReturnedOrder_GetDetail$$
create procedure pB2B_ReturnedOrder_GetDetail(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id int default case when trim(ifnull(orderid, '')) regexp '^[0-9]+$' then cast(trim(orderid) as unsigned) else 0 end;

  set errorcode = 0, errmessage = '';
  if not exists (select 1 from returned_head r where r.orderid = v_id and r.btypeid = ifnull(userid, '') and r.deleted = 0) then
    set errorcode = -1, errmessage = '退货单不存在！';
  end if;

  select rd.id, concat(rd.ogorderid, '') as ogorderid, ifnull(h.billnumber, '') as billnumber,
         rd.ptypeid, p.goodscode, p.goodsname, rd.colorid, c.colorname, rd.sizeid, s.sizename,
         rd.price, rd.qty, rd.total, ifnull(d.deliveryqty, 0) as deliveryqty,
         ifnull(d.deliveryqty - d.returnqty, 0) + rd.qty as canreturnqty
  from returned_head r
  join returned_detail rd on rd.orderid = r.orderid
  left join order_head h on h.orderid = rd.ogorderid
  left join order_detail d on d.orderid = rd.ogorderid and d.ptypeid = rd.ptypeid
                          and d.colorid = rd.colorid and d.sizeid = rd.sizeid
  left join ptype p on p.ptypeid = rd.ptypeid
  left join color c on c.colorid = rd.colorid
  left join size s on s.sizeid = rd.sizeid
  where r.orderid = v_id and r.btypeid = ifnull(userid, '') and r.deleted = 0
  order by rd.id;
end$$

-- Voids (deletes) an unprocessed return order of the user and gives its qty back to the orders.
drop procedure if exists pB2B_ReturnedOrder_Delete$$
create procedure pB2B_ReturnedOrder_Delete(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
main: begin
  declare v_id int default case when trim(ifnull(orderid, '')) regexp '^[0-9]+$' then cast(trim(orderid) as unsigned) else 0 end;
  declare v_stt int default null;

  set errorcode = 0, errmessage = '';
  if v_id = 0 then
    set errorcode = -1, errmessage = '请选择要删除的退货单！';
    leave main;
  end if;
  set v_stt = (select r.orderstt from returned_head r
               where r.orderid = v_id and r.btypeid = ifnull(userid, '') and r.deleted = 0);
  if v_stt is null then
    set errorcode = -1, errmessage = '退货单不存在！';
    leave main;
  elseif v_stt <> 0 then
    set errorcode = -2, errmessage = '退货单已处理，不能删除！';
    leave main;
  end if;

  update order_detail d
  join (select rd.ogorderid, rd.ptypeid, rd.colorid, rd.sizeid, sum(rd.qty) as qty
        from returned_detail rd where rd.orderid = v_id
        group by rd.ogorderid, rd.ptypeid, rd.colorid, rd.sizeid) o
    on o.ogorderid = d.orderid and o.ptypeid = d.ptypeid and o.colorid = d.colorid and o.sizeid = d.sizeid
  set d.returnqty = greatest(d.returnqty - o.qty, 0);
  update returned_head r set r.deleted = 1 where r.orderid = v_id;
end$$

-- The summary above the return list: count, qty and amount of the user's return orders, and how
-- many of them are not yet processed.
drop procedure if exists pB2B_ReturnedOrder_Total$$
create procedure pB2B_ReturnedOrder_Total(
  in userid varchar(50))
begin
  select count(*) as returncount, ifnull(sum(r.qty), 0) as returnqty, ifnull(sum(r.total), 0) as returntotal,
         ifnull(sum(r.orderstt = 0), 0) as untreatedcount
  from returned_head r
  where r.btypeid = ifnull(userid, '') and r.deleted = 0;
end$$

-- Order statistics of the year (DateType 1: a row per month 1-12), the month (2: a row per day)
-- or the day (3: a row per hour 0-23) that contains @DateTime: ordercount, qty and total of the
-- user's orders.
drop procedure if exists pB2B_Report_Order$$
create procedure pB2B_Report_Order(
  in userid varchar(50),
  in `DateTime` varchar(50),
  in DateType int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_date date default fB2B_TextToDate(`DateTime`);
  declare v_type int default ifnull(DateType, 0);
  declare v_from datetime default null;
  declare v_to datetime default null;
  declare v_n int default 0;

  set errorcode = 0, errmessage = '';
  if v_date is null then
    set errorcode = -1, errmessage = '请选择统计日期！';
  elseif v_type not in (1, 2, 3) then
    set errorcode = -1, errmessage = '统计类型错误！';
  elseif v_type = 1 then
    set v_from = makedate(year(v_date), 1), v_to = v_from + interval 1 year, v_n = 12;
  elseif v_type = 2 then
    set v_from = v_date - interval (day(v_date) - 1) day, v_to = v_from + interval 1 month, v_n = day(last_day(v_date));
  else
    set v_from = v_date, v_to = v_from + interval 1 day, v_n = 24;
  end if;

  with recursive k (period) as (
    select case when v_type = 3 then 0 else 1 end from dual where v_n > 0
    union all
    select k.period + 1 from k where k.period + 1 < v_n + case when v_type = 3 then 0 else 1 end
  )
  select k.period,
         case v_type when 1 then concat(year(v_from), '-', lpad(k.period, 2, '0'))
                     when 2 then concat(date_format(v_from, '%Y-%m-'), lpad(k.period, 2, '0'))
                     else concat(lpad(k.period, 2, '0'), ':00') end as periodname,
         count(h.orderid) as ordercount, ifnull(sum(h.qty), 0) as qty, ifnull(sum(h.total), 0) as total
  from k
  left join order_head h
    on h.btypeid = ifnull(userid, '') and h.deleted = 0
   and h.ordertime >= v_from and h.ordertime < v_to
   and k.period = case v_type when 1 then month(h.ordertime) when 2 then day(h.ordertime) else hour(h.ordertime) end
  group by k.period
  order by k.period;
end$$

-- 订单货款统计: each order of the user in the date range with its total, the amount paid on it by
-- paid pay orders (payorder.paystt 1), the amount returned from it and what is left unpaid
-- (total - paid).
drop procedure if exists pB2B_Report_PayOrderDetail$$
create procedure pB2B_Report_PayOrderDetail(
  in userid varchar(50),
  in BeginDateTime varchar(50),
  in EndDateTime varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_beg date default fB2B_TextToDate(BeginDateTime);
  declare v_end date default fB2B_TextToDate(EndDateTime);

  set errorcode = 0, errmessage = '';

  select concat(h.orderid, '') as orderid, h.billnumber, h.ordertime, h.orderstt, h.qty, h.total,
         ifnull(pd.paytotal, 0) as paytotal, ifnull(rt.returntotal, 0) as returntotal,
         h.total - ifnull(pd.paytotal, 0) as unpaytotal
  from order_head h
  left join (select d.ogorderid, sum(d.paytotal) as paytotal
             from payorder_detail d join payorder p on p.orderid = d.orderid
             where p.btypeid = v_user and p.paystt = 1 and p.deleted = 0
             group by d.ogorderid) pd on pd.ogorderid = h.orderid
  left join (select rd.ogorderid, sum(rd.total) as returntotal
             from returned_detail rd join returned_head r on r.orderid = rd.orderid
             where r.btypeid = v_user and r.deleted = 0
             group by rd.ogorderid) rt on rt.ogorderid = h.orderid
  where h.btypeid = v_user and h.deleted = 0
    and h.ordertime >= v_beg and h.ordertime < v_end + interval 1 day
  order by h.ordertime, h.orderid;
end$$

-- 资金统计 in the date range, one row: ordertotal of the orders, paytotal of the paid pay orders
-- (paydate in the range, advance payments included), unpaytotal left on those orders (as in
-- pB2B_Report_PayOrderDetail), returntotal of the return orders, and the dealer's balance now.
drop procedure if exists pB2B_Report_PayOrder$$
create procedure pB2B_Report_PayOrder(
  in userid varchar(50),
  in BeginDateTime varchar(50),
  in EndDateTime varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_beg date default fB2B_TextToDate(BeginDateTime);
  declare v_end date default fB2B_TextToDate(EndDateTime);

  set errorcode = 0, errmessage = '';

  select o.ordercount, o.ordertotal,
         ifnull((select sum(p.paytotal) from payorder p
                 where p.btypeid = v_user and p.paystt = 1 and p.deleted = 0
                   and p.paydate >= v_beg and p.paydate < v_end + interval 1 day), 0) as paytotal,
         o.ordertotal - o.orderpaid as unpaytotal,
         ifnull((select sum(r.total) from returned_head r
                 where r.btypeid = v_user and r.deleted = 0
                   and r.orderdate >= v_beg and r.orderdate < v_end + interval 1 day), 0) as returntotal,
         ifnull((select b.balance from Btype b where b.btypeid = v_user), 0) as balance
  from (select count(h.orderid) as ordercount, ifnull(sum(h.total), 0) as ordertotal,
               ifnull(sum((select sum(d.paytotal) from payorder_detail d join payorder p on p.orderid = d.orderid
                           where d.ogorderid = h.orderid and p.paystt = 1 and p.deleted = 0)), 0) as orderpaid
        from order_head h
        where h.btypeid = v_user and h.deleted = 0
          and h.ordertime >= v_beg and h.ordertime < v_end + interval 1 day) o;
end$$

-- Returns of the user in the date range, a row per day (orderdate 'yyyy-MM-dd'): ordercount,
-- qty and total; sumqty and sumtotal over the range.
drop procedure if exists pB2B_Report_ReturnedOrder$$
create procedure pB2B_Report_ReturnedOrder(
  in userid varchar(50),
  in BeginDateTime varchar(50),
  in EndDateTime varchar(50),
  out sumtotal decimal(18,4),
  out sumqty decimal(18,4),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_beg date default fB2B_TextToDate(BeginDateTime);
  declare v_end date default fB2B_TextToDate(EndDateTime);

  set errorcode = 0, errmessage = '';
  select ifnull(sum(r.total), 0), ifnull(sum(r.qty), 0) into sumtotal, sumqty
  from returned_head r
  where r.btypeid = v_user and r.deleted = 0
    and r.orderdate >= v_beg and r.orderdate < v_end + interval 1 day;

  select date_format(r.orderdate, '%Y-%m-%d') as orderdate, count(*) as ordercount,
         sum(r.qty) as qty, sum(r.total) as total
  from returned_head r
  where r.btypeid = v_user and r.deleted = 0
    and r.orderdate >= v_beg and r.orderdate < v_end + interval 1 day
  group by date_format(r.orderdate, '%Y-%m-%d')
  order by 1;
end$$

-- The returned lines of the user on one day, paged; sumindex = lines, sumqty and sumtotal of the day.
drop procedure if exists pB2B_Report_ReturnedOrderDay$$
create procedure pB2B_Report_ReturnedOrderDay(
  in `datetime` varchar(50),
  in userid varchar(50),
  in startindex int,
  in endindex int,
  out sumtotal decimal(18,4),
  out sumqty decimal(18,4),
  out sumindex int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_day date default fB2B_TextToDate(`datetime`);
  declare v_start int default greatest(ifnull(startindex, 1), 1);
  declare v_end_idx int default ifnull(endindex, 20);

  set errorcode = 0, errmessage = '';

  drop temporary table if exists tmp_returnday;
  create temporary table tmp_returnday (
    id int not null primary key,
    rn int not null
  );
  insert into tmp_returnday (id, rn)
  select rd.id, row_number() over (order by r.orderdate, r.orderid, rd.id)
  from returned_head r
  join returned_detail rd on rd.orderid = r.orderid
  where r.btypeid = v_user and r.deleted = 0
    and r.orderdate >= v_day and r.orderdate < v_day + interval 1 day;

  select count(*), ifnull(sum(rd.qty), 0), ifnull(sum(rd.total), 0) into sumindex, sumqty, sumtotal
  from tmp_returnday t join returned_detail rd on rd.id = t.id;

  select t.rn as rowno, concat(r.orderid, '') as orderid, r.ordercode, r.orderdate, r.orderstt,
         concat(rd.ogorderid, '') as ogorderid, ifnull(h.billnumber, '') as billnumber,
         rd.ptypeid, p.goodscode, p.goodsname, rd.colorid, c.colorname, rd.sizeid, s.sizename,
         rd.qty, rd.price, rd.total
  from tmp_returnday t
  join returned_detail rd on rd.id = t.id
  join returned_head r on r.orderid = rd.orderid
  left join order_head h on h.orderid = rd.ogorderid
  left join ptype p on p.ptypeid = rd.ptypeid
  left join color c on c.colorid = rd.colorid
  left join size s on s.sizeid = rd.sizeid
  where t.rn between v_start and v_end_idx
  order by t.rn;

  drop temporary table if exists tmp_returnday;
end$$

-- 订单货品统计: the goods of the user's orders in the date range, reporttype 0 = a row per goods,
-- 1 = a row per goods, colour and size: qty, total, deliveryqty, returnqty.
drop procedure if exists pB2B_Report_OrderGoods$$
create procedure pB2B_Report_OrderGoods(
  in userid varchar(50),
  in reporttype int,
  in BeginDateTime varchar(50),
  in EndDateTime varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_user varchar(50) default ifnull(userid, '');
  declare v_type int default ifnull(reporttype, 0);
  declare v_beg date default fB2B_TextToDate(BeginDateTime);
  declare v_end date default fB2B_TextToDate(EndDateTime);

  set errorcode = 0, errmessage = '';
  if v_type not in (0, 1) then
    set errorcode = -1, errmessage = '统计类型错误！';
  end if;

  select d.ptypeid, p.goodscode, p.goodsname,
         case when v_type = 1 then d.colorid else '' end as colorid,
         case when v_type = 1 then c.colorname else '' end as colorname,
         case when v_type = 1 then d.sizeid else '' end as sizeid,
         case when v_type = 1 then s.sizename else '' end as sizename,
         sum(d.qty) as qty, sum(d.total) as total, sum(d.deliveryqty) as deliveryqty, sum(d.returnqty) as returnqty
  from order_head h
  join order_detail d on d.orderid = h.orderid
  left join ptype p on p.ptypeid = d.ptypeid
  left join color c on c.colorid = d.colorid
  left join size s on s.sizeid = d.sizeid
  where h.btypeid = v_user and h.deleted = 0 and v_type in (0, 1)
    and h.ordertime >= v_beg and h.ordertime < v_end + interval 1 day
  group by d.ptypeid, p.goodscode, p.goodsname,
           case when v_type = 1 then d.colorid else '' end, case when v_type = 1 then c.colorname else '' end,
           case when v_type = 1 then d.sizeid else '' end, case when v_type = 1 then s.sizename else '' end,
           case when v_type = 1 then c.sortno else 0 end, case when v_type = 1 then s.sortno else 0 end
  order by p.goodscode, case when v_type = 1 then c.sortno else 0 end, case when v_type = 1 then s.sortno else 0 end;
end$$

DELIMITER ;
