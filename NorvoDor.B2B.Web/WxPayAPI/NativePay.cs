using System;
using System.Collections.Generic;
using System.Web;
using NorvoDor.Utils;


namespace NorvoDor.B2B.Web.WxPayAPI
{
    /// <summary>
    ///     统一支付接口类
    /// </summary>
    public class NativePay
    {
        /// <summary>
        /// 生成扫描支付模式一URL
        /// </summary>
        /// <param name="productId">商品ID</param>
        /// <returns>模式一URL</returns>
        public string GetPrePayUrl( string productId)
        {
            LogUtils.LogToTxt(this.GetType().ToString() + ":Native pay mode 1 url is producing...");
            var data = new WxPayData();
            data.SetValue("appid", WxPayConfig.APPID);//公众帐号id
            data.SetValue("mch_id", WxPayConfig.MCHID);//商户号
            data.SetValue("time_stamp", WxPayApi.GenerateTimeStamp());//时间戳
            data.SetValue("nonce_str", WxPayApi.GenerateNonceStr());//随机字符串
            data.SetValue("product_id", productId);//商品ID
            // The sign is computed after every other field is set, so all of them are in place
            // when MakeSign runs.
            data.SetValue("sign", data.MakeSign());//签名
            // GetValues yields a SortedDictionary, so the parameters appear in ascending key
            // order.
            string str = ToUrlParams(data.GetValues());//转换为URL串
            string url = "weixin://wxpay/bizpayurl?" + str;
            LogUtils.LogToTxt(this.GetType().ToString() + ":Get native pay mode 1 url : " + url);
            return url;
        }

        /// <summary>
        /// 生成直接支付url，支付url有效期为10分钟,模式二
        /// </summary>
        /// <param name="productId">产品ID</param>
        /// <param name="total">产品金额</param>
        public string GetPayUrl(string productId,decimal  total)
        {
            LogUtils.LogToTxt(this.GetType().ToString() + ":Native pay mode 2 url is producing...");

            WxPayData data = new WxPayData();
            data.SetValue("body", "付款单");//商品描述
            data.SetValue("attach", "付款单");//附加数据
            data.SetValue("out_trade_no", productId);//商家订单号
            // total_fee is in the smallest currency unit. The amount is first formatted to two
            // decimals, so 19.999 becomes "20.00" and then 2000, and 12.3 becomes 1230.
            data.SetValue("total_fee", Convert.ToInt32(Convert.ToDecimal(total.ToString("#0.00"))*100));//总金额
            data.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易起始时间
            // The order can be paid within ten minutes of the server's local time when the link is
            // made.
            data.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));//交易结束时间
            data.SetValue("goods_tag", "付款单");//商品标记
            data.SetValue("trade_type", "NATIVE");//交易类型
            data.SetValue("product_id", productId);//商品ID

            WxPayData result = WxPayApi.UnifiedOrder(data,12);//调用统一下单接口
             
            string url = result.GetValue("code_url").ToString();//获得统一下单接口返回的二维码链接
            LogUtils.LogToTxt(this.GetType().ToString() + " :Get native pay mode 2 url : " + url);
            return url;
        }

        //参数转为URL串
        private string ToUrlParams(SortedDictionary<String, object> map)
        {
            string buff = "";
            foreach (KeyValuePair<String, object> pair in map)
            {
                // Each pair is appended as key=value&, and the trailing & is trimmed. For example,
                // appid=a and mch_id=b give "appid=a&mch_id=b". Values are joined as they are,
                // without URL encoding.
                buff += pair.Key + "=" + pair.Value + "&";
            }
            buff = buff.Trim('&');
            return buff;
        }
    }
}
