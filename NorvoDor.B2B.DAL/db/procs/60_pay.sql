-- Procedures of the payment pages (PayData, OrderData.GetOrderPayInfo) (MariaDB).
-- Conventions as in 10_base.sql: OUT errorcode/errmessage always set, paging 1-based inclusive,
-- no transaction statements (pB2B_PayOrder_Save runs inside the caller's transaction).
-- A pay order (payorder) covers orders (payorder_detail) or, for an advance payment (paytype 2),
-- none. The amounts it covers are added to order_head.paytotal when it is saved, so an order
-- cannot be paid twice, and taken back when a pending pay order is deleted. paystt 0 = pending
-- (a bank transfer waits for the ERP; an online payment waits for the gateway), 1 = paid:
-- pB2B_PaySucceed sets it once (return, notify and query may all report the same payment) and
-- adds an advance payment to the dealer's balance. userid '0' = any dealer (gateway callbacks).

DELIMITER $$

-- The seller's bank accounts for transfers.
drop procedure if exists pB2B_PayOrder_GetAccount$$
create procedure pB2B_PayOrder_GetAccount(
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  select a.accountid, a.accountname, a.bankname, a.bankno
  from account a
  order by a.sortno, a.accountid;
end$$

-- One of the dealer's orders as the pay page shows it (unpaytotal = what is still open).
drop procedure if exists pB2B_PayOrder_GetPayBuOrderID$$
create procedure pB2B_PayOrder_GetPayBuOrderID(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if not exists (select 1 from order_head h where h.orderid = orderid and h.btypeid = userid and h.deleted = 0) then
    set errorcode = -1, errmessage = '订单不存在！';
  end if;
  select h.orderid, h.billnumber, h.ordertime, h.orderstt, h.qty, h.total, h.paytotal,
         h.total - h.paytotal as unpaytotal
  from order_head h
  where h.orderid = orderid and h.btypeid = userid and h.deleted = 0;
end$$

-- The dealer's orders not yet fully covered by pay orders, newest first.
drop procedure if exists pB2B_PayOrder_GetCanPayOrderList$$
create procedure pB2B_PayOrder_GetCanPayOrderList(
  in begtime varchar(30),
  in endtime varchar(30),
  in userid varchar(50),
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  out sumindex int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_count int default greatest(ifnull(endindex, 20) - greatest(ifnull(startindex, 1), 1) + 1, 0);
  declare v_offset int default greatest(ifnull(startindex, 1), 1) - 1;
  declare v_search varchar(200) default trim(ifnull(searchtext, ''));

  set errorcode = 0, errmessage = '';
  set sumindex = (select count(*) from order_head h
                  where h.btypeid = userid and h.deleted = 0 and h.total > h.paytotal
                    and (ifnull(begtime, '') = '' or h.ordertime >= date(begtime))
                    and (ifnull(endtime, '') = '' or h.ordertime < date(endtime) + interval 1 day)
                    and (v_search = '' or h.billnumber like concat('%', v_search, '%')));

  select h.orderid, h.billnumber, h.ordertime, h.orderstt, h.qty, h.total, h.paytotal,
         h.total - h.paytotal as unpaytotal
  from order_head h
  where h.btypeid = userid and h.deleted = 0 and h.total > h.paytotal
    and (ifnull(begtime, '') = '' or h.ordertime >= date(begtime))
    and (ifnull(endtime, '') = '' or h.ordertime < date(endtime) + interval 1 day)
    and (v_search = '' or h.billnumber like concat('%', v_search, '%'))
  order by h.ordertime desc, h.orderid desc
  limit v_count offset v_offset;
end$$

-- Saves a pay order. For paytype 1 the covered orders are the rows staged under `key`
-- ("orderid,billnumber,total,amount" each); they are checked against the dealer's open amounts,
-- linked and deleted. ordercode = FK + yyyyMMdd + the day's 6-digit number.
drop procedure if exists pB2B_PayOrder_Save$$
create procedure pB2B_PayOrder_Save(
  in userid varchar(50),
  in paytype int,
  in paymode int,
  in `key` varchar(50),
  in paydate datetime,
  in paytotal decimal(18,4),
  in accountid varchar(50),
  in ImgSrc varchar(500),
  in Img varchar(200),
  in `explain` varchar(500),
  out errorcode int,
  out errmessage varchar(200),
  out orderid int)
proc: begin
  declare v_seq int;
  declare v_sum decimal(18,4);

  set errorcode = 0, errmessage = '', orderid = 0;

  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户不存在！';
    leave proc;
  end if;
  if ifnull(paytotal, 0) <= 0 then
    set errorcode = -2, errmessage = '付款金额必须大于0！';
    leave proc;
  end if;

  if paytype = 1 then
    drop temporary table if exists tmp_pay_lines;
    create temporary table tmp_pay_lines (ogorderid varchar(50), amount varchar(50));
    insert into tmp_pay_lines (ogorderid, amount)
    select trim(substring_index(f.data, ',', 1)),
           case when length(f.data) - length(replace(f.data, ',', '')) >= 3
                then trim(substring_index(substring_index(f.data, ',', 4), ',', -1)) end
    from fz_varchar8000 f
    where f.`key` = `key`;
    delete f from fz_varchar8000 f where f.`key` = `key`;

    if not exists (select 1 from tmp_pay_lines) then
      set errorcode = -3, errmessage = '请选择需要付款的订单！';
    elseif exists (select 1 from tmp_pay_lines t where t.amount is null or t.amount not regexp '^[0-9]+(\\.[0-9]+)?$'
                     or cast(t.amount as decimal(18,4)) <= 0) then
      set errorcode = -4, errmessage = '付款金额错误！';
    elseif exists (select 1 from tmp_pay_lines t
                   left join order_head h on h.orderid = t.ogorderid and h.btypeid = userid and h.deleted = 0
                   where h.orderid is null) then
      set errorcode = -5, errmessage = '订单不存在！';
    elseif exists (select 1 from (select t.ogorderid, sum(cast(t.amount as decimal(18,4))) as amount
                                  from tmp_pay_lines t group by t.ogorderid) s
                   join order_head h on h.orderid = s.ogorderid
                   where s.amount > h.total - h.paytotal) then
      set errorcode = -6, errmessage = '付款金额不能超过订单未付金额！';
    else
      set v_sum = (select sum(cast(t.amount as decimal(18,4))) from tmp_pay_lines t);
      if v_sum <> paytotal then
        set errorcode = -7, errmessage = '付款金额与订单付款合计不符！';
      end if;
    end if;
    if errorcode < 0 then
      drop temporary table if exists tmp_pay_lines;
      leave proc;
    end if;
  end if;

  -- the day's pay order number
  update TB_OrderType o
  set o.codemaxid = case when o.codeday = curdate() then o.codemaxid + 1 else 1 end,
      o.codeday = curdate()
  where o.typecode = 'FK';
  if row_count() = 0 then
    insert into TB_OrderType (typecode, codeday, codemaxid) values ('FK', curdate(), 1);
  end if;
  set v_seq = (select o.codemaxid from TB_OrderType o where o.typecode = 'FK');

  insert into payorder (ordercode, btypeid, paytype, paymode, paydate, paytotal, accountid, imgsrc, img, `explain`)
  values (concat('FK', date_format(curdate(), '%Y%m%d'), lpad(v_seq, 6, '0')), userid, ifnull(paytype, 0),
          ifnull(paymode, 1), ifnull(paydate, now()), paytotal, ifnull(accountid, ''), ifnull(ImgSrc, ''),
          ifnull(Img, ''), ifnull(`explain`, ''));
  set orderid = last_insert_id();

  if paytype = 1 then
    insert into payorder_detail (orderid, ogorderid, paytotal)
    select orderid, t.ogorderid, sum(cast(t.amount as decimal(18,4)))
    from tmp_pay_lines t
    group by t.ogorderid;
    update order_head h
    join (select d.ogorderid, d.paytotal from payorder_detail d where d.orderid = orderid) d on d.ogorderid = h.orderid
    set h.paytotal = h.paytotal + d.paytotal;
    drop temporary table if exists tmp_pay_lines;
  end if;
end$$

-- One page of the dealer's pay orders, newest first. orderstt -1 all, 0 pending, 1 paid.
drop procedure if exists pB2B_PayOrder_GetList$$
create procedure pB2B_PayOrder_GetList(
  in begtime varchar(30),
  in endtime varchar(30),
  in userid varchar(50),
  in orderstt int,
  in searchtext varchar(200),
  in startindex int,
  in endindex int,
  out sumindex int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_count int default greatest(ifnull(endindex, 20) - greatest(ifnull(startindex, 1), 1) + 1, 0);
  declare v_offset int default greatest(ifnull(startindex, 1), 1) - 1;
  declare v_search varchar(200) default trim(ifnull(searchtext, ''));
  declare v_stt int default ifnull(orderstt, -1);

  set errorcode = 0, errmessage = '';
  set sumindex = (select count(*) from payorder p
                  where p.btypeid = userid and p.deleted = 0
                    and (v_stt = -1 or p.paystt = v_stt)
                    and (ifnull(begtime, '') = '' or p.paydate >= date(begtime))
                    and (ifnull(endtime, '') = '' or p.paydate < date(endtime) + interval 1 day)
                    and (v_search = '' or p.ordercode like concat('%', v_search, '%') or p.`explain` like concat('%', v_search, '%')));

  select p.orderid, p.ordercode, p.paydate, p.paytype, p.paymode, p.paytotal, p.paystt, p.paytime,
         p.accountid, ifnull(a.accountname, '') as accountname, p.`explain`
  from payorder p
  left join account a on a.accountid = p.accountid
  where p.btypeid = userid and p.deleted = 0
    and (v_stt = -1 or p.paystt = v_stt)
    and (ifnull(begtime, '') = '' or p.paydate >= date(begtime))
    and (ifnull(endtime, '') = '' or p.paydate < date(endtime) + interval 1 day)
    and (v_search = '' or p.ordercode like concat('%', v_search, '%') or p.`explain` like concat('%', v_search, '%'))
  order by p.paydate desc, p.orderid desc
  limit v_count offset v_offset;
end$$

-- One pay order (userid '0' = any dealer).
drop procedure if exists pB2B_PayOrder_GetOrder$$
create procedure pB2B_PayOrder_GetOrder(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if not exists (select 1 from payorder p where p.orderid = orderid and p.deleted = 0
                   and (userid = '0' or p.btypeid = userid)) then
    set errorcode = -1, errmessage = '付款单不存在！';
  end if;
  select p.orderid, p.ordercode, p.btypeid, p.paydate, p.paytype, p.paymode, p.paytotal, p.paystt, p.paytime,
         p.accountid, ifnull(a.accountname, '') as accountname, ifnull(a.bankname, '') as bankname,
         ifnull(a.bankno, '') as bankno, p.imgsrc, p.img, p.`explain`
  from payorder p
  left join account a on a.accountid = p.accountid
  where p.orderid = orderid and p.deleted = 0 and (userid = '0' or p.btypeid = userid);
end$$

-- The orders a pay order covers, with the amount applied to each.
drop procedure if exists pB2B_PayOrder_GetOrderDetail$$
create procedure pB2B_PayOrder_GetOrderDetail(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  select d.ogorderid, h.billnumber, h.ordertime, h.orderstt, h.total, d.paytotal
  from payorder p
  join payorder_detail d on d.orderid = p.orderid
  join order_head h on h.orderid = d.ogorderid
  where p.orderid = orderid and p.deleted = 0 and (userid = '0' or p.btypeid = userid)
  order by h.orderid;
end$$

-- Marks a pay order paid, once: a second report of the same payment changes nothing. An advance
-- payment (paytype 2) goes to the dealer's prepaid balance.
drop procedure if exists pB2B_PaySucceed$$
create procedure pB2B_PaySucceed(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';
  if not exists (select 1 from payorder p where p.orderid = orderid and p.deleted = 0
                   and (userid = '0' or p.btypeid = userid)) then
    set errorcode = -1, errmessage = '付款单不存在！';
  else
    update payorder p set p.paystt = 1, p.paytime = now()
    where p.orderid = orderid and p.deleted = 0 and p.paystt = 0;
    if row_count() > 0 then
      update Btype b
      join payorder p on p.btypeid = b.btypeid
      set b.balance = b.balance + p.paytotal
      where p.orderid = orderid and p.paytype = 2;
    end if;
  end if;
end$$

-- Deletes one of the dealer's pending pay orders and takes its amounts back from the orders.
drop procedure if exists pB2B_PayOrder_Delete$$
create procedure pB2B_PayOrder_Delete(
  in userid varchar(50),
  in orderid varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_stt int default null;
  set errorcode = 0, errmessage = '';
  set v_stt = (select p.paystt from payorder p where p.orderid = orderid and p.btypeid = userid and p.deleted = 0);
  if v_stt is null then
    set errorcode = -1, errmessage = '付款单不存在！';
  elseif v_stt <> 0 then
    set errorcode = -2, errmessage = '付款单已付款，不能删除！';
  else
    update order_head h
    join (select d.ogorderid, sum(d.paytotal) as paytotal from payorder_detail d
          where d.orderid = orderid group by d.ogorderid) d on d.ogorderid = h.orderid
    set h.paytotal = greatest(h.paytotal - d.paytotal, 0);
    update payorder p set p.deleted = 1 where p.orderid = orderid;
  end if;
end$$

-- Alipay settings: partner id, MD5 key, the account receipts post to.
drop procedure if exists pB2B_Pay_GetAliPay$$
create procedure pB2B_Pay_GetAliPay()
begin
  select c.ali_pid as pid, c.ali_shkey as shkey, c.ali_accountid as accountid
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- WeChat Pay settings: app id, merchant id, API key, app secret, the account receipts post to.
drop procedure if exists pB2B_Pay_GetWxPay$$
create procedure pB2B_Pay_GetWxPay()
begin
  select c.wx_appid as appid, c.wx_mchid as mchid, c.wx_key as `key`, c.wx_appsecret as appsecret,
         c.wx_accountid as accountid
  from b2b_config c
  order by c.id
  limit 1;
end$$

-- The dealer's account: prepaid balance, order total, what pay orders cover, what is open.
drop procedure if exists pB2B_Pay_PayInfo$$
create procedure pB2B_Pay_PayInfo(
  in userid varchar(50))
begin
  select b.btypeid, b.btypename, b.balance,
         ifnull(sum(h.total), 0) as ordertotal,
         ifnull(sum(h.paytotal), 0) as paytotal,
         ifnull(sum(h.total - h.paytotal), 0) as unpaytotal
  from Btype b
  left join order_head h on h.btypeid = b.btypeid and h.deleted = 0
  where b.btypeid = userid
  group by b.btypeid, b.btypename, b.balance;
end$$

DELIMITER ;
