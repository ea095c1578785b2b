using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web;

namespace NorvoDor.B2B.Web.AliPay
{
    /// <summary>
    /// 类名：Submit
    /// 功能：支付宝即时到账接口请求提交类：过滤空值、按参数名排序签名（MD5），生成提交到支付宝网关的表单
    /// 网关地址取自 Web.config appSettings 的 AliPayGateway（如 https://mapi.alipay.com/gateway.do? ）
    /// </summary>
    public class Submit
    {
        //支付宝网关地址
        public static string GATEWAY_NEW
        {
            get { return ConfigurationManager.AppSettings["AliPayGateway"] ?? ""; }
        }

        /// <summary>
        /// 除去数组中的空值和签名参数（sign、sign_type）
        /// </summary>
        internal static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre)
            {
                if (temp.Key.ToLower() != "sign" && temp.Key.ToLower() != "sign_type" && !string.IsNullOrEmpty(temp.Value))
                    dicArray.Add(temp.Key, temp.Value);
            }
            return dicArray;
        }

        /// <summary>
        /// 把数组所有元素，按照“参数=参数值”的模式用“&amp;”字符拼接成字符串
        /// </summary>
        internal static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray)
                prestr.Append(temp.Key + "=" + temp.Value + "&");
            if (prestr.Length > 0) prestr.Remove(prestr.Length - 1, 1);
            return prestr.ToString();
        }

        /// <summary>
        /// 生成要请求给支付宝的参数数组：过滤后加上 sign 与 sign_type
        /// </summary>
        private static Dictionary<string, string> BuildRequestPara(SortedDictionary<string, string> sParaTemp)
        {
            Dictionary<string, string> sPara = FilterPara(sParaTemp);
            string mysign = AlipayMD5.Sign(CreateLinkString(sPara), Config.key, Config.input_charset);
            sPara.Add("sign", mysign);
            sPara.Add("sign_type", Config.sign_type);
            return sPara;
        }

        /// <summary>
        /// 建立请求，以表单HTML形式构造（默认）
        /// </summary>
        /// <param name="sParaTemp">请求参数数组</param>
        /// <param name="strMethod">提交方式。两个值可选：post、get</param>
        /// <param name="strButtonValue">确认按钮显示文字</param>
        /// <returns>提交表单HTML文本</returns>
        public static string BuildRequest(SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
        {
            Dictionary<string, string> dicPara = BuildRequestPara(sParaTemp);

            StringBuilder sbHtml = new StringBuilder();
            sbHtml.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + HttpUtility.HtmlAttributeEncode(GATEWAY_NEW + "_input_charset=" + Config.input_charset)
                + "' method='" + strMethod.ToLower().Trim() + "'>");
            foreach (KeyValuePair<string, string> temp in dicPara)
                sbHtml.Append("<input type='hidden' name='" + temp.Key + "' value='" + HttpUtility.HtmlAttributeEncode(temp.Value) + "'/>");
            //submit按钮控件请不要含有name属性
            sbHtml.Append("<input type='submit' value='" + HttpUtility.HtmlAttributeEncode(strButtonValue) + "'/></form>");
            sbHtml.Append("<script>document.forms['alipaysubmit'].submit();</script>");
            return sbHtml.ToString();
        }
    }
}
