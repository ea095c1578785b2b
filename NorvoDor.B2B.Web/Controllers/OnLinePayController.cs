/*
 * Receives payment notifications that are posted back to the application. WXNotify hands the
 * request and response to NativeNotify. AliNotify reads the posted form, has AliPay.Notify verify
 * it, and loads the matching order through PayBusiness. It then checks the amount and seller,
 * calls PaySuccess, and writes "success" or "fail" straight to the response. Both actions return
 * null, so MVC adds nothing to what was written directly.
 */
using NorvoDor.B2B.Web.ActionFilters;
using System;
using System.Collections.Specialized;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.WxPayAPI;
using System.Collections.Generic;

namespace NorvoDor.B2B.Web.Controllers
{
    public class OnLinePayController : BaseController
    {
        /// <summary>
        /// Request validation is turned off so that the posted body is not rejected for containing
        /// markup-like characters.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult WXNotify()
        {
            NativeNotify nativeNotify = new NativeNotify(Request, Response); 
            nativeNotify.ProcessNotify();

            return null;
        }

        /// <summary>
        /// Copies every posted form field into a dictionary sorted by key, which is what
        /// AliPay.Notify.Verify receives.
        /// </summary>
        public SortedDictionary<string, string> GetRequestPost()
        {
            int i = 0;
            SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
            NameValueCollection coll;

            coll = Request.Form;

            String[] requestItem =coll.AllKeys;
            for (i = 0; i < requestItem.Length; i++)
            {
                sArray.Add(requestItem[i], Request.Form[requestItem[i]]);
            }

            return sArray;
        }

        [ValidateInput(false)]
        public ActionResult AliNotify()
        {
            LogUtils.LogToTxt("支付宝Notify开始");
            // This runs before the try block, so an exception while reading the form is not turned
            // into a "fail" reply.
            SortedDictionary<string, string> sArray = GetRequestPost();

            try
            {
                if (sArray.Count > 0)
                {
                    AliPay.Notify aliNotify = new AliPay.Notify();
                    // Verify receives the sorted fields together with the notify_id and sign
                    // values. Nothing below runs unless it returns true.
                    bool verifyResult = aliNotify.Verify(sArray, Request.Form["notify_id"], Request.Form["sign"]);

                    if (verifyResult)
                    {
                        string out_trade_no = Request.Form["out_trade_no"];
                        // The order number is the part of out_trade_no before the first
                        // underscore, so "A1001_2" gives "A1001". A value with no underscore is
                        // used whole.
                        var order_no = out_trade_no.Split('_')[0];

                        string trade_no = Request.Form["trade_no"];
                        string trade_status = Request.Form["trade_status"];
                        string seller_id = Request.Form["seller_id"];

                        // Convert.ToDecimal keeps the posted amount exact, and decimal equality
                        // ignores trailing zeros, so "100.00" matches a paytotal of 100.
                        decimal total_fee = Convert.ToDecimal(Request.Form["total_fee"]);
                        PayBusiness business = PayBusiness.GetInstance();
                        LogUtils.LogToTxt("支付宝Notify商户单号:" + out_trade_no);
                        var returnObj = business.GetPayOrderByID(order_no);
                        if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(returnObj))
                        {
                            LogUtils.LogToTxt("支付宝Notify异常,订单信息获取失败：" + returnObj.GetValue<string>("returnmessage"));
                            Response.Write("fail");
                            return null;
                        } 
                        returnObj = returnObj.GetValue<IHashObject>("data");
                        decimal amount = returnObj.GetValue<decimal>("paytotal");
                        // TRADE_FINISHED and TRADE_SUCCESS take identical branches. Any other
                        // status is answered with "fail" without touching the order.
                        if (Request.Form["trade_status"] == "TRADE_FINISHED")
                        {
                            // Both the amount and seller_id must match before PaySuccess runs. A
                            // mismatch in either one is answered with "fail".
                            if (total_fee ==amount && seller_id == AliPay.Config.seller_id)
                            {
                                LogUtils.LogToTxt("支付宝Notify匹配成功");
                                returnObj = business.PaySuccess(order_no);
                                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(returnObj))
                                {
                                    LogUtils.LogToTxt("支付宝Notify失败：" + returnObj.GetValue<string>("returnmessage"));
                                    Response.Write("fail");
                                    return null;
                                } 
                            }
                            else
                            {
                                LogUtils.LogToTxt("支付宝Notify失败：金额或seller_id不符");
                                Response.Write("fail");
                                return null;
                            }
                        }
                        else if (Request.Form["trade_status"] == "TRADE_SUCCESS")
                        {
                            if (total_fee == amount && seller_id == AliPay.Config.seller_id)
                            {
                                LogUtils.LogToTxt("支付宝Notify匹配成功");
                                returnObj = business.PaySuccess(order_no);
                                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(returnObj))
                                {
                                    LogUtils.LogToTxt("支付宝Notify失败：" + returnObj.GetValue<string>("returnmessage"));
                                    Response.Write("fail");
                                    return null;
                                } 
                            }
                            else
                            {
                                LogUtils.LogToTxt("支付宝Notify失败：金额或seller_id不符");
                                Response.Write("fail");
                                return null;
                            }
                        }
                        else
                        {
                            LogUtils.LogToTxt("支付宝Notify失败：交易状态不符");
                            Response.Write("fail");
                            return null;
                        }
                        LogUtils.LogToTxt("支付宝Notify支付成功");
                        // This is reached only when a known status matched and PaySuccess reported
                        // success.
                        Response.Write("success");
                    }
                    else
                    {
                        LogUtils.LogToTxt("支付宝Notify验证失败");
                        Response.Write("fail");
                    }
                }
                else
                {
                    LogUtils.LogToTxt("支付宝Notify无通知参数");
                    // An empty form gets a plain text message instead of "fail".
                    Response.Write("无通知参数");
                }
            }
            catch (Exception ex)
            {
                // Any exception from verification, the order lookup or PaySuccess is logged with
                // its stack trace and answered with "fail".
                LogUtils.LogToTxt("支付宝Notify异常");
                LogUtils.LogToTxt(ex.Message);
                LogUtils.LogToTxt(ex.StackTrace);
                Response.Write("fail");
                return null;
            }
            return null;
        }
    }
}
