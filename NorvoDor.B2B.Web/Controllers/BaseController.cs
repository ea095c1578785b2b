/*
 * Base for the site's controllers, under ExceptionFilter. It gives subclasses helpers that copy
 * query-string or form values into a dictionary or HashObject. It also has a check that turns an
 * empty user ID into a JSON reply pointing at the login page. Before each action result runs, it
 * puts the app version and root path into ViewBag for the views.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Collections.Specialized;

using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.DAL;
using NorvoDor.B2B.Web.Business;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.B2B.Web.ActionFilters;

using System.Security.Principal;
using System.Web.Security;

namespace NorvoDor.B2B.Web.Controllers
{
    [ExceptionFilter]
    public class BaseController : Controller
    {
        /// <summary>
        /// Counted in seconds: 120 is two minutes.
        /// </summary>
        protected const int Sendmsg_Vali_Second = 120; //60为1分钟

        /// <summary>
        /// The JSON key under which IsLostSessionForJsonResult puts the login URL for the client.
        /// The spelling is used as it stands.
        /// </summary>
        public const string Redirect_Url_Key = "rediret_url";
        protected string Redirect_Url = "";

        /// <summary>
        /// 获取get页面参数，返回字典
        /// </summary>
        /// <returns></returns>
        public virtual IDictionary<string, string> PageParams()
        {
            IDictionary<string, string> pagePara = new Dictionary<string, string>();
            foreach (string key in this.Request.QueryString.AllKeys)
            {
                // NameValueCollection merges repeated query names into one key, and its indexer
                // returns their values joined by commas. So a=1&a=2 gives one entry "1,2".
                pagePara.Add(key, this.Request.QueryString[key]);
            }
            return pagePara;
        }

        /// <summary>
        /// 获取post页面参数,返回HashMap
        /// </summary>
        /// <returns></returns>
        public virtual IHashObject HashPageParams()
        {
            IHashObject pagePara = new HashObject();
            foreach (string key in this.Request.Form.AllKeys)
            {
                // Repeated form field names likewise arrive as one comma-joined string under a
                // single key.
                pagePara[key] = this.Request.Form[key];
            }
            return pagePara;
        }

        public IHashObject HashPageParams(NameValueCollection page)
        {
            IHashObject pagePara = new HashObject();
            foreach (string key in page.AllKeys)
            {
                pagePara[key] = page[key];
            }
            return pagePara;
        }

        #region viewData

        /// <summary>
        /// 默认执行结果基类
        /// </summary>
        /// <param name="filterContext"></param>
        protected override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            ViewBag.Version = AppB2BSettings.AppVersion;

            ViewBag.AppPath = AppB2BSettings.SystemUrlPath;

            base.OnResultExecuting(filterContext);
        }

        #endregion

        #region 公用方法

        /// <summary>
        /// 获取param
        /// </summary>
        /// <returns></returns>
        public IHashObject GetFormPara()
        {
            NameValueCollection form = Request.Form;
            IHashObject ht = new HashObject();
            // Gives the same result as the parameterless HashPageParams, going over Keys instead
            // of AllKeys.
            foreach (string key in form.Keys)
            {
                ht[key] = form[key];
            }
            return ht;
        }
        
        /// <summary>
        /// Changes the caller's object in place. When it returns true, the object already holds
        /// returndata -1, a message and the login URL, ready to send as JSON. It also stores that
        /// URL in Redirect_Url on this controller.
        /// </summary>
        public bool IsLostSessionForJsonResult(ref IHashObject objReturn)
        {
            bool sessionLost = false;
            if (String.IsNullOrEmpty(AppUtils.UserInfo.UserID))
            {
                Redirect_Url = AppB2BSettings.SystemUrlPath + "/Login/Index";

                objReturn[Redirect_Url_Key] = Redirect_Url;
                objReturn["returndata"] = -1;
                objReturn["returnmessage"] = "用户登录信息已失效，请重新登录！";

                sessionLost = true;
            }
            return sessionLost;
        }
        #endregion


        
    }
}
