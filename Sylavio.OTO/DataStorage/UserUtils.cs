/*
 * UserUtils turns a login key into a UserLogin record, keeping records in the ASP.NET cache and
 * loading them through FileData.GetUser on a miss. GetUser is the single lookup path: a miss
 * builds the record from the file row and caches it for ExpiryMinutes, and the Get* helpers each
 * call it and return "" when the key is unknown. UserLogin is a plain holder of six string
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Sylavio.OTO.FileData;
using Carpa.Web.Script;

namespace Sylavio.OTO.DataStorage
{
    public class UserUtils
    {
        /// <summary>
        /// Counted from the moment Add runs, not from the last access.
        /// </summary>
        public const double ExpiryMinutes = 20;
        /// <summary>
        /// Absolute expiry with no sliding window, so an entry expires at a fixed time even while
        /// it is in use.
        /// </summary>
        public static void Add(string key, UserLogin user)
        {
            // Cache.Add does not replace an entry that already exists under the key, so updating a
            // record needs Remove first.
            HttpContext.Current.Cache.Add(key, user, null, DateTime.Now.AddMinutes(ExpiryMinutes),
                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
        }

        public static void Remove(string key)
        {
            // After removal, the next GetUser for this key reloads the record from the file.
            HttpContext.Current.Cache.Remove(key);
        }

        /// <summary>
        /// For example, the first call with key "k" misses, reads the file and caches the record;
        /// calls in the next 20 minutes return that same cached instance, so changing its
        /// properties changes what every caller sees.
        /// </summary>
        public static UserLogin GetUser(string key)
        {
            UserLogin ul = null;
            if (HttpContext.Current.Cache[key] == null)
            {
                ul = GetUserFromFile(key);
                // Unknown keys are never cached, so each lookup of one reads the file again.
                if (ul == null) return null;
                Add(key, ul);
            }
            else
            {
                ul = (UserLogin)HttpContext.Current.Cache[key];
            }
            return ul;
        }

        /// <summary>
        /// Each of these helpers does a full GetUser lookup; an unknown key gives "", while a known
        /// user can still return null for an unset property.
        /// </summary>
        public static string GetUserID(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.UserID;
        }

        public static string GetBizID(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.BizID;
        }

        public static string GetAcntID(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.AcntID;
        }

        public static string GetDBCon(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.DBConString;
        }

        public static string GetPlugID(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.PlugID;
        }

        public static string GetWhsID(string key)
        {
            UserLogin ul = GetUser(key);
            if (ul == null) return "";
            return ul.WhsID;
        }

        /// <summary>
        /// Reads only the first row of Sylavio_UserLogin whatever the key is; key is copied into
        /// UserID only.
        /// </summary>
        private static UserLogin GetUserFromDBServer(string key)
        {
            // Reads the data file directly instead of using DataUtilsType.DBConString, so the
            // StorageDBConString switch has no effect here.
            string tmpdbcon = ConnectionStrings.GetDBConnectString();

            try
            {
                using (DbHelper db = new DbHelper(tmpdbcon))
                {
                    string cmdstr = "Select * from Sylavio_UserLogin";
                    var ud = db.SelectFirstRow(cmdstr);
                    if (ud == null) return null;

                    return new UserLogin()
                    {
                        UserID = key,
                        BizID = ud.GetValue<string>("bizid"),
                        AcntID = ud.GetValue<string>("acntid"),
                        DBConString = ud.GetValue<string>("dbcon"),
                        PlugID = ud.GetValue<string>("plugid"),
                        WhsID = ud.GetValue<string>("whsid")
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        private static UserLogin GetUserFromFile(string key)
        {
            var ud = FileData.FileData.GetUser(key, false);
            if (ud == null) return null;

            // BizID and WhsID are fixed at "1" and "0", and PlugID repeats the AcntID column.
            return new UserLogin()
            {
                UserID = key,
                BizID = "1",
                AcntID = ud["AcntID"].ToString(),
                DBConString = ud["DBString"].ToString(),
                PlugID = ud["AcntID"].ToString(),
                WhsID = "0"
            };
        }
    }

    public class UserLogin
    {
        public string UserID { get; set; }

        public string BizID { get; set; }

        public string AcntID { get; set; }

        public string DBConString { get; set; }

        public string PlugID { get; set; }

        public string WhsID { get; set; }

        public UserLogin()
        {

        }

        /// <summary>
        /// The order of the parameters differs from the order of the properties: plugid and whsid
        /// come before dbconstring, which is last.
        /// </summary>
        public UserLogin(string userid, string bizid, string acntid, string plugid, string whsid, string dbconstring)
        {
            UserID = userid;
            BizID = bizid; AcntID = acntid; PlugID = plugid; WhsID = whsid;
            DBConString = dbconstring;
        }
    }
}
