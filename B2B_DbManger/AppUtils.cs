/*
 * Holds process-wide database and web-service settings in static fields and hands out DbHelper
 * instances built from them. Callers set DataSource, Catalog, UserId and PassWord first. Each read
 * of DbConnection then composes a connection string from whatever those four hold at that moment,
 * and the parameterless CreateDbHelper uses that string.
 */
using System;
using System.Data.SqlClient;
using Carpa.Web.Script;

namespace B2B_DbManger
{
    public static class AppUtils
    {
        /// <summary>
        /// Overwritten by GetDbConn on every DbConnection read, so a value assigned through the
        /// setter is never what the getter returns.
        /// </summary>
        static string dbConnection = string.Empty;
        static string dataSource = string.Empty;
        static string catalog = string.Empty;
        static string userId = string.Empty;
        static string passWord = string.Empty;
        static string imgDir = string.Empty;
        /// <summary>
        /// Captured once when the class is first used, so later changes to the working directory do
        /// not move it; Log takes its default path from here.
        /// </summary>
        static string sysDir = Environment.CurrentDirectory;
        static string webName = "RWXB2B";
        static string serverName = "localhost";
        static string port = "80";
        static string dbId = string.Empty;

        /// <summary>
        /// 数据库服务器地址
        /// </summary>
        public static string DataSource
        {
            get { return AppUtils.dataSource; }
            set { AppUtils.dataSource = value; }
        }

        /// <summary>
        /// 操作数据库
        /// </summary>
        public static string Catalog
        {
            get { return AppUtils.catalog; }
            set { AppUtils.catalog = value; }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public static string UserId
        {
            get { return AppUtils.userId; }
            set { AppUtils.userId = value; }
        }

        /// <summary>
        /// 口令
        /// </summary>
        public static string PassWord
        {
            get { return passWord; }
            set { passWord = value; }
        }

        /// <summary>
        /// 数据库连接串
        /// </summary>
        public static string DbConnection
        {
            get { return GetDbConn(); }
            set { dbConnection = value; }
        }

        /// <summary>
        /// 当前应用程序所在路径
        /// </summary>
        public static string SysDir
        {
            get { return sysDir; }
        }

        public static string ImgDir
        {
            get { return imgDir; }
            set { imgDir = value; }
        }

        /// <summary>
        /// 版本ID，数据版本，软件版本
        /// </summary>
        public static string DbId
        {
            get { return dbId; }
            set { dbId = value; }
        }

        private static string GetDbConn()
        {
            // Values are inserted verbatim, e.g. srv, b2b, sa and pw give "Data Source=srv;Initial
            // Catalog=b2b;User Id = sa;Password =pw;", and unset fields leave empty values.
            dbConnection = string.Format("Data Source={0};Initial Catalog={1};User Id = {2};Password ={3};",
                DataSource, Catalog, UserId, PassWord);
            return dbConnection;
        }

        /// <summary>
        /// Web服务地址名称
        /// </summary>
        public static string WebName { get { return webName; } set { webName = value; } }
        public static string ServerName { get { return serverName; } set { serverName = value; } }
        public static string Port { get { return port; } set { port = value; } }

        /// <summary>
        /// Uses the connection string built from the current DataSource, Catalog, UserId and
        /// PassWord.
        /// </summary>
        public static DbHelper CreateDbHelper()
        {
            DbHelper dbHelper = null;
            // Any exception from constructing the helper is replaced by one with a fixed message,
            // and the original is not kept as its inner exception.
            try { dbHelper = new DbHelper(DbConnection); }
            catch (Exception) { throw new Exception("数据库连接错误！"); }
            return dbHelper;
        }

        /// <summary>
        /// Wraps failures the same way as the parameterless overload, but uses the caller's string
        /// and ignores the stored settings.
        /// </summary>
        public static DbHelper CreateDbHelper(string dbconn)
        {
            DbHelper dbHelper = null;
            try { dbHelper = new DbHelper(dbconn); }
            catch (Exception) { throw new Exception("数据库连接错误！"); }
            return dbHelper;
        }
    }
}
