// Stand-in for the two billing services the web shop pays through, on 127.0.0.1 only:
//  - WeChat Pay (merchant API v2, XML, MD5 sign; https://api.mch.weixin.qq.com/pay/):
//      POST /pay/unifiedorder  checks the sign, keeps the trade unpaid (NOTPAY), answers a code_url;
//      POST /pay/orderquery    checks the sign, answers the trade_state (NOTPAY until paid).
//  - Alipay (MAPI create_direct_pay_by_user, MD5 sign; https://mapi.alipay.com/gateway.do?):
//      GET|POST /gateway.do    the cashier: checks the sign, keeps the trade unpaid and shows it
//                              as waiting for payment (WAIT_BUYER_PAY);
//      GET /gateway.do?service=notify_verify&partner=&notify_id=   "true" for a notify_id it issued.
// No payment ever happens by itself. Only a test's own call marks a trade paid:
//      POST /_test/pay?out_trade_no=X[&notify=0]
//   WeChat: the query then answers SUCCESS, and (unless notify=0) the signed result notify is
//           posted to the trade's notify_url; the body answered is the shop's reply.
//   Alipay: the signed notify is posted to notify_url (unless notify=0; the shop's reply comes back
//           in the header X-Notify-Reply) and the caller (the browser) is sent to return_url with
//           the signed return parameters (302).
// The partner, merchant and keys are those of stubs/erp/seed_pay.sql.
// usage: mono PayGate.exe [port]   (default 8070)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace PayGate
{
    class Trade
    {
        public string Kind, OutTradeNo, TotalFee, NotifyUrl, ReturnUrl, TransactionId;
        public bool Paid;
    }

    static class Program
    {
        const string AliPartner = "2088000000000001", AliKey = "alipaystandinmd5key0000000000001";
        const string WxAppId = "wxstandin0000001", WxMchId = "1900000001", WxKey = "wxpaystandinapikey00000000000001";

        static readonly ConcurrentDictionary<string, Trade> trades = new ConcurrentDictionary<string, Trade>();
        static readonly ConcurrentDictionary<string, bool> notifyIds = new ConcurrentDictionary<string, bool>();
        static int seq;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8070;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("paygate: http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                NameValueCollection query = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                if (path == "/pay/unifiedorder") Reply(context, 200, "text/xml", WxUnifiedOrder(body));
                else if (path == "/pay/orderquery") Reply(context, 200, "text/xml", WxOrderQuery(body));
                else if (path == "/gateway.do")
                {
                    NameValueCollection fields = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);
                    if (context.Request.HttpMethod == "POST") fields.Add(HttpUtility.ParseQueryString(body, Encoding.UTF8));
                    if (fields["service"] == "notify_verify")
                        Reply(context, 200, "text/plain", fields["partner"] == AliPartner && notifyIds.ContainsKey(fields["notify_id"] ?? "") ? "true" : "false");
                    else AliCashier(context, fields);
                }
                else if (path == "/_test/pay") TestPay(context, query);
                else if (path == "/") Reply(context, 200, "text/plain", "paygate");
                else Reply(context, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { Reply(context, 500, "text/plain", ex.Message); } catch { }
            }
        }

        static void Reply(HttpListenerContext context, int status, string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // ---- WeChat Pay: sign = upper MD5 of the ASCII-sorted non-empty k=v&... (without sign) + "&key=KEY"
        static string WxSign(IDictionary<string, string> values)
        {
            string link = string.Join("&", values.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value))
                                                 .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
            return Md5Hex(link + "&key=" + WxKey).ToUpper();
        }

        static Dictionary<string, string> FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.Name, e => e.InnerText);
        }

        static string ToXml(IDictionary<string, string> values)
        {
            return "<xml>" + string.Concat(values.Select(kv => "<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">")) + "</xml>";
        }

        static string WxSigned(Dictionary<string, string> values)
        {
            values["nonce_str"] = Guid.NewGuid().ToString("N");
            values["sign"] = WxSign(values);
            return ToXml(values);
        }

        static string WxFail(string msg)
        {
            return ToXml(new Dictionary<string, string> { { "return_code", "FAIL" }, { "return_msg", msg } });
        }

        static string WxCheck(Dictionary<string, string> req)
        {
            if (!req.ContainsKey("sign") || req["sign"] != WxSign(req)) return "签名错误";
            if (req.GetValueOrDefault("appid") != WxAppId || req.GetValueOrDefault("mch_id") != WxMchId) return "appid或mch_id错误";
            return null;
        }

        static string GetValueOrDefault(this IDictionary<string, string> d, string key)
        {
            string v; return d.TryGetValue(key, out v) ? v : null;
        }

        static string WxUnifiedOrder(string body)
        {
            Dictionary<string, string> req = FromXml(body);
            string error = WxCheck(req);
            if (error != null) return WxFail(error);
            // product_id is not among the required keys, whereas WeChat Pay requires it when
            // trade_type is NATIVE.
            foreach (string key in new[] { "out_trade_no", "body", "total_fee", "trade_type", "notify_url", "spbill_create_ip", "nonce_str" })
                if (string.IsNullOrEmpty(req.GetValueOrDefault(key))) return WxFail("缺少参数" + key);
            int fee;
            if (!int.TryParse(req["total_fee"], out fee) || fee <= 0) return WxFail("total_fee错误");
            Trade trade = trades.GetOrAdd(req["out_trade_no"], k => new Trade { Kind = "wx", OutTradeNo = k });
            if (trade.Kind != "wx" || (trade.TotalFee != null && trade.TotalFee != req["total_fee"]))
                return WxSigned(new Dictionary<string, string> { { "return_code", "SUCCESS" }, { "return_msg", "OK" }, { "appid", WxAppId },
                    { "mch_id", WxMchId }, { "result_code", "FAIL" }, { "err_code", "OUT_TRADE_NO_USED" }, { "err_code_des", "商户订单号重复" } });
            trade.TotalFee = req["total_fee"];
            trade.NotifyUrl = req["notify_url"];
            return WxSigned(new Dictionary<string, string> {
                { "return_code", "SUCCESS" }, { "return_msg", "OK" }, { "appid", WxAppId }, { "mch_id", WxMchId },
                { "result_code", "SUCCESS" }, { "prepay_id", "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref seq) },
                { "trade_type", "NATIVE" }, { "code_url", "weixin://wxpay/bizpayurl?pr=" + Md5Hex(trade.OutTradeNo).Substring(0, 7) } });
        }

        static string WxOrderQuery(string body)
        {
            Dictionary<string, string> req = FromXml(body);
            string error = WxCheck(req);
            if (error != null) return WxFail(error);
            Trade trade;
            Dictionary<string, string> res = new Dictionary<string, string> { { "return_code", "SUCCESS" }, { "return_msg", "OK" }, { "appid", WxAppId }, { "mch_id", WxMchId } };
            if (!trades.TryGetValue(req.GetValueOrDefault("out_trade_no") ?? "", out trade) || trade.Kind != "wx")
            {
                res["result_code"] = "FAIL"; res["err_code"] = "ORDERNOTEXIST"; res["err_code_des"] = "此交易订单号不存在";
                return WxSigned(res);
            }
            res["result_code"] = "SUCCESS";
            // A paid trade is answered without openid, time_end or bank_type, which WeChat Pay's
            // query also returns for a SUCCESS trade.
            res["out_trade_no"] = trade.OutTradeNo;
            res["total_fee"] = trade.TotalFee;
            res["trade_state"] = trade.Paid ? "SUCCESS" : "NOTPAY";
            res["trade_state_desc"] = trade.Paid ? "支付成功" : "订单未支付";
            if (trade.Paid) res["transaction_id"] = trade.TransactionId;
            return WxSigned(res);
        }

        // ---- Alipay: sign = lower MD5 of the sorted non-empty k=v&... (without sign, sign_type) + key
        static string AliSign(IEnumerable<KeyValuePair<string, string>> values)
        {
            string link = string.Join("&", values.Where(kv => kv.Key != "sign" && kv.Key != "sign_type" && !string.IsNullOrEmpty(kv.Value))
                                                 .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
            return Md5Hex(link + AliKey);
        }

        static void AliCashier(HttpListenerContext context, NameValueCollection fields)
        {
            Dictionary<string, string> req = fields.AllKeys.Where(k => k != null).ToDictionary(k => k, k => fields[k]);
            string error = null;
            // Only seller_id is accepted as the seller, whereas Alipay also accepts seller_email
            // in its place. payment_type and _input_charset go unchecked.
            if (req.GetValueOrDefault("sign_type") != "MD5" || req.GetValueOrDefault("sign") != AliSign(req)) error = "ILLEGAL_SIGN";
            else if (req.GetValueOrDefault("service") != "create_direct_pay_by_user") error = "ILLEGAL_SERVICE";
            else if (req.GetValueOrDefault("partner") != AliPartner) error = "ILLEGAL_PARTNER";
            else if (req.GetValueOrDefault("seller_id") != AliPartner) error = "ILLEGAL_SELLER";
            else foreach (string key in new[] { "out_trade_no", "subject", "total_fee", "notify_url", "return_url" })
                    if (string.IsNullOrEmpty(req.GetValueOrDefault(key))) error = "ILLEGAL_ARGUMENT";
            if (error != null)
            {
                Reply(context, 200, "text/html", "<html><body><h1>支付宝 - 错误</h1><p>错误代码 " + error + "</p></body></html>");
                return;
            }
            Trade trade = trades.GetOrAdd(req["out_trade_no"], k => new Trade { Kind = "ali", OutTradeNo = k });
            if (trade.Kind == "ali")
            {
                trade.TotalFee = req["total_fee"];
                trade.NotifyUrl = req["notify_url"];
                trade.ReturnUrl = req["return_url"];
            }
            Reply(context, 200, "text/html", "<html><head><meta charset=\"utf-8\" /><title>支付宝收银台</title></head><body>"
                + "<h1>支付宝收银台（替身）</h1><p>订单号 <span id=\"out_trade_no\">" + HttpUtility.HtmlEncode(trade.OutTradeNo) + "</span></p>"
                + "<p>" + HttpUtility.HtmlEncode(req["subject"]) + " 金额 <span id=\"total_fee\">" + HttpUtility.HtmlEncode(trade.TotalFee) + "</span> 元</p>"
                + "<p>状态 <span id=\"trade_status\">" + (trade.Paid ? "TRADE_SUCCESS" : "WAIT_BUYER_PAY") + "</span></p></body></html>");
        }

        static Dictionary<string, string> AliResult(Trade trade, string notifyType)
        {
            string notifyId = Guid.NewGuid().ToString("N");
            notifyIds[notifyId] = true;
            Dictionary<string, string> values = new Dictionary<string, string> {
                { "is_success", "T" }, { "notify_id", notifyId }, { "notify_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "notify_type", notifyType }, { "out_trade_no", trade.OutTradeNo }, { "trade_no", trade.TransactionId },
                { "trade_status", "TRADE_SUCCESS" }, { "total_fee", trade.TotalFee }, { "seller_id", AliPartner },
                { "payment_type", "1" }, { "subject", "管家婆服装付款单" }, { "sign_type", "MD5" } };
            values["sign"] = AliSign(values);
            return values;
        }

        static string Post(string url, string contentType, string body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = contentType;
                request.Timeout = 60000;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd().Trim();
            }
            catch (Exception ex)
            {
                Console.WriteLine("notify to " + url + " failed: " + ex.Message);
                return "";
            }
        }

        static void TestPay(HttpListenerContext context, NameValueCollection query)
        {
            Trade trade;
            if (!trades.TryGetValue(query["out_trade_no"] ?? "", out trade))
            {
                Reply(context, 404, "text/plain", "no such trade");
                return;
            }
            bool notify = query["notify"] != "0";
            if (!trade.Paid)
            {
                trade.TransactionId = (trade.Kind == "wx" ? "4200" : "2025") + DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref seq).ToString("D6");
                trade.Paid = true;
            }
            if (trade.Kind == "wx")
            {
                string reply = "";
                // The notify is posted once and the shop's reply is only passed back. WeChat Pay
                // repeats the notify until the shop answers SUCCESS.
                if (notify)
                    reply = Post(trade.NotifyUrl, "text/xml", WxSigned(new Dictionary<string, string> {
                        { "return_code", "SUCCESS" }, { "result_code", "SUCCESS" }, { "appid", WxAppId }, { "mch_id", WxMchId },
                        { "openid", "ostandin" }, { "trade_type", "NATIVE" }, { "bank_type", "CFT" }, { "fee_type", "CNY" },
                        { "total_fee", trade.TotalFee }, { "cash_fee", trade.TotalFee }, { "out_trade_no", trade.OutTradeNo },
                        { "transaction_id", trade.TransactionId }, { "time_end", DateTime.Now.ToString("yyyyMMddHHmmss") } }));
                Reply(context, 200, "text/plain", reply);
                return;
            }
            string notifyReply = "";
            // The notify is posted once. Alipay keeps repeating it until the shop answers
            // "success".
            if (notify)
                notifyReply = Post(trade.NotifyUrl, "application/x-www-form-urlencoded",
                    string.Join("&", AliResult(trade, "trade_status_sync").Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8))));
            string returnQuery = string.Join("&", AliResult(trade, "trade_status_sync").Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8)));
            string location = trade.ReturnUrl + (trade.ReturnUrl.Contains("?") ? "&" : "?") + returnQuery;
            context.Response.Headers["X-Notify-Reply"] = HttpUtility.UrlEncode(notifyReply);
            context.Response.RedirectLocation = location;
            Reply(context, 302, "text/plain", notifyReply);
        }
    }
}
