/*
 * Holds the Alipay settings as static members. The partner ID, key and account ID come from
 * PayBusiness.Get_AliConfig on every property read. The callback URLs, charset, sign type, payment
 * type and service name are fixed when the type initializes. Each of the three properties fetches
 * the whole config again and rewrites all three backing fields, so reading any one of them
 * refreshes the others as well.
 */
using System.Web;
using Carpa.Web.Script;
using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.AliPay
{
    /// <summary>
    /// 类名：Config
    /// 功能：基础配置类
    /// 详细：设置帐户有关信息及返回路径
    /// 修改日期：2011-03-17
    /// 说明：
    /// 以下代码只是为了方便商户测试而提供的样例代码，商户可以根据自己网站的需要，按照技术文档编写,并非一定要使用该代码。
    /// 该代码仅供学习和研究支付宝接口使用，只是提供一个参考。
    /// </summary>
    public class Config
    {
        
       //↓↓↓↓↓↓↓↓↓↓请在这里配置您的基本信息↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓
        public static string JXCAccountid
        {
            get
            {
                // Each read calls the data layer again, and nothing cached is returned. Missing
                // entries come back as empty strings because of the "" defaults.
                PayBusiness business = PayBusiness.GetInstance();
                IHashObject returnObj = business.Get_AliConfig();
                _partner = returnObj.GetValue<string>("pid", "");
                _key = returnObj.GetValue<string>("shkey", "");
                _JXCAccountid = returnObj.GetValue<string>("accountid", "");
                return _JXCAccountid;
            }
        }
        // 合作身份者ID，以2088开头由16位纯数字组成的字符串
        public static string partner
        {
            // This getter runs the same three-field refresh as JXCAccountid and differs only in
            // which field it returns.
            get
            {
                PayBusiness business = PayBusiness.GetInstance();
                IHashObject returnObj = business.Get_AliConfig();
                _partner = returnObj.GetValue<string>("pid", "");
                _key = returnObj.GetValue<string>("shkey", "");
                _JXCAccountid = returnObj.GetValue<string>("accountid", "");
                return _partner;
            }
        }

        // 商户的私钥
        public static string key
        {
            // This getter also reloads on every read. Any fresh config value is returned, whatever
            // _key held before.
            get
            {
                PayBusiness business = PayBusiness.GetInstance();
                IHashObject returnObj = business.Get_AliConfig();
                _partner = returnObj.GetValue<string>("pid", "");
                _key = returnObj.GetValue<string>("shkey", "");
                _JXCAccountid = returnObj.GetValue<string>("accountid", "");
                return _key;
            }
        }

        /// <summary>
        /// These backing fields only hold the last values a getter loaded. Reading them does not
        /// reload anything.
        /// </summary>
        private static string _JXCAccountid = "";
        private static string _partner = "";
        /// <summary>
        /// Static initializers run in text order, so this line calls the partner getter once during
        /// type initialization. That call fills the three fields. The _key initializer that follows
        /// then sets _key back to "". seller_id keeps the partner value from that moment and does
        /// not follow later config changes.
        /// </summary>
        public static string seller_id = partner;
        private static string _key = "";

        /// <summary>
        /// Both URLs join SystemUrlPath as it is at type initialization with a fixed route.
        /// Changing the setting later does not change these fields.
        /// </summary>
        public static string notify_url = NorvoDor.B2B.Web.SysUtils.AppB2BSettings.SystemUrlPath+"/OnLinePay/AliNotify";
        public static string return_url = NorvoDor.B2B.Web.SysUtils.AppB2BSettings.SystemUrlPath+"/Pay/PayReturn";
        //签名方式 不需修改
        public static string sign_type = "MD5";
        //调试用，创建TXT日志文件夹路径
        public static string log_path = System.Web.HttpRuntime.AppDomainAppPath + "log\\";

        //字符编码格式 目前支持 gbk 或 utf-8
        public static string input_charset = "utf-8";




        //支付类型 ，无需修改
        public static string payment_type = "1";

        //调用的接口名，无需修改
        public static string service = "create_direct_pay_by_user";

        // 防钓鱼时间戳
        public static string anti_phishing_key = "";

        // 客户端的IP地址
        public static string exter_invoke_ip = "";

        //↑↑↑↑↑↑↑↑↑↑请在这里配置您的基本信息↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑
    }
}
