/*
 * Handles the site's order settlement pages and payment steps. It lists settlement orders, shows
 * and voids them, takes manual payments with uploaded vouchers and commission-funded orders, and
 * serves WeChat QR payment and the Alipay browser return. Each action reads request values (mostly
 * through HashPageParams) and hands them to the single PayBusiness instance. It then renders a
 * view, returns a JSON envelope, or writes raw output. The WeChat and Alipay flows both read the
 * order id as the text before the first '_' of a compound id. The whole compound id is passed on
 * to the payment provider.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Collections.Specialized;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.DAL;
using NorvoDor.B2B.Web.ActionFilters;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.B2B.Web.WxPayAPI;
using NorvoDor.B2B.Web.AliPay;
using ThoughtWorks.QRCode.Codec;

namespace NorvoDor.B2B.Web.Controllers
{
    /// <summary>
    /// 订单结算控制器
    /// </summary>
    [UserAuthorize]
    public class PayController : BaseController
    {
        //订单列表每页显示数量
        private const int OrderListPagerSize = 15;


        /// <summary>
        /// 订单结算
        /// </summary>
        /// <returns></returns>
        public ActionResult PayOrderList()
        {
            // Query or form values are read through Request.Params, so either source works. A
            // missing status falls back to the 全部 member, and a missing page number falls back to
            // page 1.
            String orderstt = Request.Params["orderstt"];
            EnumUtils.PayOrder_Stt orderStt = EnumUtils.PayOrder_Stt.全部;
            String p = Request.Params["p"];
            // A non-numeric status makes Convert.ToInt32 throw FormatException. Any integer is
            // cast to the enum even if no member has that value.
            if (!String.IsNullOrEmpty(orderstt))
                orderStt = (EnumUtils.PayOrder_Stt)Convert.ToInt32(orderstt);
            if (String.IsNullOrEmpty(p))
            {
                p = "1";
            }
            PayBusiness business = PayBusiness.GetInstance();
            //用户信息
            IHashObject userInfo = business.GetUserPayInfo().GetValue<IHashObject>("infodata", new HashObject());
            //分页对象
            IHashObject tmpPage = new HashObject();
            // Both pager values come from the same requested page, so p=3 yields allpage 3 and
            // curpage 3. Real page counts are only produced later by PayOrderList_GetPageData.
            tmpPage.Add("allpage", Convert.ToInt32(p));
            tmpPage.Add("curpage", Convert.ToInt32(p));
            ViewBag.PageInfo = tmpPage;
            // The view model is the "infodata" part of the user pay info. When that key is absent,
            // an empty HashObject is used so the view never gets null.
            ViewData.Model = userInfo;
            ViewData["orderstt"] = orderStt;
            return View();
        }

        /// <summary>
        /// 订单结算详细
        /// </summary>
        /// <returns></returns>
        public ActionResult PayOrderDetail(String id)
        {
            // An empty id, or a lookup the return-object check rejects, sends the user back to the
            // list rather than rendering an empty detail page.
            if (String.IsNullOrEmpty(id))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            PayBusiness business = PayBusiness.GetInstance();
            IHashObject payOrder = business.GetPayOrderDetailByID(id);
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payOrder))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            // Only the "data" payload goes to the view. The surrounding status fields have already
            // been consumed by the check above.
            ViewData.Model = payOrder.GetValue<IHashObject>("data");
            return View();
        }

        /// <summary>
        /// 订单作废
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult PayOrder_Del()
        {
            IHashObject returnObject = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();
            // When the session check returns true, the envelope it filled through ref is sent as
            // plain JSON and the business layer is never called.
            if (IsLostSessionForJsonResult(ref returnObject))
                return Json(returnObject);
            IHashObject p = HashPageParams();
            PayBusiness business = PayBusiness.GetInstance();
            // The business result replaces the envelope entirely. The client therefore sees
            // whatever status and message PayOrder_Del returns for the "orderid" field.
            returnObject = business.PayOrder_Del(p.GetValue<String>("orderid"));
            return Json(returnObject, "text/html", JsonRequestBehavior.AllowGet);
        }

        #region 佣金转入发布订单

        /// <summary>
        /// 订单佣金转入
        /// </summary>
        /// <returns></returns>
        public ActionResult PayOrder_OgOrderList()
        {
            // The page renders with a single-page placeholder pager. The actual list is fetched
            // afterwards through PayOrder_OgOrderList_GetPageData.
            IHashObject tmpPage = new HashObject();
            tmpPage.Add("allpage", 1);
            tmpPage.Add("curpage", 1);
            ViewBag.PageInfo = tmpPage;
            return View();
        }

        /// <summary>
        /// 订单列表 - 獲取
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult PayOrderList_GetPageData()
        {
            IHashObject returnObject = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref returnObject))
                return Json(returnObject);
            // tmpPage starts empty and is filled through ref by GetOrderListPagerData. The filled
            // object is returned alongside the rows as "page", with a fixed page size of 15.
            IHashObject p = HashPageParams();
            IHashObject tmpPage = new HashObject();
            PayBusiness business = PayBusiness.GetInstance();
            IHashObjectList orderList = business.GetOrderListPagerData(p, OrderListPagerSize, ref tmpPage);
            returnObject.Add("list", orderList);
            returnObject.Add("page", tmpPage);
            // Responses use the text/html content type and permit GET, though the attribute limits
            // the action to POST.
            return Json(returnObject, "text/html", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 订单列表 - 佣金转入订单獲取 - 先作废列表状态
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult PayOrder_OgOrderList_GetPageData()
        {
            IHashObject returnObject = NorvoDor.Utils.AppUtils.ReturnObject.GetReturnObject();
            if (IsLostSessionForJsonResult(ref returnObject))
                return Json(returnObject);
            IHashObject p = HashPageParams();
            IHashObject tmpPage = new HashObject();
            PayBusiness business = PayBusiness.GetInstance();
            int psize;
            // The client may choose the page size. An empty "psize" uses the default of 15, "20"
            // gives 20, and a non-numeric value makes Convert.ToInt32 throw FormatException.
            string psize_str = p.GetValue<string>("psize", "");
            if (string.IsNullOrEmpty(psize_str))
                psize = OrderListPagerSize;
            else
                psize = Convert.ToInt32(psize_str);
            // The list and pager are filled the same way as in PayOrderList_GetPageData, but from
            // the commission-transfer query.
            IHashObjectList orderList = business.PayOrder_OgOrderList_GetPageData(p, psize, ref tmpPage);
            returnObject.Add("list", orderList);
            returnObject.Add("page", tmpPage);
            return Json(returnObject, "text/html", JsonRequestBehavior.AllowGet);
        }

        #endregion
        #region 在线支付

        /// <summary>
        /// 在线支付
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("PayOrder_paymentOrder")]
        public ActionResult PayOrder_paymentOrder(string id)
        {
            // The pager placeholder is set before the id check, so it is in ViewBag whichever
            // branch runs.
            IHashObject tmpPage = new HashObject();
            tmpPage.Add("allpage", 1);
            tmpPage.Add("curpage", 1);
            ViewBag.PageInfo = tmpPage;
            if (String.IsNullOrEmpty(id))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            PayBusiness business = PayBusiness.GetInstance();
            // The whole return object, not just its "data", becomes the model, so the view reads
            // its own fields out of the envelope.
            IHashObject payOrderReturnObject = business.GetPayOrderInfo(id);
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payOrderReturnObject))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            ViewData.Model = payOrderReturnObject;
            return View();
        }

        /// <summary>
        /// 独立保证金订单
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [ActionName("PayOrder_paymentOrder")]
        [HttpPost]
        public ActionResult PayOrder_paymentOrder()
        {
            IHashObject tmpPage = new HashObject();
            tmpPage.Add("allpage", 1);
            tmpPage.Add("curpage", 1);
            ViewBag.PageInfo = tmpPage;

            // The POST variant takes the id from the posted fields instead of the route. Otherwise
            // it matches the GET overload step for step, and both share the action name so they
            // render the same view.
            IHashObject p = HashPageParams();
            String id = p.GetValue<String>("id", "");
            if (String.IsNullOrEmpty(id))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            PayBusiness business = PayBusiness.GetInstance();
            IHashObject payOrderReturnObject = business.GetPayOrderInfo(id);
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payOrderReturnObject))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            ViewData.Model = payOrderReturnObject;
            return View();
        }

        /// <summary>
        /// 佣金转入发布订单
        /// </summary>
        /// <returns></returns>
        public ActionResult PayOrder_Advance()
        {
            PayBusiness business = PayBusiness.GetInstance();
            // No id is needed here. GetPayOrder_Advance builds the commission order itself, and
            // any rejected result sends the user back to the list.
            IHashObject payOrderReturnObject = business.GetPayOrder_Advance();
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payOrderReturnObject))
                return Redirect(AppB2BSettings.SystemUrlPath + "/Pay/PayOrderList");
            ViewData.Model = payOrderReturnObject;
            return View();
        }

        #region 文件上传
        /// <summary>
        /// 支付凭证文件上传
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken()]
        [HttpPost]
        public JsonResult FileUpload()
        {
            IHashObject p = HashPageParams();
            PayBusiness business = PayBusiness.GetInstance();
            // The posted fields and Request.Files are passed together, and the business layer
            // decides how the voucher is stored.
            IHashObject returnObject = business.FileUpload(p, Request.Files);
            // The text/html content type lets the result be read from a form-post upload target
            // rather than only through an XHR response.
            return Json(returnObject, "text/html");
        }
        #endregion

        /// <summary>
        /// 保存订单支付
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult SavePayMentOrder()
        {
            IHashObject p = HashPageParams();
            PayBusiness business = PayBusiness.GetInstance();
            // Unlike the list actions, there is no session check here; the business result is
            // returned as-is with the default JSON content type.
            IHashObject returnObject = business.SavePayMentOrder(p);

            return Json(returnObject);
        }


        /// <summary>
        /// 保存佣金转入订单
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult SavePayOrder_Advance()
        {
            IHashObject p = HashPageParams();
            PayBusiness business = PayBusiness.GetInstance();
            // This follows the same pattern as SavePayMentOrder, delegating to the
            // commission-order save.
            IHashObject returnObject = business.SavePayOrder_Advance(p);

            return Json(returnObject);
        }

        #endregion

        #region 微信支付

        /// <summary>
        /// 微信支付
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult WeiXinpay_Click()
        {
            IHashObject p = HashPageParams();
            // The view only receives the order id. It is expected to request the QR image from
            // WeiXinCode and then poll QueryOrderIsSuccess.
            String orderid = p.GetValue<String>("orderid");
            ViewData.Model = orderid;
            return View();
        }

        /// <summary>
        /// 獲取微信二維碼
        /// </summary>
        /// <param name="id">订单号＋支付業務標記</param>
        public ActionResult WeiXinCode(String id)
        {
            if (String.IsNullOrEmpty(id))
                throw new Exception("数据错误");
            // For example, "A123_2" gives orderid "A123", and an id without '_' is used whole. The
            // full id, suffix included, is what goes into the pay URL.
            String orderid = id.Split(new char[] { '_' })[0];
            PayBusiness business = PayBusiness.GetInstance();
            //订单信息
            IHashObject payorderdata = business.GetPayOrderByID(orderid);
            // "data" is read before the status check, so a failed lookup or a missing payload both
            // end up at the same exception.
            IHashObject payorder = payorderdata.GetValue<IHashObject>("data");
            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payorderdata) || payorder == null)
                throw new Exception("数据错误");
            // The amount charged comes from the stored order's paytotal, never from the request.
            Decimal paytotal = payorder.GetValue<Decimal>("paytotal");
            NativePay nativePay = new NativePay();
            String url = nativePay.GetPayUrl(id, paytotal);
            QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
            // The URL is encoded as bytes with medium error correction, and the scale of 4
            // enlarges each module to 4 pixels.
            qrCodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            qrCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            qrCodeEncoder.QRCodeVersion = 0;
            qrCodeEncoder.QRCodeScale = 4;
            // Encoding.Default is the process's default code page on .NET Framework, which matters
            // only if the URL contains non-ASCII characters.
            System.Drawing.Bitmap image = qrCodeEncoder.Encode(url, System.Text.Encoding.Default);
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // The bitmap is released once its PNG bytes are in the stream. ToArray copies them
            // out, so the browser receives a standalone image.
            image.Dispose();
            return File(ms.ToArray(), "image/png");
        }

        /// <summary>
        /// 查询订单是否成功 - 用于微信支付
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult QueryOrderIsSuccess()
        {
            IHashObject p = HashPageParams();
            PayBusiness business = PayBusiness.GetInstance();
            // The raw posted fields are passed on, and the success decision belongs to
            // QueryOrderIsSuccess in the business layer.
            IHashObject returnObject = business.QueryOrderIsSuccess(p);
            return Json(returnObject, "text/html", JsonRequestBehavior.AllowGet);
        }



        #endregion 微信支付



        #region 支付宝相关操作

        /// <summary>
        /// 提交支付
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Alipay_Click()
        {
            IHashObject p = HashPageParams();
            //订单ID
            String orderid = p.GetValue<String>("orderid");
            PayBusiness business = PayBusiness.GetInstance();
            //商户订单号
            String out_trade_no = p.GetValue<String>("out_trade_no");
            // "data" holds HTML produced by BtnAlipay_Click, which is written straight into the
            // response body.
            IHashObject returnObject = business.BtnAlipay_Click(orderid, out_trade_no);
            string Html = returnObject.GetValue<string>("data");
            Response.Write(Html);
            // MVC treats a null ActionResult as an empty result, so the written HTML is the whole
            // response.
            return null;
        }

        /// <summary>
        /// 获取所有Get过来的参数
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, string> GetRequestGet()
        {
            // Every query-string parameter is copied into a dictionary sorted by key with the
            // default string comparer. This is the key/value set that Notify.Verify checks against
            // the signature.
            int i = 0;
            SortedDictionary<string, string> sArray = new SortedDictionary<string, string>(); 
            NameValueCollection coll;
            //Load QueryString variables into NameValueCollection variable.
            coll = Request.QueryString;

            // Get names of all query string parameters into a string array.
            String[] requestItem = coll.AllKeys;

            for (i = 0; i < requestItem.Length; i++)
            {
                // A name repeated in the query string appears once, with its values comma-joined
                // by the NameValueCollection indexer.
                sArray.Add(requestItem[i], Request.QueryString[requestItem[i]]);
            }

            return sArray;
        }

        /// <summary>
        /// 页面通知方式
        /// </summary> 
        public ActionResult PayReturn()
        {
            //获取支付宝GET过来反馈信息
            SortedDictionary<string, string> sPara = GetRequestGet();

            // Defaults are set first so the view has an order id, total and code to show even when
            // a failure branch returns early.
            ViewBag.OrderID = "";
            ViewBag.Total = 0;
            ViewBag.OrderCode = "";

            // An empty query string skips verification and goes straight to the "no parameters"
            // message.
            if (sPara.Count > 0)//判断是否有带返回参数
            {
                Notify aliNotify = new Notify();
                // Nothing from the query string is acted on until Verify accepts the sorted
                // parameters together with notify_id and sign.
                bool verifyResult = aliNotify.Verify(sPara, Request.QueryString["notify_id"], Request.QueryString["sign"]);

                if (verifyResult)
                {
                    //商户订单号

                    string out_trade_no = Request.QueryString["out_trade_no"];
                    // out_trade_no carries the same "order_suffix" form as the WeChat id, so
                    // "A123_1" maps back to order "A123".
                    string orderid = out_trade_no.Split(new char[] { '_' })[0];

                    //支付宝交易号

                    string trade_no = Request.QueryString["trade_no"];

                    //交易状态
                    string trade_status = Request.QueryString["trade_status"];

                    // A missing total_fee converts to 0, and the text is parsed with the current
                    // culture.
                    Decimal total_fee = Convert.ToDecimal(Request.QueryString["total_fee"]);

                    ViewBag.OrderID = orderid;
                    ViewBag.Total = NorvoDor.B2B.Web.SysUtils.DecimalUtils.ClearDigitLastZero(total_fee);
                    PayBusiness business = PayBusiness.GetInstance();
                    IHashObject payOrder = business.GetPayOrderByID(orderid);
                    if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payOrder))
                    {
                        LogUtils.LogToTxt("支付宝同步回调异常,订单信息获取失败：" + payOrder.GetValue<string>("returnmessage"));
                        ViewBag.Msg = "支付失败，原因：订单信息获取失败";
                        return View();
                    }
                    payOrder = payOrder.GetValue<IHashObject>("data");
                    Decimal orderpaytotal = payOrder.GetValue<Decimal>("paytotal");
                    String ordercode = payOrder.GetValue<String>("ordercode");
                    ViewBag.OrderCode = ordercode;
                    if (Request.QueryString["trade_status"] == "TRADE_FINISHED" || Request.QueryString["trade_status"] == "TRADE_SUCCESS")
                    {
                        // Decimal equality ignores trailing zeros, so a returned 10.00 matches a
                        // stored 10.0. The amount must equal paytotal exactly before PaySuccess
                        // runs.
                        if (total_fee == orderpaytotal)
                        {
                            LogUtils.LogToTxt("支付宝同步回调匹配成功");
                            // Only this branch changes the order. Every other outcome just logs a
                            // reason and shows it through ViewBag.Msg.
                            IHashObject payResult = business.PaySuccess(orderid);
                            if (!NorvoDor.Utils.AppUtils.ReturnObject.CheckReturnObjectIsOk(payResult))
                            {
                                LogUtils.LogToTxt("支付宝同步回调失败：" + payResult.GetValue<string>("returnmessage"));
                                ViewBag.Msg = "支付失败，原因：" + payResult.GetValue<string>("returnmessage");
                                return View();
                            }


                        }
                        else
                        {
                            LogUtils.LogToTxt("支付宝同步回调失败：金额不符");
                            ViewBag.Msg = "支付失败，原因：金额不符";
                            return View();
                        }
                    }
                    else
                    {
                        // Statuses other than TRADE_FINISHED and TRADE_SUCCESS, including a
                        // missing status, are treated as failures without touching the order.
                        LogUtils.LogToTxt("支付宝同步回调失败：返回支付状态错误：" + Request.QueryString["trade_status"]);

                        ViewBag.Msg = "支付失败，原因：返回支付状态错误";
                        return View();
                    }
                }
                else
                {
                    LogUtils.LogToTxt("支付宝同步回调失败：验证失败：" + Request.QueryString["trade_status"]);

                    ViewBag.Msg = "支付失败，原因：验证失败";
                    return View();
                }
            }
            else
            {
                LogUtils.LogToTxt("支付宝同步回调失败：无返回参数：" + Request.QueryString["trade_status"]);

                ViewBag.Msg = "支付失败，原因：无返回参数";
                return View();
            }

            // This line is reached only after PaySuccess succeeds, so the view then renders with
            // ViewBag.Msg left unset.
            return View();
        }
        #endregion
    }
}
