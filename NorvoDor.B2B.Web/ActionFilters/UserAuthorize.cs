using System;
using System.Web.Mvc;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.Web.SysUtils;

namespace NorvoDor.B2B.Web.ActionFilters
{
    /// <summary>
    /// 登录校验：没有登录用户时页面转到登录页，Ajax请求返回登录失效对象
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class UserAuthorizeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Child actions run inside a parent request whose own check already applies, so they
            // are not redirected.
            if (!string.IsNullOrEmpty(AppUtils.UserInfo.UserID) || filterContext.IsChildAction)
                return;

            // The login URL is prefixed with SystemUrlPath so the redirect points inside this
            // application.
            string url = AppB2BSettings.SystemUrlPath + "/Login/Index";
            if (filterContext.HttpContext.Request.IsAjaxRequest())
            {
                IHashObject objReturn = new HashObject();
                // An Ajax caller would silently follow a redirect, so it gets JSON instead.
                // Clients read the key exactly as spelled here, "rediret_url".
                objReturn["rediret_url"] = url;
                objReturn["returndata"] = -1;
                objReturn["returnmessage"] = "用户登录信息已失效，请重新登录！";
                filterContext.Result = new JsonResult { Data = objReturn, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            else
                filterContext.Result = new RedirectResult(url);
        }
    }
}
