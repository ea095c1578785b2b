using System;
using System.IO;
using System.Text;
using System.Web;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.WxPayAPI
{
    /// <summary>
    /// 扫码支付（模式二）的支付结果通知：读取微信POST的XML并验签，向微信查询订单确认已付款后
    /// 标记付款单已付（PaySuccess），再以XML应答 SUCCESS/FAIL
    /// </summary>
    public class NativeNotify
    {
        private HttpRequestBase request;
        private HttpResponseBase response;

        public NativeNotify(HttpRequestBase request, HttpResponseBase response)
        {
            this.request = request;
            this.response = response;
        }

        public void ProcessNotify()
        {
            WxPayData notifyData = new WxPayData();
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                LogUtils.LogToTxt("NativeNotify Receive data from WeChat : " + body);
                notifyData.FromXml(body);
            }
            catch (Exception ex)
            {
                //若签名错误，则立即返回结果给微信支付后台
                LogUtils.LogToTxt("NativeNotify Sign check error : " + ex.Message);
                Reply("FAIL", ex.Message);
                return;
            }

            if (!"SUCCESS".Equals(notifyData.GetValue("return_code")) || !"SUCCESS".Equals(notifyData.GetValue("result_code"))
                || !notifyData.IsSet("out_trade_no"))
            {
                LogUtils.LogToTxt("NativeNotify 支付结果不成功或商户订单号不存在");
                Reply("FAIL", "支付结果不成功");
                return;
            }
            string out_trade_no = notifyData.GetValue("out_trade_no").ToString();

            //查询订单，判断订单真实性
            WxPayData req = new WxPayData();
            req.SetValue("out_trade_no", out_trade_no);
            WxPayData res = WxPayApi.OrderQuery(req, 12);
            if (!"SUCCESS".Equals(res.GetValue("return_code")) || !"SUCCESS".Equals(res.GetValue("result_code"))
                || !"SUCCESS".Equals(res.GetValue("trade_state")))
            {
                LogUtils.LogToTxt("NativeNotify 订单查询失败：" + out_trade_no);
                Reply("FAIL", "订单查询失败");
                return;
            }

            IHashObject ret = PayBusiness.GetInstance().PaySuccess(out_trade_no.Split(new char[] { '_' })[0]);
            if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(ret))
            {
                LogUtils.LogToTxt("NativeNotify 付款失败：" + ret.GetValue<string>("returnmessage"));
                Reply("FAIL", ret.GetValue<string>("returnmessage"));
                return;
            }
            Reply("SUCCESS", "OK");
        }

        private void Reply(string code, string msg)
        {
            WxPayData res = new WxPayData();
            res.SetValue("return_code", code);
            res.SetValue("return_msg", msg ?? "");
            response.ContentType = "text/xml";
            response.Write(res.ToXml());
        }
    }
}
