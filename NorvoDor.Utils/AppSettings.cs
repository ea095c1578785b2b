/*
 * Reads the B2BConnectDB entry from the application's appSettings. Any exception raised while
 * reading is rethrown as a ConfigurationErrorsException, with the original exception kept as its
 * inner exception.
 */
using System;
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
                catch (Exception ex)
                {
                    throw new ConfigurationErrorsException("未找到配置信息！", ex);
                }

            }
        }
    }
}
