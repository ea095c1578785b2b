/*
 * Tests the order flow for dealer test02: the confirm page, turning a cart into an order, the
 * order list, the order detail, the XLS export, receipt and deletion, SKU search paging, and the
 * rendered pages. Submitting through the controller stops at the registration check, so CarToOrder
 * calls OrderData.CarToOrder directly inside its own transaction to create real orders.
 * CartBecomesAnOrder_ThatIsListedShownExportedReceivedAndDeleted builds its own cart and orders
 * and deletes them with SQL at its end. The rendered-page theory and the HTTP tests rely on a
 * seeded order and seeded goods. Some tests call controllers in-process through C, and others go
 * through the site with an HTTP client logged in as test02.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using B2B.Tests.Web;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.GoodsBase;
using NorvoDor.B2B.DAL.OrderBase;
using NorvoDor.B2B.Web.Controllers;
using NorvoDor.Utils;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace B2B.Tests.Orders
{
    /// <summary>Jobs 4 and 7: fast order, confirm page, orders from the cart, my orders, detail, export, receipt, delete (dealer test02).</summary>
    [Collection("site")]
    public class OrderTests
    {
        readonly SiteFixture site;
        public OrderTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Builds an OrderController whose request carries the given form, or no form at all.
        /// </summary>
        static OrderController C(object form = null) { return Fake.Controller<OrderController>(form); }

        /// <summary>OrderData.CarToOrder as OrderBusiness.SubmitOrder runs it behind the registration check.</summary>
        static IHashObject CarToOrder(string goodsstr, decimal total, bool delCart)
        {
            // Commits only if CarToOrder returns; an exception skips the commit and leaves the
            // using block, which disposes the helper.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                db.BeginTransaction();
                // HashObject pairs keys and values by position, so the value list must follow the
                // key array; delCart decides whether the ordered lines leave the cart.
                IHashObject ret = OrderData.GetInstance().CarToOrder(new HashObject(new[] { "userid", "goodsstr", "total", "remark", "recid", "delivery" },
                    AppUtils.UserInfo.UserID, goodsstr, total, "测试订单", "", EnumUtils.Delivery_Type.物流送货), db, delCart);
                db.CommitTransaction();
                return ret;
            }
        }

        [Fact]
        public void SubmitOrder_IsAnsweredByTheRegistrationCheck()
        {
            TestEnv.LoginAs("test02");
            // Type 0 with one SKU line totalling 39; the controller answers -1 with the
            // registration-check message instead of creating an order.
            IHashObject ret = Fake.Json(C(new { type = "0", idstr = "P001,C01,S02,1", total = "39", delivery = "1", recid = "", remark = "" }).SubmitOrder());
            Assert.Equal(-1, ret.GetValue<int>("returndata"));
            Assert.Equal("注册码错误", ret.GetValue<string>("returnmessage"));
        }

        [Fact]
        public void CartBecomesAnOrder_ThatIsListedShownExportedReceivedAndDeleted()
        {
            string user = TestEnv.LoginAs("test02");
            // LoginAs returns the user id that the cart and order tables use as btypeid.
            TestEnv.Row("delete from cart where btypeid = @u", "@u", user);
            // Fills the cart directly through GoodsData: P001 C01,S02 ×2 and C02,S03 ×1.
            using (DbHelper db = AppUtils.CreateDbHelper())
                Assert.Equal(0, GoodsData.GetInstance().BatchUpdateCartByGoods(user, "P001", "C01,S02,2;C02,S03,1", db).GetValue<int>("returndata"));
            // The same two cart lines, each prefixed with the goods id, as the confirm page and
            // CarToOrder expect.
            string datastr = "P001,C01,S02,2;P001,C02,S03,1";

            // The confirm page (POST), then again by GET from the session.
            IHashObject confirm = (IHashObject)((ViewResult)C(new { Type = "0", datastr }).Index()).Model;
            IHashObject goods = Assert.Single(confirm.GetValue<IHashObjectList>("goodslist"));
            // Both SKUs of P001 fold into one goods line: 3 pieces at 39 give 117.
            Assert.Equal(117m, goods.GetValue<decimal>("total"));
            // Get_Index takes no form and rebuilds the same page from what the post stored in the
            // session.
            Assert.Equal(117m, Assert.Single(((IHashObject)((ViewResult)C().Get_Index()).Model).GetValue<IHashObjectList>("goodslist")).GetValue<decimal>("total"));
            // Type 2 with a datastr naming C06 makes Index throw "数据错误".
            Assert.Equal("数据错误", Assert.Throws<Exception>(() => C(new { Type = "2", datastr = "P001,C06,S02,1" }).Index()).Message);

            // delCart true makes the new order take the lines out of the cart.
            IHashObject made = CarToOrder(datastr, 117m, true);
            Assert.Equal(0, made.GetValue<int>("returndata"));
            string id = made.GetValue<string>("orderid");
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, TestEnv.Row("select count(*) n from cart where btypeid = @u", "@u", user).GetValue<long>("n"));
            string bill = TestEnv.Row("select billnumber from order_head where orderid = @id", "@id", id).GetValue<string>("billnumber");

            // Filtering by orderstt 2 and searching by the bill number finds exactly this order,
            // which is shown with its processing text.
            IHashObject row = Assert.Single(Fake.Json(C(new { orderstt = "2", searchtext = bill, p = "1" }).MyOrder_GetPageData()).GetValue<IHashObjectList>("list"));
            Assert.Equal("处理中", row.GetValue<string>("orderstttext"));

            // OrderDetail puts the order into ViewBag.OrderData rather than into the model.
            IHashObject order = ((ViewResult)C().OrderDetail(id)).ViewBag.OrderData;
            IHashObject line = Assert.Single(order.GetValue<IHashObjectList>("lstdata"));
            // The single line keys its SKUs by colour, C01 then C02, and sums their quantities to
            // 3.
            Assert.Equal(new[] { "C01", "C02" }, line.GetValue<IHashObject>("sku").Keys);
            Assert.Equal(3m, line.GetValue<decimal>("qty"));

            // The export, read back with NPOI: the bill number and one row per SKU.
            ISheet sheet;
            // The export is fetched over HTTP as test02, because it is a file download whose
            // headers are checked.
            using (HttpClient client = site.Client("test02"))
            {
                HttpResponseMessage xls = client.GetAsync("Order/OrderDetail_Export/" + id).Result;
                // The download name is the bill number plus ".xls".
                Assert.Equal(bill + ".xls", xls.Content.Headers.ContentDisposition.FileName);
                sheet = new HSSFWorkbook(xls.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            }
            // Joins the string values of every cell in a row with "|", so a whole row can be
            // compared in one assertion.
            Func<int, string> rowText = r => string.Join("|", sheet.GetRow(r).Cells.Select(c => c.StringCellValue));
            Assert.Contains(bill, rowText(2));
            // Sheet rows 7 and 8 are the two SKU lines, and row 10 holds the totals: 2 + 1 = 3
            // pieces and 2×39 + 39 = 117.
            Assert.Equal("男士纯棉圆领短袖T恤|NW-T001|白色|M|2|0|39", rowText(7));
            Assert.Equal("男士纯棉圆领短袖T恤|NW-T001|黑色|L|1|0|39", rowText(8));
            Assert.Equal("合计：|3|0|117", rowText(10));

            // Receipt needs the ERP to ship it; a shipped order can no longer be deleted.
            Assert.Equal("订单尚未发货，不能确认收货！", Fake.Json(C(new { orderid = id }).MyOrder_SureReceipt()).GetValue<string>("returnmessage"));
            // Sets the status straight to 3; after the receipt the detail below shows 4.
            TestEnv.Row("update order_head set orderstt = 3 where orderid = @id", "@id", id);
            Assert.Equal(0, Fake.Json(C(new { orderid = id }).MyOrder_SureReceipt()).GetValue<int>("returndata"));
            Assert.Equal(4, ((IHashObject)((ViewResult)C().OrderDetail(id)).ViewBag.OrderData).GetValue<int>("orderstt"));
            Assert.Equal("订单已发货，不能删除！", Fake.Json(C(new { orderid = id }).MyOrder_Del()).GetValue<string>("returnmessage"));

            // A quick order (type 4: the cart stays) is deleted while it is processed.
            TestEnv.Row("insert into cart (btypeid, ptypeid, colorid, sizeid, qty) values (@u, 'P003', 'C01', 'S02', 5)", "@u", user);
            // delCart false and a total of 0 make the quick order; the cart row still holds 5
            // afterwards.
            string quick = CarToOrder("P003,C01,S02,1", 0m, false).GetValue<string>("orderid");
            Assert.Equal(5m, TestEnv.Row("select qty from cart where btypeid = @u", "@u", user).GetValue<decimal>("qty"));
            // This order is still in its first status, so the delete succeeds; its detail page
            // then redirects.
            Assert.Equal(0, Fake.Json(C(new { orderid = quick }).MyOrder_Del()).GetValue<int>("returndata"));
            Assert.IsType<RedirectToRouteResult>(C().OrderDetail(quick));

            // One batch removes the cart and both orders with their detail lines.
            TestEnv.Row("delete from cart where btypeid = @u; delete from order_detail where orderid in (@a, @b); delete from order_head where orderid in (@a, @b)", "@u", user, "@a", id, "@b", quick);
        }

        /// <summary>
        /// The logged-in rows send no orderid and get the parameter error; the logged-out rows send
        /// "1" and get the session-lost message first.
        /// </summary>
        [Theory]
        [InlineData("MyOrder_SureReceipt", true, null, "参数错误！")]
        [InlineData("MyOrder_Del", true, null, "参数错误！")]
        [InlineData("MyOrder_GetPageData", false, "1", "用户登录信息已失效，请重新登录！")]
        [InlineData("MyOrder_SureReceipt", false, "1", "用户登录信息已失效，请重新登录！")]
        [InlineData("MyOrder_Del", false, "1", "用户登录信息已失效，请重新登录！")]
        public void OrderActions_AnswerMissingIdsAndALostSession(string action, bool login, string orderid, string message)
        {
            if (login) TestEnv.LoginAs("test02"); else TestEnv.NewContext();
            // The action is found by name and its result is cast to ActionResult for Fake.Json.
            IHashObject ret = Fake.Json((ActionResult)typeof(OrderController).GetMethod(action).Invoke(C(new { orderid }), null));
            Assert.Equal(-1, ret.GetValue<int>("returndata"));
            Assert.Equal(message, ret.GetValue<string>("returnmessage"));
        }

        /// <summary>
        /// "{0}" is replaced with the id of the seeded order; paths without it pass through
        /// string.Format unchanged.
        /// </summary>
        [Theory]
        [InlineData("Order/FastOrder", "action=\"/Order/GoodsSKU_GetPageData\"")]
        [InlineData("Order/MyOrder?orderstt=3", "action=\"/Order/MyOrder_GetPageData\"")]
        [InlineData("Order/OrderDetail/{0}", "DD202504020001")]
        [InlineData("Order/OrderSubmitSuccess/{0}", "DD202504020001")]
        [InlineData("Order/SubmitOrderSuccess/0", "→/Home/Index")]
        [InlineData("Order/SubmitOrderSuccess/{0}", "DD202504020001")]
        public void OrderPages_Render(string path, string text)
        {
            // Looks up the seeded order by its bill number to get the id for the paths.
            string id = TestEnv.Row("select orderid from order_head where billnumber = 'DD202504020001'").GetValue<string>("orderid");
            using (HttpClient client = site.Client())
            {
                HttpResponseMessage page = client.GetAsync(string.Format(path, id)).Result;
                // For a redirect, "→" plus the Location header is searched instead of the body,
                // which is how the SubmitOrderSuccess/0 row checks its target.
                Assert.Contains(text, page.Headers.Location != null ? "→" + page.Headers.Location : page.Content.ReadAsStringAsync().Result);
                // A page passes either by answering OK or by redirecting.
                Assert.True(page.StatusCode == HttpStatusCode.OK || page.Headers.Location != null);
            }
        }

        /// <summary>
        /// The same search for two actions: GoodsSKU_GetPageData gives 3 pages with 6 rows on page
        /// 1, and GetSearchChangeGoodsList gives 1 page of 17 rows.
        /// </summary>
        [Theory]
        [InlineData("GoodsSKU_GetPageData", 3, 6)]
        [InlineData("GetSearchChangeGoodsList", 1, 17)]
        public void FastOrderSkuSearch_PagesTheSkusFound(string action, int pages, int rows)
        {
            TestEnv.LoginAs("test02");
            IHashObject ret = Fake.Json((ActionResult)typeof(OrderController).GetMethod(action).Invoke(C(new { searchtext = "T恤", p = "1" }), null));
            Assert.Equal(pages, ret.GetValue<IHashObject>("page").GetValue<int>("allpage"));
            Assert.Equal(rows, ret.GetValue<IHashObjectList>("list").Count);
            // Every row found must contain the search text in its goods name.
            Assert.All(ret.GetValue<IHashObjectList>("list"), r => Assert.Contains("T恤", r.GetValue<string>("goodsname")));
        }

        [Fact]
        public void ConfirmPage_RendersByPostAndAgainByGet()
        {
            using (HttpClient client = site.Client("test02"))
            {
                // Posts Type 0 with two pieces of P007 C05,S02 from the FastOrder page to the
                // confirm page.
                string page = SiteFixture.PostForm(client, "Order/FastOrder", "Order/Index", new Dictionary<string, string> { { "Type", "0" }, { "datastr", "P007,C05,S02,2" } });
                Assert.Contains("女士碎花雪纺连衣裙", page);
                Assert.Contains("name=\"idstr\" value=\"P007,C05,S02,2\"", page);
                // The hidden total for the two pieces is 258.
                Assert.Contains("name=\"total\" value=\"258\"", page);
                // A later GET of the confirm page, without the form, shows the same idstr from the
                // session.
                Assert.Contains("name=\"idstr\" value=\"P007,C05,S02,2\"", client.GetStringAsync("Order/Index").Result);
            }
        }
    }
}
