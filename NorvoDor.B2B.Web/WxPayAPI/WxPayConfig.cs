/*
 * Supplies the WeChat Pay settings as static read-only properties. The app id, merchant number,
 * API key, app secret and receiving account come from PayBusiness through Get on every read. The
 * certificate path and gateway come from appSettings, the notify address is built from the site's
 * base path, and the server address comes from DNS. Nothing is cached, so each time MakeSign in
 * WxPayData reads KEY it makes a fresh Get_WxConfig call.
 */
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.WxPayAPI
{
    /// <summary>
    /// 微信支付配置：公众号、商户号、API密钥和收款账户取自数据库（pB2B_Pay_GetWxPay），每次读取都查询；
    /// 接口地址取自 Web.config appSettings 的 WxPayGateway
    /// </summary>
    public class WxPayConfig
    {
        //绑定支付的APPID
        public static string APPID { get { return Get("appid"); } }

        //商户号
        public static string MCHID { get { return Get("mchid"); } }

        //商户支付密钥，参考开户邮件设置
        public static string KEY { get { return Get("key"); } }

        //公众帐号secert（仅JSAPI支付的时候需要配置）
        public static string APPSECRET { get { return Get("appsecret"); } }

        //商户证书文件（相对站点根目录），仅退款等需要证书的接口使用
        public static string SSLCERT_PATH { get { return ConfigurationManager.AppSettings["WxPaySslCertPath"] ?? "cert/apiclient_cert.p12"; } }

        //微信付款收款的进销存账户
        public static string JXCAccountid { get { return Get("accountid"); } }

        //支付结果通知回调url，用于商户接收支付结果
        public static string NOTIFY_URL
        {
            get { return NorvoDor.B2B.Web.SysUtils.AppB2BSettings.SystemUrlPath + "/OnLinePay/WXNotify"; }
        }

        //商户系统后台机器IP（本机第一个IPv4地址）
        public static string IP
        {
            get
            {
                try
                {
                    // The first IPv4 address in the order DNS returns them wins; IPv6 addresses
                    // are skipped.
                    foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                        if (address.AddressFamily == AddressFamily.InterNetwork) return address.ToString();
                }
                catch (SocketException) { }
                // Reached when the host has no IPv4 address or the lookup throws a
                // SocketException; any other exception is not caught here.
                return "127.0.0.1";
            }
        }

        //接口地址，如 https://api.mch.weixin.qq.com/pay/ ，后接 unifiedorder、orderquery
        public static string GATEWAY
        {
            get { return ConfigurationManager.AppSettings["WxPayGateway"] ?? ""; }
        }

        /// <summary>
        /// Fetches the whole configuration on each call and picks one field, so reading APPID and
        /// then MCHID for one request fetches it twice.
        /// </summary>
        private static string Get(string name)
        {
            IHashObject returnObj = PayBusiness.GetInstance().Get_WxConfig();
            return returnObj.GetValue<string>(name, "");
        }
    }
}
