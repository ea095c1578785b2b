using System.Configuration;


namespace NorvoDor.Utils
{
    public class AppSettings
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string GetDbConnect
        {
            get 
            {
                try
                {
                   return System.Configuration.ConfigurationManager.AppSettings["B2BConnectDB"];
                }
                catch
                {
                    return "未找到配置信息！";
                }

            }
        }
    }
}
