/*
 * Gives access to the logged-in user's values held in the ASP.NET session, through one shared
 * instance. Reads go through GetSession, which first requires a session to exist. When a required
 * string value is empty, GetSession falls back to a user record found via a cookie key through
 * FileData.GetUser. That fallback also passes the record's UserID to AppUtils.UserInfo.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Carpa.Web.Script;
using Sylavio.OTO.FileData;


namespace NorvoDor.Utils
{
    public class LoginUserInfo
    {
        private static LoginUserInfo _Instance;
        private LoginUserInfo()
        {

        }
        /// <summary>
        /// Created lazily on the first call and then reused. The instance holds no fields, so
        /// per-user values live only in the session.
        /// </summary>
        public static LoginUserInfo GetInstance()
        {
            if (_Instance == null)
                _Instance = new LoginUserInfo();
            return _Instance;
        }

        private void CheckSessionState()
        {
            if (HttpContext.Current.Session == null)
            {
                throw new Exception("当前会话失效，请关闭浏览器，重新打开后系统后登录! ");
            }

        }
        private T1 GetSession<T1>(string SessionName, string SessionShowName, T1 DefaultValue, bool IsNotNull = false)
        {
            CheckSessionState();
            // A missing entry gives DefaultValue; an entry of another type throws
            // InvalidCastException.
            T1 tempValue = HttpContext.Current.Session[SessionName] == null ? DefaultValue : (T1)HttpContext.Current.Session[SessionName];
            if (IsNotNull)
            {

                // The fallback runs only when the value is an empty string instance; a null value
                // fails the is-string test and is returned as is. NotNullUserID passes "" as its
                // default, so a missing UserID does reach the fallback.
                if (tempValue is string && string.IsNullOrEmpty(tempValue.ToString()))
                {
                    Dictionary<string, object> User = GetUserBase();
                    // The cookie's user record must hold a key named like the session entry, and
                    // its value must cast to T1, or this throws.
                    if (User.ContainsKey(SessionName))
                        tempValue = (T1)User[SessionName];
                    else
                        throw new Exception("系统超时,请从新登陆.01 ");
                    return tempValue;
                }



            }
            return tempValue;
        }

        private void CheckPropertiesValueIsNotNull(string PropertiesName, object value)
        {
            string ErrorMsg = string.Format("设置操作员属性[{0}]时，传入了空值。", PropertiesName);
            // Null always throws, and an empty string also throws; any other non-null value
            // passes.
            if (value == null) throw new Exception(ErrorMsg);
            if ((value.GetType() == typeof(string)) && string.IsNullOrEmpty((string)value)) throw new Exception(ErrorMsg);

        }

        public string NotNullUserID
        {
            get
            {
                // Unlike UserID, this falls back to the cookie-based user record when the session
                // has no UserID or an empty one.
                return GetSession<string>("UserID", "用户ID", "",true);
            }

        }
        public string UserID
        {
            get
            {
                return GetSession<string>("UserID", "用户ID", "", false);
            }
            set
            {
                HttpContext.Current.Session["UserID"] = value;
            }

        }
        public IHashObject LoginUser
        {
            get
            {
                // Returns null both when the entry is missing and when it is not an IHashObject.
                // Unlike the GetSession readers, it does not check that a session exists first.
                return HttpContext.Current.Session["LoginUser"] as IHashObject;
            }
            set
            {
                HttpContext.Current.Session["LoginUser"] = value;
            }
        }

        private Dictionary<string, object> GetUserBase()
        {
            HttpCookie CookieKey = FileClientLog.ReadClientKey("tWnsBs");
            string url;
            // A missing cookie and an empty cookie value both throw, with a message that carries
            // an HTML link to Login.gspx.
            if (CookieKey == null)
            {
                url = string.Format("<a href='{0}' target='_blank'>全渠道零售系统</a>", AppUtils.ApplicationUrl() + "/Login.gspx");
                throw new Exception(string.Format("请点击登录：{0}", url));
            }
            string key = CookieKey.Value;
            if (string.IsNullOrEmpty(key))
            {
                url = string.Format("<a href='{0}' target='_blank'>全渠道零售系统</a>", AppUtils.ApplicationUrl() + "/Login.gspx");
                throw new Exception(string.Format("长时间未使用,请重新登录:{0}", url));
            }
            Dictionary<string,object> objReturn= FileData.GetUser(key,false);
            // Only a record that contains UserID updates AppUtils.UserInfo.UserID.
            if (objReturn.ContainsKey("UserID"))
                AppUtils.UserInfo.UserID = objReturn["UserID"].ToString();
            return objReturn;
            
        }

    }
}
