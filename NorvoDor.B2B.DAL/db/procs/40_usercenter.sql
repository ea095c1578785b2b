-- Procedures of the user center (UserCenterData) and the news editor (EditorController) (MariaDB).
-- Conventions as in 10_base.sql: OUT errorcode/errmessage are always set (0/'' on success, <0 and
-- a Chinese message on error); no transaction statements; columns are qualified with table
-- aliases because parameter names shadow columns.

DELIMITER $$

-- The dealer's receiving addresses with the area names, the default first.
drop procedure if exists pB2B_Recv_GetDataList$$
create procedure pB2B_Recv_GetDataList(
  in userid varchar(50))
begin
  select r.recvid, r.proid, ifnull(pa.areaname, '') as proname,
         r.cityid, ifnull(ca.areaname, '') as cityname,
         r.countyid, ifnull(ta.areaname, '') as countyname,
         r.recaddr, r.recname, r.rectel, r.isdefault
  from recv r
  left join area pa on pa.areaid = r.proid
  left join area ca on ca.areaid = r.cityid
  left join area ta on ta.areaid = r.countyid
  where r.btypeid = userid
  order by r.isdefault desc, r.recvid;
end$$

-- Adds (recvid 0) or changes one receiving address of the dealer; gives back its recvid.
-- isdefault = 1 makes it the only default.
drop procedure if exists pB2B_Recv_AddOrMod$$
create procedure pB2B_Recv_AddOrMod(
  inout recvid int,
  in userid varchar(50),
  in proid varchar(50),
  in cityid varchar(50),
  in countyid varchar(50),
  in recaddr varchar(500),
  in recname varchar(50),
  in rectel varchar(50),
  in isdefault int,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id int default ifnull(recvid, 0);

  set errorcode = 0, errmessage = '';

  if ifnull(userid, '') = '' then
    set errorcode = -1, errmessage = '用户登录信息已失效，请重新登录！';
  elseif trim(ifnull(recname, '')) = '' or trim(ifnull(rectel, '')) = '' or trim(ifnull(recaddr, '')) = '' then
    set errorcode = -1, errmessage = '请填写收货人、电话和地址！';
  elseif v_id > 0 and not exists (select 1 from recv r where r.recvid = v_id and r.btypeid = userid) then
    set errorcode = -1, errmessage = '收货地址不存在！';
  else
    if ifnull(isdefault, 0) = 1 then
      update recv r set r.isdefault = 0 where r.btypeid = userid and r.recvid <> v_id;
    end if;
    if v_id > 0 then
      update recv r
         set r.proid = ifnull(proid, ''), r.cityid = ifnull(cityid, ''), r.countyid = ifnull(countyid, ''),
             r.recaddr = recaddr, r.recname = recname, r.rectel = rectel,
             r.isdefault = case when ifnull(isdefault, 0) = 1 then 1 else 0 end
       where r.recvid = v_id and r.btypeid = userid;
    else
      insert into recv (btypeid, proid, cityid, countyid, recaddr, recname, rectel, isdefault)
      values (userid, ifnull(proid, ''), ifnull(cityid, ''), ifnull(countyid, ''), recaddr, recname, rectel,
              case when ifnull(isdefault, 0) = 1 then 1 else 0 end);
      set v_id = last_insert_id();
    end if;
    set recvid = v_id;
  end if;
end$$

-- Makes one address of the dealer the only default.
drop procedure if exists pB2B_Recv_SetDefault$$
create procedure pB2B_Recv_SetDefault(
  in userid varchar(50),
  in recvid int,
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from recv r where r.recvid = recvid and r.btypeid = userid) then
    set errorcode = -1, errmessage = '收货地址不存在！';
  else
    update recv r
       set r.isdefault = case when r.recvid = recvid then 1 else 0 end
     where r.btypeid = userid;
  end if;
end$$

-- Deletes one address of the dealer.
drop procedure if exists pB2B_Recv_Delete$$
create procedure pB2B_Recv_Delete(
  in userid varchar(50),
  in recvid int,
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from recv r where r.recvid = recvid and r.btypeid = userid) then
    set errorcode = -1, errmessage = '收货地址不存在！';
  else
    delete r from recv r where r.recvid = recvid and r.btypeid = userid;
  end if;
end$$

-- The child areas of parid: provinces under '0', cities under a province, counties under a city.
drop procedure if exists pB2B_Area_GetData$$
create procedure pB2B_Area_GetData(
  in parid varchar(50))
begin
  select a.areaid, a.areaname, a.parid
  from area a
  where a.parid = ifnull(parid, '')
  order by a.sortno, a.areaid;
end$$

-- The dealer's receiver name, address and phone.
drop procedure if exists pB2B_WLDW_UpdateRecInfo$$
create procedure pB2B_WLDW_UpdateRecInfo(
  in userid varchar(50),
  in recname varchar(50),
  in recaddress varchar(500),
  in rectel varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户不存在！';
  else
    update Btype b
       set b.recname = ifnull(recname, ''), b.recaddress = ifnull(recaddress, ''), b.rectel = ifnull(rectel, '')
     where b.btypeid = userid;
  end if;
end$$

-- Changes the password when the old one matches (both as UPPER-case hex MD5).
drop procedure if exists pB2B_WLDW_UpdatePwd$$
create procedure pB2B_WLDW_UpdatePwd(
  in userid varchar(50),
  in oldpwd varchar(50),
  in newpwd varchar(50),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户不存在！';
  elseif not exists (select 1 from Btype b where b.btypeid = userid
                       and upper(b.userpwd) = upper(ifnull(oldpwd, ''))) then
    set errorcode = -2, errmessage = '原密码错误！';
  elseif trim(ifnull(newpwd, '')) = '' then
    set errorcode = -3, errmessage = '请输入新密码！';
  else
    update Btype b set b.userpwd = upper(newpwd) where b.btypeid = userid;
  end if;
end$$

-- The dealer's head picture (a file name under UpLoadImg/HeadImg).
drop procedure if exists pB2B_WLDW_UpdateHeadImg$$
create procedure pB2B_WLDW_UpdateHeadImg(
  in userid varchar(50),
  in headimg varchar(200),
  out errorcode int,
  out errmessage varchar(200))
begin
  set errorcode = 0, errmessage = '';

  if not exists (select 1 from Btype b where b.btypeid = userid and b.Deleted = 0) then
    set errorcode = -1, errmessage = '用户不存在！';
  else
    update Btype b set b.headimg = ifnull(headimg, '') where b.btypeid = userid;
  end if;
end$$

-- One news item (no row when newsid is empty or unknown).
drop procedure if exists pB2B_News_GetContent$$
create procedure pB2B_News_GetContent(
  in userid varchar(50),
  in newsid varchar(50))
begin
  select n.newsid, n.title, n.content, n.author, n.createtime, n.updatetime
  from news n
  where trim(ifnull(newsid, '')) regexp '^[0-9]+$'
    and n.newsid = cast(trim(newsid) as unsigned);
end$$

-- Adds (empty newsid) or changes one news item.
drop procedure if exists pB2B_News_AddOrMod$$
create procedure pB2B_News_AddOrMod(
  in newsid varchar(50),
  in author varchar(50),
  in title varchar(200),
  in content mediumtext,
  out errorcode int,
  out errmessage varchar(200))
begin
  declare v_id varchar(50) default trim(ifnull(newsid, ''));

  set errorcode = 0, errmessage = '';

  if trim(ifnull(title, '')) = '' then
    set errorcode = -1, errmessage = '请输入标题！';
  elseif v_id = '' then
    insert into news (title, content, author, createtime)
    values (trim(title), content, ifnull(author, ''), now());
  elseif not (v_id regexp '^[0-9]+$')
         or not exists (select 1 from news n where n.newsid = cast(v_id as unsigned)) then
    set errorcode = -2, errmessage = '资讯不存在！';
  else
    update news n
       set n.title = trim(title), n.content = content, n.author = ifnull(author, ''), n.updatetime = now()
     where n.newsid = cast(v_id as unsigned);
  end if;
end$$

DELIMITER ;
