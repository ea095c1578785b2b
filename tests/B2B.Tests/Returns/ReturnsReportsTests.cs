/*
 * Drives the returns and reports controllers as dealer test02, partly through faked controllers
 * and partly through the running site. ShippedOrder is the common setup. It logs test02 into a
 * fresh request and builds an order through the order data layer, then back-dates the order and
 * marks every line fully delivered in SQL, so its quantities become returnable. The return tests
 * save, list, open and delete returns against such an order and check the quantities still
 * returnable. The report test first clears the dealer's year, so its sums come only from its own
 * three orders, one payment and one return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using B2B.Tests.Web;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.OrderBase;
using NorvoDor.B2B.Web.Controllers;
using NorvoDor.Utils;
using Xunit;

namespace B2B.Tests.Returns
{
    /// <summary>Jobs 8 (returns) and 10 (reports), as dealer test02, on orders of its own dated in 2022 (returns) and 2023 (reports).</summary>
    [Collection("site")]
    public class ReturnsReportsTests
    {
        /// <summary>
        /// Shared through the "site" collection and used for real HTTP requests that render pages
        /// for a logged-in user.
        /// </summary>
        readonly SiteFixture site;
        public ReturnsReportsTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Reads a list under key and gives an empty list when the key is missing, so Select and
        /// Single never see null; D does the same with 0 for amounts.
        /// </summary>
        static IHashObjectList L(IHashObject h, string key) { return h.GetValue<IHashObjectList>(key, new HashObjectList()); }
        static decimal D(IHashObject h, string key) { return h.GetValue<decimal>(key, 0); }
        /// <summary>
        /// Each call builds a new controller over the current request, with the anonymous object as
        /// its posted form; the session set by LoginAs is what identifies the dealer.
        /// </summary>
        static ReturnGoodsController RG(object form = null) { return Fake.Controller<ReturnGoodsController>(form); }
        static ReportController RP(object form) { return Fake.Controller<ReportController>(form); }

        /// <summary>An order of test02 ("ptypeid,colorid,sizeid,qty;…") made by OrderData.CarToOrder as OrderBusiness.SubmitOrder
        /// runs it behind the registration check, then dated at time and shipped in full, as the ERP ships.</summary>
        static string ShippedOrder(string time, string goods)
        {
            // Starts a new request, so the order is made for test02 whatever the previous test
            // left in the session.
            TestEnv.LoginAs("test02");
            string id;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                db.BeginTransaction();
                // Goods items are ptypeid,colorid,sizeid,qty separated by semicolons; total goes
                // in as 0 and the amounts asserted later come from the data layer itself, such as
                // 39 per unit of P001.
                IHashObject made = OrderData.GetInstance().CarToOrder(new HashObject(new[] { "userid", "goodsstr", "total", "remark", "recid", "delivery" },
                    AppUtils.UserInfo.UserID, goods, 0m, "", "", EnumUtils.Delivery_Type.物流送货), db, false);
                // Committed before the checks, so the SQL run through TestEnv.Row on other
                // connections sees the new order.
                db.CommitTransaction();
                // returndata 0 is the success code across these APIs; -1 is a refusal.
                Assert.Equal(0, made.GetValue<int>("returndata"));
                id = made.GetValue<string>("orderid");
            }
            // Setting deliveryqty = qty is what makes the full ordered quantity returnable in
            // these tests, for example 3 of P001 in the first one.
            TestEnv.Row("update order_head set ordertime = @t, orderstt = 3 where orderid = @id; update order_detail set deliveryqty = qty where orderid = @id", "@t", time, "@id", id);
            return id;
        }

        [Fact]
        public void Return_PartOfAnOrder_ListOpenDelete()
        {
            string og = ShippedOrder("2022-01-10 10:00", "P001,C01,S02,3;P002,C01,S02,1");
            string bill = TestEnv.Row("select billnumber from order_head where orderid = @id", "@id", og).GetValue<string>("billnumber");
            // Re-queried at each step, so it reads the returnable quantities as they stand now.
            Func<IHashObjectList> canReturn = () => L(Fake.Json(RG(new { orderid = og }).ReturnOrderCanReturnGoods_GetPageData()), "list");
            // Before any return, each line can go back in full: 3 of P001 and 1 of P002.
            Assert.Equal(new[] { 3m, 1m }, canReturn().Select(r => D(r, "canreturnqty")));

            // An empty orderid saves a new return; datastr items are
            // orderid,ptypeid,colorid,sizeid,qty, here 2 of the 3 units of P001.
            IHashObject saved = Fake.Json(RG(new { orderid = "", datastr = og + ",P001,C01,S02,2", remark = "质量问题" }).SaveReturnOrder());
            Assert.Equal(0, saved.GetValue<int>("returndata"));
            // 3 − 2 = 1 left for P001, and P002 is untouched.
            Assert.Equal(new[] { 1m, 1m }, canReturn().Select(r => D(r, "canreturnqty")));

            // Searching by the source order's bill number finds the return made from it.
            IHashObjectList list = L(Fake.Json(RG(new { p = "1", searchtext = bill }).ReturnOrderList_GetPageData()), "list");
            IHashObject row = Assert.Single(list);
            // 2 units of P001 at 39 each give 78.
            Assert.Equal(78m, D(row, "total"));
            string id = row.GetValue<string>("orderid");
            // OrderEdit returns a view whose model is the return header, with its lines under
            // ogorderlist.
            IHashObject model = (IHashObject)((ViewResult)RG().OrderEdit(id)).Model;
            Assert.Equal(2m, D(model, "qty"));
            Assert.Equal("P001", Assert.Single(L(model, "ogorderlist")).GetValue<string>("ptypeid"));
            // The rendered page must also show the return's code, so the view is checked as well
            // as the model.
            Assert.Contains(row.GetValue<string>("ordercode"), site.Get("ReturnGoods/OrderEdit/" + id, "test02").Value);

            // Deleting the return gives the quantities back and removes it from the list.
            Assert.Equal(0, Fake.Json(RG(new { orderid = id }).ReturnGoods_Del()).GetValue<int>("returndata"));
            Assert.Equal(new[] { 3m, 1m }, canReturn().Select(r => D(r, "canreturnqty")));
            Assert.Empty(L(Fake.Json(RG(new { p = "1", searchtext = bill }).ReturnOrderList_GetPageData()), "list"));
        }

        [Theory]
        [InlineData("{0},P001,C01,S02,4", "超过可退数量")]
        [InlineData("{0},P003,C01,S02,1", "不在订单中")]
        [InlineData("", "请选择要退货的商品")]
        [InlineData(null, null)]
        public void SaveReturn_RefusesMoreThanDeliveredAndMissingGoods(string datastr, string message)
        {
            // An order of 3 P001 only; {0} in the case data is replaced with its id.
            string og = ShippedOrder("2022-01-11 10:00", "P001,C01,S02,3");
            // Cases: 4 is more than the 3 delivered, P003 is not on the order, an empty string
            // picks nothing, and null sends no field at all; the null case checks only the code,
            // not the message.
            IHashObject ret = Fake.Json(RG(new { orderid = "", datastr = datastr == null ? null : string.Format(datastr, og) }).SaveReturnOrder());
            Assert.Equal(-1, ret.GetValue<int>("returndata"));
            if (message != null) Assert.Contains(message, ret.GetValue<string>("returnmessage"));
            // No case may write any returned quantity onto the order lines.
            Assert.Equal(0m, D(TestEnv.Row("select sum(returnqty) as q from order_detail where orderid = @id", "@id", og), "q"));
        }

        [Fact]
        public void ReturnOrder_ErrorPaths_UnknownProcessedOrLostSession()
        {
            string og = ShippedOrder("2022-01-12 10:00", "P001,C01,S02,2");
            // orderid "0" is taken as a new return, like the empty string; the remark tags it so
            // the query below can find it.
            Assert.Equal(0, Fake.Json(RG(new { orderid = "0", datastr = og + ",P001,C01,S02,1", remark = "processed" }).SaveReturnOrder()).GetValue<int>("returndata"));
            // btypeid 1002 is test02's dealer row in the test data; max(orderid) picks the newest
            // return with that remark.
            string id = TestEnv.Row("select max(orderid) as id from returned_head where btypeid = '1002' and remark = 'processed'").GetValue<string>("id");
            // orderstt 1 marks the return as processed, after which it can be neither deleted nor
            // saved again.
            TestEnv.Row("update returned_head set orderstt = 1 where orderid = @id", "@id", id);

            // An unknown id throws instead of returning a result.
            Assert.Equal("退货单不存在！", Assert.Throws<Exception>(() => RG().OrderEdit("999999")).Message);
            Assert.Contains("已处理", Fake.Json(RG(new { orderid = id }).ReturnGoods_Del()).GetValue<string>("returnmessage"));
            Assert.Contains("已处理", Fake.Json(RG(new { orderid = id, datastr = og + ",P001,C01,S02,1" }).SaveReturnOrder()).GetValue<string>("returnmessage"));
            // Without an orderid the delete is refused before any lookup.
            Assert.Equal("请选择要删除的退货单！", Fake.Json(RG(new { p = "1" }).ReturnGoods_Del()).GetValue<string>("returnmessage"));
            // A fresh request has no session user, so the list call answers with the lost-login
            // message.
            TestEnv.NewContext();
            Assert.Equal("用户登录信息已失效，请重新登录！", Fake.Json(RG(new { p = "1" }).ReturnOrderList_GetPageData()).GetValue<string>("returnmessage"));
        }

        [Fact]
        public void Reports_SumOrdersPaymentsAndReturnsOfTwoDaysAndTwoMonths()
        {
            // Clears the dealer's payments and hides its orders and returns of that year, so the
            // sums below come only from what this test adds.
            TestEnv.Row("delete d from payorder_detail d join payorder p on p.orderid = d.orderid where p.btypeid = '1002' and year(p.paydate) = 2023; delete from payorder where btypeid = '1002' and year(paydate) = 2023;" +
                        "update order_head set deleted = 1 where btypeid = '1002' and year(ordertime) = 2023; update returned_head set deleted = 1 where btypeid = '1002' and year(orderdate) = 2023");
            // Derivation of the trailing totals: 2 + 1 units of P001 at 39 give 117, 2 of P002 at
            // 45 give 90, and 1 of P003 gives 89.
            string a = ShippedOrder("2023-03-05 10:00", "P001,C01,S02,2;P001,C02,S03,1");   // 117
            string b = ShippedOrder("2023-03-20 15:30", "P002,C01,S02,2");                   // 90
            ShippedOrder("2023-04-10 09:00", "P003,C01,S02,1");                              // 89
            // One payment of 50 for order a; last_insert_id() links the detail to the payment row
            // just inserted on the same connection.
            TestEnv.Row("insert into payorder (btypeid, paydate, paytotal, paystt) values ('1002', '2023-03-06', 50, 1); insert into payorder_detail (orderid, ogorderid, paytotal) values (last_insert_id(), @a, 50)", "@a", a);
            // One return across two orders: 1 P001 from a (39) and 2 P002 from b (90), so 129 in
            // all over 3 units.
            Assert.Equal(0, Fake.Json(RG(new { datastr = a + ",P001,C01,S02,1;" + b + ",P002,C01,S02,2", remark = "report" }).SaveReturnOrder()).GetValue<int>("returndata"));
            // Moves the return onto a day of its own, so the daily return report can be queried
            // for it.
            TestEnv.Row("update returned_head set orderdate = '2023-03-21 11:00' where btypeid = '1002' and remark = 'report' and deleted = 0");

            // Keeps only the non-zero periods of listdata, keyed by period, so empty months, days
            // or hours drop out.
            Func<IHashObject, Dictionary<int, decimal>> byPeriod = r => L(r, "listdata").Where(x => D(x, "total") != 0).ToDictionary(x => x.GetValue<int>("period"), x => D(x, "total"));
            // The year report groups by month: 117 + 90 = 207 in one month and 89 in the next.
            Assert.Equal(new Dictionary<int, decimal> { { 3, 207 }, { 4, 89 } }, byPeriod(Fake.Json(RP(new { datetime = "2023-03-05" }).GetOrderYearReport())));
            // The month report groups by day of the month.
            Assert.Equal(new Dictionary<int, decimal> { { 5, 117 }, { 20, 90 } }, byPeriod(Fake.Json(RP(new { datetime = "2023-03-05" }).GetOrderMonthReport())));
            // The day report groups by hour: 117 at hour 10 and nothing else on that day.
            Assert.Equal(new Dictionary<int, decimal> { { 10, 117 } }, byPeriod(Fake.Json(RP(new { datetime = "2023-03-05" }).GetOrderDayReport())));

            var range = new { startdate = "2023-03-01", enddate = "2023-04-30", reporttype = "1" };
            // reporttype 1 gives one row per order; order a is picked out by its id.
            IHashObject pay = L(Fake.Json(RP(range).GetPayOrderReport()), "listdata").First(x => x.GetValue<string>("orderid") == a);
            // Unpaid is 117 − 50 = 67; the 39 returned is reported separately and is not taken off
            // the unpaid amount.
            Assert.Equal(new[] { 117m, 50m, 39m, 67m }, new[] { "total", "paytotal", "returntotal", "unpaytotal" }.Select(k => D(pay, k)));
            IHashObject funds = Fake.Json(RP(range).GetPayMentReport()).GetValue<IHashObject>("data");
            // Over both months: 117 + 90 + 89 = 296 ordered, 296 − 50 = 246 unpaid, and 129
            // returned.
            Assert.Equal(new[] { 296m, 50m, 246m, 129m }, new[] { "ordertotal", "paytotal", "unpaytotal", "returntotal" }.Select(k => D(funds, k)));

            IHashObject ret = Fake.Json(RP(range).GetReturnOrderReport());
            // 39 + 90 = 129 over 1 + 2 = 3 units, in a single return dated on the day set above.
            Assert.Equal(new[] { 129m, 3m }, new[] { "sumtotal", "sumqty" }.Select(k => D(ret, k)));
            Assert.Equal("2023-03-21", Assert.Single(L(ret, "listdata")).GetValue<string>("orderdate"));
            IHashObject day = Fake.Json(RP(new { datetime = "2023-03-21", p = "1" }).GetDayReturnOrder());
            // The day list has one row per return line, 39 and 90, with the day's sum under page.
            Assert.Equal(new[] { 39m, 90m }, L(day, "list").Select(x => D(x, "total")));
            Assert.Equal(129m, D(day.GetValue<IHashObject>("page"), "sumtotal"));

            // Type 1 counts each ptypeid/colorid/sizeid line: two for P001, plus P002 and P003,
            // gives 4.
            Assert.Equal(4, L(Fake.Json(RP(range).GetOrderGoodsReport()), "listdata").Count);
            IHashObjectList goods = L(Fake.Json(RP(new { range.startdate, range.enddate, reporttype = "0" }).GetOrderGoodsReport()), "listdata");
            // Type 0 sums per ptypeid: P001 has 2 + 1 = 3 units for 117, and there are 3 goods in
            // all.
            Assert.Equal(new[] { 3m, 117m }, new[] { "qty", "total" }.Select(k => D(goods.First(x => x.GetValue<string>("ptypeid") == "P001"), k)));
            Assert.Equal(3, goods.Count);
            // Any other reporttype value is refused.
            Assert.Equal("统计类型错误！", Fake.Json(RP(new { range.startdate, range.enddate, reporttype = "5" }).GetOrderGoodsReport()).GetValue<string>("returnmessage"));
        }

        [Theory]
        [InlineData("ReturnGoods/OrderList", "ReturnGoods/ReturnOrderList_GetPageData")]
        [InlineData("ReturnGoods/OrderEdit", "ReturnGoods/SaveReturnOrder")]
        [InlineData("Report/OrderYearReport", "Report/GetOrderYearReport")]
        [InlineData("Report/OrderMonthReport", "Report/GetOrderMonthReport")]
        [InlineData("Report/OrderDayReport", "Report/GetOrderDayReport")]
        [InlineData("Report/PayOrderReport", "Report/GetPayOrderReport")]
        [InlineData("Report/ReturnOrderReport", "Report/GetDayReturnOrder")]
        [InlineData("Report/PayMentReport", "Report/GetPayMentReport")]
        [InlineData("Report/OrderGoodsReport", "Report/GetOrderGoodsReport")]
        public void Page_RendersAndPostsItsFormWithTheToken(string page, string action)
        {
            // Key holds the status code and Value holds the HTML of the page as rendered for
            // test02.
            var got = site.Get(page, "test02");
            Assert.Equal(HttpStatusCode.OK, got.Key);
            // The page's form must post to the action under test.
            Assert.Contains("action=\"/" + action + "\"", got.Value);
            using (HttpClient client = site.Client("test02"))
            {
                // PostForm posts with the antiforgery token taken from the page; a single field
                // set serves every action.
                string json = SiteFixture.PostForm(client, page, action, new Dictionary<string, string> { { "datetime", "2023-03-05" }, { "startdate", "2023-03-01" }, { "enddate", "2023-03-31" }, { "p", "1" }, { "datastr", "" } });
                // Every action answers 0, except that saving a return with an empty datastr is
                // refused with -1.
                Assert.Contains("\"returndata\":" + (action.EndsWith("SaveReturnOrder") ? "-1" : "0"), json);
            }
        }
    }
}
