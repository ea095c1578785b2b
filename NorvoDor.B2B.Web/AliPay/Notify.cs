using System;
using System.Collections.Generic;
using System.Web;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.WxPayAPI;

namespace NorvoDor.B2B.Web.AliPay
{
    /// <summary>
    /// 类名：Notify
    /// 功能：支付宝通知处理类：验证通知（异步通知与同步返回）的签名，并向支付宝网关确认 notify_id 确由支付宝发出
    /// </summary>
    public class Notify
    {
        /// <summary>
        /// 验证消息是否是支付宝发出的合法消息
        /// </summary>
        /// <param name="inputPara">通知返回的全部参数</param>
        /// <param name="notify_id">通知验证ID</param>
        /// <param name="sign">支付宝生成的签名结果</param>
        /// <returns>验证结果</returns>
        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            //获取返回时的签名验证结果
            string preSignStr = Submit.CreateLinkString(Submit.FilterPara(inputPara));
            // The signature is checked over the filtered parameters, joined in the key order kept
            // by SortedDictionary. Any change to this order or to the charset breaks the match.
            bool isSign = AlipayMD5.Verify(preSignStr, sign, Config.key, Config.input_charset);

            //获取是否是支付宝服务器发来的请求的验证结果
            string responseTxt = "false";
            // Without a notify_id, responseTxt stays "false" and verification fails however good
            // the signature is.
            if (!string.IsNullOrEmpty(notify_id)) responseTxt = GetResponseTxt(notify_id);

            // Both checks must pass: a valid signature alone is not enough.
            LogUtils.LogToTxt("支付宝验证：isSign=" + isSign + " responseTxt=" + responseTxt + " prestr=" + preSignStr);
            //isSign不是true，与安全校验码、请求时的参数格式（如：带自定义参数等）、编码格式有关
            //responseTxt不是true，与服务器设置问题、合作身份者ID、notify_id一分钟失效有关
            return responseTxt == "true" && isSign;
        }

        /// <summary>
        /// 获取是否是支付宝服务器发来的请求的验证结果（网关 service=notify_verify）
        /// </summary>
        private string GetResponseTxt(string notify_id)
        {
            string verify_url = Submit.GATEWAY_NEW + "service=notify_verify&partner=" + HttpUtility.UrlEncode(Config.partner)
                + "&notify_id=" + HttpUtility.UrlEncode(notify_id);
            try
            {
                // Only the exact reply "true" counts. Any other text fails the verification.
                return HttpService.Get(verify_url);
            }
            catch (Exception ex)
            {
                // A network error counts as "not from Alipay" rather than being thrown to the
                // notify handler.
                LogUtils.LogToTxt("支付宝notify_id验证失败：" + ex.Message);
                return "false";
            }
        }
    }
}
