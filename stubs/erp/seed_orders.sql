-- Stand-in for orders the dealer test01 placed before (loaded after seed.sql), so that the order
-- pages show something on a fresh start: one being processed, one shipped by the ERP (its delivered
-- quantities filled in) and one completed. Prices are the dealer's prices (discount 1).

set names utf8mb4;

insert into order_head (billnumber, vchcode, btypeid, ordertime, orderstt, deliverytype, recid, recname,
                        recaddress, rectel, remark, qty, total, paytotal, deliverytime, finishtime) values
('DD202503150001', 'SEED00000000000001', '1001', '2025-03-15 10:20:00', 4, 1, 0, '张伟',
 '广东省广州市天河区天河路385号', '13800138001', '春季补货', 10, 490, 0, '2025-03-17 09:00:00', '2025-03-20 15:30:00'),
('DD202504020001', 'SEED00000000000002', '1001', '2025-04-02 14:05:00', 3, 1, 0, '张伟',
 '广东省广州市天河区天河路385号', '13800138001', '', 6, 774, 0, '2025-04-04 11:00:00', null),
('DD202505060001', 'SEED00000000000003', '1001', '2025-05-06 09:45:00', 2, 2, 0, '张伟',
 '广东省广州市天河区天河路385号', '13800138001', '门店自提', 4, 376, 0, null, null);

insert into order_detail (orderid, rowno, ptypeid, colorid, sizeid, qty, price, total, deliveryqty)
select h.orderid, x.rowno, x.ptypeid, x.colorid, x.sizeid, x.qty, x.price, x.qty * x.price,
       case when h.orderstt >= 3 then x.qty else 0 end
from order_head h
join (select 'SEED00000000000001' vchcode, 1 rowno, 'P001' ptypeid, 'C01' colorid, 'S02' sizeid, 4 qty, 39 price
      union all select 'SEED00000000000001', 2, 'P001', 'C02', 'S03', 4, 39
      union all select 'SEED00000000000001', 3, 'P003', 'C01', 'S03', 2, 89
      union all select 'SEED00000000000002', 1, 'P007', 'C05', 'S02', 3, 129
      union all select 'SEED00000000000002', 2, 'P007', 'C01', 'S03', 3, 129
      union all select 'SEED00000000000003', 1, 'P011', 'C03', 'S02', 2, 119
      union all select 'SEED00000000000003', 2, 'P004', 'C06', 'S03', 2, 69) x on x.vchcode = h.vchcode;
