/*
 * Gathers shared helpers: login-user and message singletons, database helpers, CUID keys,
 * reversible password scrambling and the site's base URL. CreateDbHelper depends on CheckSqlConn
 * reporting failure as a returndata value below zero.
 */
using System;
using System.Web;
using Carpa.Web.Script;

namespace NorvoDor.Utils
{
    public class AppUtils
    {
        public static LoginUserInfo UserInfo
        {
            get { return LoginUserInfo.GetInstance(); }
        }

        /// <param name="connStr">为空则使用webconfig中APPSETTING中的连接字符串</param>
        public static DbHelper CreateDbHelper(string connStr = "")
        {
            // An empty string falls back to the configured connection without a probe. Only a
            // caller-supplied string is test-opened first, and its message is thrown.
            if(string.IsNullOrEmpty(connStr))
                connStr = AppSettings.GetDbConnect;
            else
            {//校验动态连接

                IHashObject objCheck = CheckSqlConn(connStr);
                if (objCheck.GetValue<int>("returndata", -1) < 0)
                    throw new Exception(objCheck.GetValue<string>("returnmessage", ""));
            }
            
            try
            {
                return new DbHelper(connStr, true);
            }
            catch (Exception)
            {
                // Any constructor failure becomes one generic message, and the original exception
                // is dropped.
                throw new Exception("数据库连接失败！");
            }
        }

        /// <summary>
        /// 连接字符串
        /// </summary>
        /// <param name="Conn"></param>
        /// <returns></returns>
        public static IHashObject CheckSqlConn(string Conn)
        {
            System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection();
            sqlConn.ConnectionString = Conn;
            // The connection is only opened and closed as a probe. Any failure returns -1 with the
            // driver message appended, and success returns 0 and "ok".
            try
            {
                sqlConn.Open();
                sqlConn.Close();
                return new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "ok" });
            }
            catch (Exception ex)
            {
                return new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { -1, "连接字符串不正确或数据库未开启" + ex.Message });
            }
        }

        #region 提示信息

        public static ReturnObject ReturnObject
        {
            get { return ReturnObject.GetInstance(); }

        }

        #endregion

        #region 主键CUID生成
        /// <summary>
        /// GetCuid
        /// </summary>
        /// <returns></returns>
        public static string GetCuid()
        {
            // The flag is set on every call before a new value is generated.
            Cuid.ForSqlServer = true;

            return Cuid.NewCuid().ToString();
        }
        #endregion
        #region web密码加密、解密
        /// <summary>
        /// web密码加密、解密
        /// </summary>
        /// <param name="str">需要加密、解密的字符串</param>
        /// <param name="encodeType">加密类型：加密 1;解密-1</param>
        /// <returns></returns>
        public static string SysPassWord(string str, int encodeType = 1)
        {
            #region 默认值
            string encodeKey1 = "PLACEHOLDER_ENCODE_KEY", encodeKey2 = "PART2";
            string strResult = "", encodeKey = encodeKey1 + encodeKey2;
            int nLenEncodeKey = encodeKey.Length;
            #endregion
            if (str == "")
                return str;
            else
            {
                //解密
                if (encodeType == -1)
                {
                    // Drops the first and last characters, the '|' markers added by encryption, so
                    // that key positions line up. Input shorter than two characters makes
                    // Substring throw.
                    string s = str.Substring(1, str.Length - 2);
                    for (int i = 0; i < s.Length; i++)
                    {
                        char c = s[i];
                        // The key repeats by position, i modulo its length, in both directions.
                        char e = encodeKey[i % nLenEncodeKey];
                        int r = (int)c - (int)e;
                        if (r < 0)
                        {
                            // A negative difference is wrapped by adding 128, which undoes the
                            // subtraction made during encoding.
                            strResult += (char)(r + 128);
                        }
                        else
                        {
                            strResult += (char)r;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < str.Length; i++)
                    {
                        char c = str[i];
                        char e = encodeKey[i % nLenEncodeKey];
                        int r = (int)c + (int)e;
                        // For an ASCII character, a sum above 127 is reduced by 128. For example,
                        // char 100 with key char 80 gives 180, stored as 52. Decoding gives 52-80
                        // = -28, and adding 128 restores 100.
                        if (r > 127 && c < 128)
                        {
                            strResult += (char)(r - 128);
                        }
                        else
                        {
                            strResult += (char)r;
                        }
                    }
                    strResult = '|' + strResult + '|';
                }
                return strResult;
            }
         }

        #endregion
        #region 获取应用程序路径
        /// <summary>
        /// 获取应用程序路径
        /// </summary>
        public static string ApplicationUrl()
        {
            // A root path "/" becomes empty, so no double slash is produced. The result is the
            // scheme, host and port followed by the virtual path. This needs a current HTTP
            // request.
            string appPath = (System.Web.HttpContext.Current.Request.ApplicationPath == "/") ? "" : System.Web.HttpContext.Current.Request.ApplicationPath;
            return System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + appPath;
        }

        #endregion
    }
}
