/*
 * Calls a named web method at a URL through WebServiceHelper, passing the string arguments and
 * today's short date. It returns the result's ToString, or null when the call returns null.
 */
using System;
using Carpa.Web.Script;


namespace NorvoDor.Utils
{
    public class CallWebServiceUtils
    {

        ///「接口地址」Url 「方法名」WebMethodName 「参数」Args   
        public static string CallService(string Url,string WebMethodName, string[] Args)
        {
            object objReturn = WebServiceHelper.InvokeWebService(Url, WebMethodName, Args, DateTime.Now.ToShortDateString(), false);
            if (objReturn == null) return null;
            return objReturn.ToString();
        }
    }
}
