/*
 * Drives GoodsController and CartController actions in-process through Fake.Controller and checks
 * their JSON or view models, while GoodsPages_RenderWithSeededGoods goes through the running site
 * over HTTP instead. Each in-process test logs in with TestEnv.LoginAs first, because the actions
 * read the current user from that context. The cart tests read and change the rows under btypeid
 * 1001, the cart that the test01 login fills. They empty that cart with ClearCart before and
 * after, so the counts they assert start from zero. Expected ids, names, prices and counts all
 * come from the seeded goods data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.Base;
using NorvoDor.B2B.Web.Business;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.Controllers;
using B2B.Tests.Web;
using Xunit;

namespace B2B.Tests.Goods
{
    /// <summary>Jobs 3, 5 and 6: goods list, goods details, cart (behind the registration check).</summary>
    [Collection("site")]
    public class GoodsCartTests
    {
        /// <summary>
        /// Shared through the "site" collection; only the page-rendering test uses it.
        /// </summary>
        readonly SiteFixture site;
        public GoodsCartTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Joins the ptypeid of each listdata row in list order, so the assertions check sorting as
        /// well as membership; a model without listdata yields "", which the third GoodsList row
        /// expects.
        /// </summary>
        static string Ids(IHashObject model) { return string.Join(",", model.GetValue<IHashObjectList>("listdata", new HashObjectList()).Select(g => g.GetValue<string>("ptypeid"))); }
        /// <summary>
        /// Deletes every cart line of btypeid 1001, binding the id as a parameter.
        /// </summary>
        static void ClearCart() { TestEnv.Row("delete from cart where btypeid = @u", "@u", "1001"); }

        /// <summary>
        /// Each row gives the action name, the query fields (null means absent), and the expected
        /// ptypeids in order; the first row browses type 0102 sorted by sortname "2" ascending and
        /// gets P004 before P003.
        /// </summary>
        [Theory]
        [InlineData("GoodsList", "2", "0102", null, "2", "Asc", "P004,P003")]
        [InlineData("GoodsList", null, null, "T恤", null, null, "P001,P002")]
        [InlineData("FastOrderGoodsList", null, null, "没有这种商品", null, null, "")]
        public void GoodsList_ByTypeOrSearch_Sorted(string action, string typestt, string typeid, string search, string sortname, string sortorder, string ids)
        {
            TestEnv.LoginAs("test01");
            // The anonymous object becomes the request query string, and null members are left out
            // of it.
            GoodsController c = Fake.Controller<GoodsController>(query: new { typestt, typeid, search, sortname, sortorder });
            // The action takes no arguments and reads everything from the faked request, so
            // reflection invokes it with null.
            IHashObject model = (IHashObject)((ViewResult)typeof(GoodsController).GetMethod(action).Invoke(c, null)).Model;
            Assert.Equal(0, model.GetValue<int>("returndata"));
            Assert.Equal(ids, Ids(model));
            // Attribute filters are asserted only when browsing by type; the search rows do not
            // check them.
            if (typestt != null) Assert.NotEmpty(model.GetValue<IHashObjectList>("attr"));
        }

        [Fact]
        public void GoodsList_LoadPageData_FiltersByAttributesAndPrice_AndPages()
        {
            TestEnv.LoginAs("test01");
            // Attributes A0101 and A0202 together with minprice 40 narrow type 01 down to the
            // single goods P002.
            IHashObject page = Fake.Json(Fake.Controller<GoodsController>(form: new { p = "1", typestt = "2", typeid = "01", attr = "A0101,A0202", minprice = "40", sortname = "2", sortorder = "Asc" }).GoodsList_LoadPageData());
            Assert.Equal("P002", Ids(page));
            // Calls the business layer directly with 4 as the last number argument: 11 matching
            // goods over pages of 4 give 3 pages, and page 3 holds goods 9 to 11 (P011, P007,
            // P010).
            page = GoodsListBusiness.GetInstance().GetGoodsListPagerData(new HashObject(new[] { "p", "sortname", "sortorder" }, new object[] { "3", "2", "Asc" }), 4, true);
            Assert.Equal("P011,P007,P010", Ids(page));
            Assert.Equal(3, page.GetValue<int>("allpage"));
            Assert.Equal(11, page.GetValue<int>("sumindex"));
        }

        [Fact]
        public void GoodsDetails_ShowsSkusPicturesAndRelatedGoods()
        {
            TestEnv.LoginAs("test01");
            // One controller instance serves the valid id, the empty id and the unknown id below.
            GoodsController c = Fake.Controller<GoodsController>();
            IHashObject model = (IHashObject)((ViewResult)c.GoodsDetails("P001")).Model;
            Assert.Equal("男士纯棉圆领短袖T恤", model.GetValue<IHashObject>("goods").GetValue<string>("goodsname"));
            IHashObjectList sku = model.GetValue<IHashObjectList>("sku");
            // SKUs are grouped by colour, so P001 yields one entry for each of its three colours.
            Assert.Equal("C01,C02,C04", string.Join(",", sku.Select(s => s.GetValue<string>("colorid"))));
            // Sizes for the first colour are packed as semicolon-separated triples, each holding
            // the size id, the size name and a number.
            Assert.Equal("S02,M,37;S03,L,42;S04,XL,47", sku[0].GetValue<string>("sizes"));
            Assert.Equal(1, model.GetValue<int>("skuflag"));
            IHashObject name;
            // Reads the SKU name data through CommentData on its own DbHelper, which the using
            // block disposes; only objdata is kept.
            using (DbHelper db = AppUtils.CreateDbHelper()) name = CommentData.GetInstance().GetGoodsSkuName(new HashObject { { "goodsid", "P001" } }, db).GetValue<IHashObject>("objdata");
            Assert.Equal(new object[] { "C01", 1, "颜色/尺码" }, new object[] { name.GetValue<string>("colorid"), name.GetValue<int>("skuflag"), name.GetValue<string>("skuname") });
            Assert.Equal("P001_1.jpg,P001_2.jpg", string.Join(",", model.GetValue<IHashObjectList>("goodsimgs").Select(i => i.GetValue<string>("picname"))));
            Assert.Equal("P001_d1.jpg", model.GetValue<IHashObjectList>("goodsdetailimgs")[0].GetValue<string>("picname"));
            Assert.Equal("P002", string.Join(",", model.GetValue<IHashObjectList>("linkgoods").Select(g => g.GetValue<string>("ptypeid"))));
            // An empty id and an unknown id fail differently: the empty one redirects, while the
            // unknown one throws with the message checked next.
            Assert.IsType<RedirectResult>(c.GoodsDetails(""));
            Assert.Equal("商品不存在！", Assert.Throws<Exception>(() => c.GoodsDetails("PXX")).Message);
        }

        [Fact]
        public void Cart_AddUpdateDeleteListAndCount()
        {
            TestEnv.LoginAs("test01");
            // Starts from an empty cart, so every count below can be traced from zero.
            ClearCart();
            try
            {
                // P001 gets C01,S02 ×2 and C02,S03 ×1, so the cart holds 3.
                Assert.Equal(0, Fake.Json(Fake.Controller<GoodsController>(form: new { goodsid = "P001", datastr = "C01,S02,2;C02,S03,1" }).BatchAddCart()).GetValue<int>("returndata"));
                // The CartController version adds to an existing line: C01,S02 becomes 3 and P001
                // totals 4.
                Assert.Equal(0, Fake.Json(Fake.Controller<CartController>(form: new { goodsid = "P001", datastr = "C01,S02,1" }).BatchAddCart()).GetValue<int>("returndata"));
                IHashObject all = Fake.Json(Fake.Controller<CartController>(form: new { goodsid = "P007", count = "1" }).AddAllSKU());
                // Adding one of each of P007's 6 SKUs gives skucount 6 and qty 6; carqty is the
                // whole cart, 4 + 6 = 10.
                Assert.Equal(new object[] { 6m, 6m, 10m, true }, new object[] { all.GetValue<decimal>("skucount"), all.GetValue<decimal>("qty"), all.GetValue<decimal>("carqty"), all.GetValue<string>("picname").EndsWith("P007_1.jpg") });
                // The returned carid is kept for the delete of this same line further down; the
                // cart now totals 14.
                string carid = Fake.Json(Fake.Controller<GoodsController>(form: new { goodsid = "P002", colorid = "C01", sizeid = "S02", qty = "4" }).GoodsList_Car_AddGoods()).GetValue<string>("carid");
                // BatchUpdateCart sets quantities instead of adding: P001 C01,S02 becomes 5 and
                // P007 C05,S01 goes from 1 to 2, so P001 totals 6 and P007 totals 7.
                Assert.Equal(0, Fake.Json(Fake.Controller<GoodsController>(form: new { datastr = "P001,C01,S02,5;P007,C05,S01,2" }).BatchUpdateCart()).GetValue<int>("returndata"));
                // Setting C02,S03 to 0 leaves only C01,S02 counted for P001, as the later skucount
                // of 1 shows.
                Assert.Equal(0, Fake.Json(Fake.Controller<GoodsController>(form: new { goodsid = "P001", colsizeidstr = "C02,S03,0" }).BatchUpdateCartByGoods()).GetValue<int>("returndata"));
                // over 7999 characters the list goes in two calls, each setting (not adding to) the quantity
                string longList = string.Join(";", Enumerable.Repeat("C01,S02,5", 900));
                // The same SKU repeated 900 times is still set to 5, not raised, so P001 stays at
                // 5.
                Assert.Equal(0, Fake.Json(Fake.Controller<GoodsController>(form: new { goodsid = "P001", colsizeidstr = longList }).BatchUpdateCartByGoods()).GetValue<int>("returndata"));
                // Removes the P002 line added above; the cart drops to 5 + 7 = 12.
                Assert.Equal(0, Fake.Json(Fake.Controller<GoodsController>(form: new { goodsid = "P002", colorid = "C01", sizeid = "S02", carid }).GoodsList_Car_DelGoods()).GetValue<int>("returndata"));
                // The id of P007's C01,S01 line (qty 1) is read straight from the table for the
                // delete by id.
                string cartid = TestEnv.Row("select carid from cart where btypeid = '1001' and ptypeid = 'P007' and colorid = 'C01' and sizeid = 'S01'").GetValue<string>("carid");
                // After this delete, P007 has 5 SKUs and 6 pieces.
                Assert.Equal(0, Fake.Json(Fake.Controller<CartController>(form: new { cartid }).DelCartByID()).GetValue<int>("returndata"));

                // The form only needs to be non-empty; the action reads the cart of the logged-in
                // user.
                IHashObjectList list = Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartList()).GetValue<IHashObjectList>("data");
                Assert.Equal("P001,P007", string.Join(",", list.Select(g => g.GetValue<string>("ptypeid"))));
                // Expected values follow the trace above: P001 qty 5 in 1 SKU, and P007 qty 6 in 5
                // SKUs.
                Assert.Equal(new[] { 5m, 6m, 1m, 5m }, new[] { list[0].GetValue<decimal>("qty"), list[1].GetValue<decimal>("qty"), list[0].GetValue<decimal>("skucount"), list[1].GetValue<decimal>("skucount") });
                Assert.StartsWith("P001,C01,S02,5", list[0].GetValue<string>("datastr"));
                IHashObjectList shop = (IHashObjectList)((ViewResult)Fake.Controller<GoodsController>().ShopCart(null)).Model;
                // The first shop-cart group is P001: 5 pieces at the price of 39 that the order
                // export shows gives 195.
                Assert.Equal(195m, shop[0].GetValue<decimal>("total"));
                // The count is the total number of pieces, 5 + 6 = 11.
                Assert.Equal(11m, Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartCount()).GetValue<decimal>("count"));
                Assert.Equal(0, Fake.Json(Fake.Controller<CartController>(form: new { goodsid = "P007" }).DelCartByGoodsID()).GetValue<int>("returndata"));
                // Removing every P007 line leaves only P001's 5.
                Assert.Equal(5m, Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartCount()).GetValue<decimal>("count"));
                // CarBusiness: adds the qty of one SKU, then deletes that line by its id
                Assert.Equal(0, CarBusiness.GetInstance().AddCarData(new HashObject { { "goodsid", "P002" }, { "colorid", "C01" }, { "sizeid", "S02" }, { "qty", "3" } }).GetValue<int>("returndata"));
                // 5 + 3 = 8 once P002 is back.
                Assert.Equal(8m, Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartCount()).GetValue<decimal>("count"));
                string p002 = TestEnv.Row("select carid from cart where btypeid = '1001' and ptypeid = 'P002'").GetValue<string>("carid");
                Assert.Equal(0, CarBusiness.GetInstance().DelCarData(new HashObject { { "cartid", p002 } }).GetValue<int>("returndata"));
                // Deleting the P002 line by its id returns the count to 5.
                Assert.Equal(5m, Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartCount()).GetValue<decimal>("count"));
            }
            finally { ClearCart(); }
            // Runs after the finally, checking that ClearCart left the count at 0.
            Assert.Equal(0m, Fake.Json(Fake.Controller<CartController>(form: new { x = "" }).GetCartCount()).GetValue<decimal>("count"));
        }

        /// <summary>
        /// Each row names the controller, the action, whether to log in, the form fields, and the
        /// exact returnmessage; the third row sends AddAllSKU without a count, and the last two
        /// rows have no login.
        /// </summary>
        [Theory]
        [InlineData("Goods", "GoodsList_Car_AddGoods", true, "C01", null, "1", null, "参数错误！")]
        [InlineData("Goods", "GoodsList_Car_DelGoods", true, "C01", null, null, null, "参数错误！")]
        [InlineData("Cart", "AddAllSKU", true, null, null, null, null, "参数错误")]
        [InlineData("Goods", "GoodsList_Car_AddGoods", true, "C01", "S02", "-2", null, "购买数量不能小于0！")]
        [InlineData("Goods", "BatchAddCart", true, null, null, null, "C01,S02,abc", "购买数量格式错误！")]
        [InlineData("Cart", "BatchAddCart", true, null, null, null, "C09,S02,1", "商品规格不存在：C09,S02")]
        [InlineData("Cart", "GetCartCount", false, null, null, null, null, "用户登录信息已失效，请重新登录！")]
        [InlineData("Goods", "GoodsList_Car_AddGoods", false, null, null, null, null, "用户登录信息已失效，请重新登录！")]
        public void CartActions_RefuseWhatTheCodeChecks(string controller, string action, bool login, string colorid, string sizeid, string qty, string datastr, string message)
        {
            // NewContext gives a request with no logged-in user, which leads to the session-lost
            // answer.
            if (login) TestEnv.LoginAs("test01"); else TestEnv.NewContext();
            // One form serves every action: count mirrors qty for AddAllSKU, and goodsid is always
            // P001.
            object form = new { goodsid = "P001", colorid, sizeid, qty, count = qty, datastr };
            Controller c = controller == "Cart" ? (Controller)Fake.Controller<CartController>(form) : Fake.Controller<GoodsController>(form);
            // Actions are looked up by name on the concrete controller type and invoked without
            // arguments.
            IHashObject ret = Fake.Json(c.GetType().GetMethod(action).Invoke(c, null));
            Assert.Equal(-1, ret.GetValue<int>("returndata"));
            Assert.Equal(message, ret.GetValue<string>("returnmessage"));
            // The redirect URL is expected only on the logged-out rows; the "" default makes
            // EndsWith false when the key is absent.
            Assert.Equal(!login, ret.GetValue<string>("rediret_url", "").EndsWith("/Login/Index"));
        }

        [Fact]
        public void GoodsPages_RenderWithSeededGoods()
        {
            // The cart is emptied first, so the cart page can show exactly the quantity of 2
            // posted below.
            ClearCart();
            try
            {
                // Each path maps to fragments that must all appear in the page body.
                foreach (var p in new Dictionary<string, string[]> {
                    { "Goods/GoodsList?typestt=2&typeid=0102", new[] { "男士商务长袖衬衫", "P003_1.jpg", "/Goods/GoodsList_LoadPageData", "name=\"attr\" value=\"A0101\"" } },
                    { "Goods/FastOrderGoodsList?search=T%E6%81%A4", new[] { "男士纯棉圆领短袖T恤", "规格数：9", "/Goods/FastOrderGoodsList_LoadPageData", "/Goods/BatchAddCart" } },
                    { "Goods/GoodsDetails/P001", new[] { "男士纯棉圆领短袖T恤", "big/P001_d1.jpg", "C01,S02,0;C01,S03,0", "id=\"conser\"", "800012345" } } })
                {
                    // site.Get returns the status code as Key and the body as Value.
                    var page = site.Get(p.Key);
                    Assert.Equal(HttpStatusCode.OK, page.Key);
                    foreach (string part in p.Value) Assert.Contains(part, page.Value);
                }
                // One client keeps its cookies between the post and the cart page, so both
                // requests see the same session.
                using (var client = site.Client())
                {
                    // PostForm visits the goods detail page and then posts the datastr to
                    // BatchAddCart from there.
                    string json = SiteFixture.PostForm(client, "Goods/GoodsDetails/P001", "Goods/BatchAddCart",
                        new Dictionary<string, string> { { "goodsid", "P001" }, { "datastr", "C01,S02,2;C02,S03,1" } });
                    Assert.Contains("\"returndata\":0", json);
                    string cart = client.GetStringAsync("Goods/ShopCart").Result;
                    // The cart page must show the P001 line, both SKU values, and the URLs its
                    // forms post to.
                    foreach (string part in new[] { "男士纯棉圆领短袖T恤", "value=\"P001,C01,S02,2\"", "value=\"C02,S03,0\"", "/Goods/BatchUpdateCart", "/Cart/DelCartByGoodsID" })
                        Assert.Contains(part, cart);
                }
            }
            finally { ClearCart(); }
        }
    }
}
