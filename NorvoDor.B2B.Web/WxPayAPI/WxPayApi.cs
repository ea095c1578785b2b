using System;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.WxPayAPI
{
    /// <summary>
    /// 微信支付接口：统一下单、查询订单（商户平台v2 XML接口，MD5签名）
    /// </summary>
    public class WxPayApi
    {
        /// <summary>
        /// 统一下单：out_trade_no、body、total_fee、trade_type必填；补上公众号、商户号、回调地址、IP、随机串和签名
        /// </summary>
        public static WxPayData UnifiedOrder(WxPayData inputObj, int timeOut = 6)
        {
            string url = WxPayConfig.GATEWAY + "unifiedorder";
            //检测必填参数
            if (!inputObj.IsSet("out_trade_no")) throw new Exception("缺少统一支付接口必填参数out_trade_no！");
            if (!inputObj.IsSet("body")) throw new Exception("缺少统一支付接口必填参数body！");
            if (!inputObj.IsSet("total_fee")) throw new Exception("缺少统一支付接口必填参数total_fee！");
            if (!inputObj.IsSet("trade_type")) throw new Exception("缺少统一支付接口必填参数trade_type！");
            if (inputObj.GetValue("trade_type").ToString() == "NATIVE" && !inputObj.IsSet("product_id"))
                throw new Exception("统一支付接口中，缺少必填参数product_id！trade_type为NATIVE时，product_id为必填参数！");

            if (!inputObj.IsSet("notify_url")) inputObj.SetValue("notify_url", WxPayConfig.NOTIFY_URL);//异步通知url
            inputObj.SetValue("appid", WxPayConfig.APPID);//公众账号ID
            inputObj.SetValue("mch_id", WxPayConfig.MCHID);//商户号
            inputObj.SetValue("spbill_create_ip", WxPayConfig.IP);//终端ip
            inputObj.SetValue("nonce_str", GenerateNonceStr());//随机字符串
            inputObj.SetValue("sign", inputObj.MakeSign());//签名
            return Call(inputObj, url, timeOut);
        }

        /// <summary>
        /// 查询订单：out_trade_no、transaction_id至少填一个
        /// </summary>
        public static WxPayData OrderQuery(WxPayData inputObj, int timeOut = 6)
        {
            string url = WxPayConfig.GATEWAY + "orderquery";
            if (!inputObj.IsSet("out_trade_no") && !inputObj.IsSet("transaction_id"))
                throw new Exception("订单查询接口中，out_trade_no、transaction_id至少填一个！");
            inputObj.SetValue("appid", WxPayConfig.APPID);//公众账号ID
            inputObj.SetValue("mch_id", WxPayConfig.MCHID);//商户号
            inputObj.SetValue("nonce_str", GenerateNonceStr());//随机字符串
            inputObj.SetValue("sign", inputObj.MakeSign());//签名
            return Call(inputObj, url, timeOut);
        }

        private static WxPayData Call(WxPayData inputObj, string url, int timeOut)
        {
            string xml = inputObj.ToXml();
            LogUtils.LogToTxt("WxPayApi request : " + url + " " + xml);
            string response = HttpService.Post(xml, url, false, timeOut);
            LogUtils.LogToTxt("WxPayApi response : " + response);
            WxPayData result = new WxPayData();
            result.FromXml(response);
            return result;
        }

        /// <summary>
        /// 生成时间戳，标准北京时间，时区为东八区，自1970年1月1日 0点0分0秒以来的秒数
        /// </summary>
        public static string GenerateTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// 生成随机串，随机串包含字母或数字
        /// </summary>
        public static string GenerateNonceStr()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
