using System;
using System.Web.Mvc;
using Carpa.Web.Script;

namespace NorvoDor.B2B.Web.ActionFilters
{
    /// <summary>
    /// 异常处理：记录日志；Ajax请求返回错误对象，页面交给HandleError显示错误页
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ExceptionFilterAttribute : FilterAttribute, IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            // Every exception is logged, even one already handled or from a page request.
            LogUtils.LogToTxt(filterContext.Exception.ToString());
            // Page requests are left unhandled so the error page still shows, and an exception
            // another filter handled is not overwritten.
            if (filterContext.ExceptionHandled || !filterContext.HttpContext.Request.IsAjaxRequest())
                return;

            IHashObject objReturn = new HashObject();
            objReturn["returndata"] = -1;
            objReturn["returnmessage"] = filterContext.Exception.Message;
            // AllowGet lets GET Ajax calls receive the JSON. The client sees the exception message
            // as returnmessage.
            filterContext.Result = new JsonResult { Data = objReturn, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            filterContext.ExceptionHandled = true;
        }
    }
}
