/*
 * Tests payments for test01: pay orders over one or more orders, bank transfers with an uploaded
 * voucher, advance payments, WeChat Pay (QR code, query and notify) and Alipay (signed form,
 * notify and return). All gateway traffic goes to a local gateway at Gate, which the static
 * constructor starts once by running paygate.sh. Each test makes fresh order_head rows through
 * Order, whose bill numbers start with PAYT, and Dispose removes them with any pay orders linked
 * through payorder_detail. A trade number is the pay order id, "_", and a new GUID; the gateway's
 * _test/pay endpoint marks such a trade paid and, unless notify=0, tells the shop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using B2B.Tests.Web;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.AliPay;
using NorvoDor.B2B.Web.Controllers;
using Xunit;
using ZXing;

namespace B2B.Tests.Pay
{
    /// <summary>Pay orders, advance payment, voucher upload, WeChat Pay and Alipay against the stand-in gateway.</summary>
    [Collection("site")]
    public class PayTests : IDisposable
    {
        /// <summary>
        /// The gateway base URL, used for the _test/pay calls and for the Alipay gateway.do
        /// request.
        /// </summary>
        const string Gate = "http://127.0.0.1:8070/";
        readonly SiteFixture site;
        /// <summary>
        /// Runs once, before the first test of this class, and waits until the script exits.
        /// </summary>
        static PayTests()
        {
            Process.Start(new ProcessStartInfo("bash", Path.Combine(SiteFixture.Root, "scripts", "paygate.sh")) { UseShellExecute = false }).WaitForExit();
        }
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts logged in as test01.
        /// </summary>
        public PayTests(SiteFixture site) { this.site = site; TestEnv.LoginAs("test01"); }

        /// <summary>
        /// xUnit calls Dispose after each test; the join only reaches pay orders that have detail
        /// lines pointing at PAYT orders.
        /// </summary>
        public void Dispose()
        {
            TestEnv.Row("delete p, d from payorder p join payorder_detail d on d.orderid = p.orderid join order_head h on h.orderid = d.ogorderid where h.billnumber like 'PAYT%'");
            // Runs after the join delete, removing the PAYT orders themselves.
            TestEnv.Row("delete from order_head where billnumber like 'PAYT%'");
        }

        static string Order(decimal total)
        {
            // The bill number, also used as vchcode, is "PAYT" plus 12 GUID hex digits;
            // last_insert_id returns the new auto id, which is read back as a string.
            return TestEnv.Row("insert into order_head (billnumber, vchcode, btypeid, qty, total) values (@b, @b, '1001', 1, @t); select last_insert_id() as id",
                "@b", "PAYT" + Guid.NewGuid().ToString("N").Substring(0, 12), "@t", total).GetValue<string>("id");
        }
        /// <summary>
        /// The table name is joined into the SQL, while the id is bound as a parameter.
        /// </summary>
        static IHashObject Row(string table, string id) { return TestEnv.Row("select * from " + table + " where orderid = @id", "@id", id); }
        static PayController Pay(object form = null) { return Fake.Controller<PayController>(form); }
        static string Lines(params string[] ids)
        {
            // Each order becomes "id,b,total,total"; the last field is the amount paid, as the
            // refusal row paying 20 against an order of 10 shows.
            return string.Join(";", ids.Select(id => id + ",b," + Row("order_head", id)["total"] + "," + Row("order_head", id)["total"]));
        }
        /// <summary>Saves an online pay order (paymode 2) for an order: payform 1 Alipay, 2 WeChat.</summary>
        static string Online(string order, int payform)
        {
            // Returns the new pay order id from the saved JSON.
            return Fake.Json(Pay(new { paymode = "2", payform = payform.ToString(), ogorderid = Lines(order) }).SavePayMentOrder()).GetValue<string>("orderid");
        }
        /// <summary>The test's own call to the stand-in: the trade is paid (notify: the gateway tells the shop).</summary>
        static HttpResponseMessage Paid(string outTradeNo, bool notify = true)
        {
            // Redirects are not followed, so the Location header of the gateway's answer, the
            // Alipay return URL, can be read; notify=0 leaves the shop to learn of the payment by
            // querying.
            using (HttpClient gate = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                return gate.PostAsync(Gate + "_test/pay?out_trade_no=" + outTradeNo + (notify ? "" : "&notify=0"), null).Result;
        }
        static string AliSign(IDictionary<string, string> fields)
        {
            // Leaves out sign, sign_type and empty values, sorts the keys ordinally and joins them
            // as key=value with "&": {b=2, a=1, sign=x} gives "a=1&b=2".
            string link = string.Join("&", fields.Where(kv => kv.Key != "sign" && kv.Key != "sign_type" && kv.Value != "")
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
            // Signs that string with MD5 using the ali_shkey read from b2b_config.
            return AlipayMD5.Sign(link, TestEnv.Row("select ali_shkey from b2b_config").GetValue<string>("ali_shkey"), "utf-8");
        }
        /// <summary>PostForm from a page with several forms: the first visit gives the antiforgery cookie all of them share.</summary>
        static string Post(HttpClient client, string formPage, string path, Dictionary<string, string> fields)
        {
            // The first GET sets the antiforgery cookie before PostForm reads the token and posts.
            client.GetStringAsync(formPage).Wait();
            return SiteFixture.PostForm(client, formPage, path, fields);
        }
        static string Query(IDictionary<string, string> fields)
        {
            // Only the values are escaped; the keys go in as they are.
            return string.Join("&", fields.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
        }

        [Fact]
        public void PayableOrders_AreListedWithTheirOpenAmount()
        {
            string id = Order(100);
            IHashObjectList list = Fake.Json(Pay(new { p = "1", searchtext = Row("order_head", id)["billnumber"] }).PayOrder_OgOrderList_GetPageData()).GetValue<IHashObjectList>("list");
            // A new order of 100 is listed with all 100 still open.
            Assert.Equal(100m, list.Single().GetValue<decimal>("unpaytotal"));
        }

        [Fact]
        public void BankTransfer_PayOrderForTwoOrdersWithVoucher_IsSavedListedOpenedAndDeleted()
        {
            string a = Order(100), b = Order(50.5m);
            // The payment page for both orders lists them and offers bank accounts.
            IHashObject page = (IHashObject)((ViewResult)Pay().PayOrder_paymentOrder(a + "," + b)).Model;
            Assert.Equal(2, page.GetValue<IHashObjectList>("orderlist").Count);
            Assert.NotEmpty(page.GetValue<IHashObjectList>("accountlist"));
            // A 100-byte PNG upload of type 2 returns imgurl and imagename, which the save below
            // uses.
            IHashObject up = Fake.Json(Fake.Controller<PayController>(new { type = "2" }, files: new Fake.FakeFiles().Add("file", "v.png", "image/png", new byte[100])).FileUpload());
            Assert.Equal(0, up.GetValue<int>("returndata"));

            // paymode 1 is the bank transfer, with the voucher fields taken from the upload.
            IHashObject saved = Fake.Json(Pay(new { paymode = "1", ogorderid = Lines(a, b), accountid = "AC01", pzimg = up["imgurl"], img = up["imagename"], explain = "转账" }).SavePayMentOrder());
            string id = saved.GetValue<string>("orderid");
            // out_trade_no is the pay order id followed by "_".
            Assert.StartsWith(id + "_", saved.GetValue<string>("out_trade_no"));
            // Saving marks order b's full 50.5 as paid at once.
            Assert.Equal(50.5m, Row("order_head", b).GetValue<decimal>("paytotal"));

            IHashObjectList list = Fake.Json(Pay(new { p = "1", orderstt = "0", searchtext = Row("payorder", id)["ordercode"] }).PayOrderList_GetPageData()).GetValue<IHashObjectList>("list");
            Assert.Equal(id, list.Single().GetValue<string>("orderid"));
            IHashObject detail = (IHashObject)((ViewResult)Pay().PayOrderDetail(id)).Model;
            // The detail sums both orders: 100 + 50.5 = 150.5.
            Assert.Equal(150.5m, detail.GetValue<decimal>("paytotal"));
            Assert.Equal(up["imagename"], detail["img"]);
            Assert.Equal(new[] { a, b }, detail.GetValue<IHashObjectList>("ogorderlist").Select(o => o.GetValue<string>("ogorderid")));

            Assert.Equal(0, Fake.Json(Pay(new { orderid = id }).PayOrder_Del()).GetValue<int>("returndata"));
            // Deleting the pay order returns order b's paytotal to 0, and its detail page then
            // redirects.
            Assert.Equal(0m, Row("order_head", b).GetValue<decimal>("paytotal"));
            Assert.IsType<RedirectResult>(Pay().PayOrderDetail(id));
        }

        /// <summary>
        /// An empty pzimg gives "数据错误"; paying 20 against an open 10 gives the over-amount message.
        /// </summary>
        [Theory]
        [InlineData("", 10, "数据错误")]
        [InlineData("v.png", 20, "付款金额不能超过订单未付金额！")]
        public void BankTransfer_WithoutVoucherOrOverTheOpenAmount_IsRefused(string pzimg, int amount, string message)
        {
            string a = Order(10);
            IHashObject r = Fake.Json(Pay(new { paymode = "1", ogorderid = a + ",b,10," + amount, accountid = "AC01", pzimg }).SavePayMentOrder());
            Assert.Equal(message, r["returnmessage"]);
        }

        /// <summary>
        /// Rows: no file, two files, 10485761 bytes (10 MB + 1), 1048577 bytes (1 MB + 1), and a
        /// .gif name; the 10 MB + 1 case gets the 10 MB message, not the general too-large one.
        /// </summary>
        [Theory]
        [InlineData(0, 1, "v.png", "请选择文件")]
        [InlineData(2, 1, "v.png", "请选择单个文件")]
        [InlineData(1, 10485761, "v.png", "选择文件不能超过10MB")]
        [InlineData(1, 1048577, "v.png", "上传文件过大。")]
        [InlineData(1, 1, "v.gif", "上传的文件为非.png或.JPG文件。")]
        public void VoucherUpload_TakesOneSmallPicture(int count, int size, string name, string message)
        {
            Fake.FakeFiles files = new Fake.FakeFiles();
            // Each file gets its own field name, file0, file1 and so on.
            for (int i = 0; i < count; i++) files.Add("file" + i, name, "image/png", new byte[size]);
            Assert.Equal(message, Fake.Json(Fake.Controller<PayController>(new { type = "2" }, files: files).FileUpload())["returnmessage"]);
        }

        [Fact]
        public void AdvancePayment_IsSavedWithoutOrders()
        {
            Assert.NotEmpty(((IHashObject)((ViewResult)Pay().PayOrder_Advance()).Model).GetValue<IHashObjectList>("accountlist"));
            // A total of 0 is refused with "数据错误".
            Assert.Equal("数据错误", Fake.Json(Pay(new { paymode = "1", total = "0", accountid = "AC01", pzimg = "v.png" }).SavePayOrder_Advance())["returnmessage"]);
            string id = Fake.Json(Pay(new { paymode = "1", total = "300", accountid = "AC01", pzimg = "v.png", img = "v.png", explain = "预付" }).SavePayOrder_Advance()).GetValue<string>("orderid");
            IHashObject row = Row("payorder", id);
            // The advance is stored with paytype 2, the amount paid, and paystt 0.
            Assert.Equal(new object[] { 2, 300m, 0 }, new object[] { row.GetValue<int>("paytype"), row.GetValue<decimal>("paytotal"), row.GetValue<int>("paystt") });
            // Still unpaid, so the delete is allowed.
            Assert.Equal(0, Fake.Json(Pay(new { orderid = id }).PayOrder_Del()).GetValue<int>("returndata"));
        }

        [Fact]
        public void WeChat_QrHoldsTheCodeUrl_QueryIsUnpaidUntilTheGatewayIsPaid()
        {
            string id = Online(Order(88.8m), 2), no = id + "_" + Guid.NewGuid().ToString("N");
            // WeiXinCode returns a PNG QR code; ZXing reads the code URL back out of it.
            FileContentResult png = (FileContentResult)Pay().WeiXinCode(no);
            string url = new BarcodeReader().Decode(new Bitmap(new MemoryStream(png.FileContents))).Text;
            Assert.StartsWith("weixin://wxpay/bizpayurl?pr=", url);

            // Before the gateway has the trade paid, the query is refused and paystt stays 0.
            Assert.Equal("查询订单付款未通过", Fake.Json(Pay(new { out_trade_no = no }).QueryOrderIsSuccess())["returnmessage"]);
            Assert.Equal(0, Row("payorder", id).GetValue<int>("paystt"));
            // Pays without notifying, so only the query below can mark the pay order paid.
            Paid(no, false);
            Assert.Equal(0, Fake.Json(Pay(new { out_trade_no = no }).QueryOrderIsSuccess()).GetValue<int>("returndata"));
            Assert.Equal(1, Row("payorder", id).GetValue<int>("paystt"));
            // Once paid, the pay order can no longer be deleted.
            Assert.Equal(-1, Fake.Json(Pay(new { orderid = id }).PayOrder_Del()).GetValue<int>("returndata"));
        }

        [Fact]
        public void WeChatNotify_SignedRight_MarksPaid_SignedWrong_Fails()
        {
            string id = Online(Order(12), 2), no = id + "_" + Guid.NewGuid().ToString("N");
            using (HttpClient client = site.Client())
            {
                // The trade's QR page is loaded through the site before any notify is sent.
                Assert.Equal(HttpStatusCode.OK, client.GetAsync("Pay/WeiXinCode/" + no).Result.StatusCode);
                // A notify carrying the sign "BAD" is answered with FAIL and leaves paystt at 0.
                string bad = client.PostAsync("OnLinePay/WXNotify", new StringContent("<xml><return_code>SUCCESS</return_code><out_trade_no>" + no + "</out_trade_no><sign>BAD</sign></xml>")).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("<return_code><![CDATA[FAIL]]></return_code>", bad);
                Assert.Equal(0, Row("payorder", id).GetValue<int>("paystt"));
                // This time the gateway notifies the shop and returns its reply, which must be
                // SUCCESS.
                Assert.Contains("<return_code><![CDATA[SUCCESS]]></return_code>", Paid(no).Content.ReadAsStringAsync().Result);
                Assert.Equal(1, Row("payorder", id).GetValue<int>("paystt"));
            }
        }

        [Fact]
        public void Alipay_SignedRequest_NotifyAndReturn()
        {
            string order = Order(66.6m);
            // client carries the site's cookies, while browser talks to the gateway directly.
            using (HttpClient client = site.Client())
            using (HttpClient browser = new HttpClient())
            {
                string saved = Post(client, "Pay/PayOrder_paymentOrder/" + order, "Pay/SavePayMentOrder", new Dictionary<string, string> { { "paymode", "2" }, { "payform", "1" }, { "ogorderid", Lines(order) } });
                // Pulls the numeric orderid out of the saved JSON and builds a fresh trade number
                // from it.
                string id = Regex.Match(saved, "\"orderid\":\"(\\d+)\"").Groups[1].Value, no = id + "_" + Guid.NewGuid().ToString("N");
                // An Alipay pay order takes its account from ali_accountid in b2b_config.
                Assert.Equal(TestEnv.Row("select ali_accountid from b2b_config")["ali_accountid"], Row("payorder", id)["accountid"]);
                string form = Post(client, "Pay/PayOrderDetail/" + id, "Pay/Alipay_Click", new Dictionary<string, string> { { "orderid", id }, { "out_trade_no", no } });
                // Alipay_Click answers with an HTML form of single-quoted hidden fields, which are
                // parsed and HTML-decoded.
                Dictionary<string, string> fields = Regex.Matches(form, "name='([^']+)' value='([^']*)'").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
                // The amount is sent with two decimals: 66.6 becomes "66.60".
                Assert.Equal(new[] { "create_direct_pay_by_user", "2088000000000001", "66.60", no, "MD5" },
                    new[] { fields["service"], fields["seller_id"], fields["total_fee"], fields["out_trade_no"], fields["sign_type"] });
                Assert.Equal("http://127.0.0.1:" + SiteFixture.Port + "/OnLinePay/AliNotify", fields["notify_url"]);
                Assert.Equal(AliSign(fields), fields["sign"]);
                // The gateway accepts the signed fields as a query and shows the trade as waiting
                // for payment, while paystt is still 0.
                Assert.Contains("WAIT_BUYER_PAY", browser.GetStringAsync(Gate + "gateway.do?" + Query(fields)).Result);
                Assert.Equal(0, Row("payorder", id).GetValue<int>("paystt"));

                HttpResponseMessage paid = Paid(no);
                // The gateway passes on the shop's URL-encoded notify reply in X-Notify-Reply.
                Assert.Equal("success", HttpUtility.UrlDecode(paid.Headers.GetValues("X-Notify-Reply").Single()));
                Assert.Equal(1, Row("payorder", id).GetValue<int>("paystt"));
                // Location is the shop's return URL with the signed result in its query.
                Assert.Contains("支付成功", client.GetStringAsync(paid.Headers.Location).Result);

                // Turns the return query into a dictionary so it can be changed and posted back.
                Dictionary<string, string> back = HttpUtility.ParseQueryString(paid.Headers.Location.Query).AllKeys.ToDictionary(k => k, k => HttpUtility.ParseQueryString(paid.Headers.Location.Query)[k]);
                // Changes only the first character of the signature, between "0" and "1", so the
                // notify is refused with "fail".
                back["sign"] = (back["sign"][0] == '0' ? "1" : "0") + back["sign"].Substring(1);
                Assert.Equal("fail", client.PostAsync("OnLinePay/AliNotify", new FormUrlEncodedContent(back)).Result.Content.ReadAsStringAsync().Result);
                back["total_fee"] = "1.00";
                // A total_fee of 1.00, signed correctly, still fails on the amount check of the
                // return page.
                back["sign"] = AliSign(back);
                Assert.Contains("金额不符", client.GetStringAsync("Pay/PayReturn?" + Query(back)).Result);
            }
        }

        [Fact]
        public void PayPages_Render()
        {
            // One order with an online WeChat pay order over it.
            string a = Order(20), id = Online(a, 2);
            foreach (string path in new[] { "Pay/PayOrderList", "Pay/PayOrder_OgOrderList", "Pay/PayOrder_Advance", "Pay/PayOrder_paymentOrder/" + a, "Pay/PayOrderDetail/" + id })
            {
                KeyValuePair<HttpStatusCode, string> page = site.Get(path);
                Assert.Equal(HttpStatusCode.OK, page.Key);
                // Every page must carry an antiforgery token.
                Assert.Contains("__RequestVerificationToken", page.Value);
            }
            Assert.Contains(Row("payorder", id).GetValue<string>("ordercode"), site.Get("Pay/PayOrderDetail/" + id).Value);
            // PayReturn without any query shows its no-parameters message.
            Assert.Contains("无返回参数", site.Get("Pay/PayReturn").Value);
            using (HttpClient client = site.Client())
                Assert.Contains("/Pay/WeiXinCode/" + id + "_", Post(client, "Pay/PayOrderDetail/" + id, "Pay/WeiXinpay_Click", new Dictionary<string, string> { { "orderid", id } }));
        }
    }
}
