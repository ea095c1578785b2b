// Stand-in for Carpa.Web.Script.WebServiceHelper: calls a web service method over HTTP POST
// (the form binding that ASMX services take) and returns the text of the answer.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Carpa.Web.Script
{
    public static class WebServiceHelper
    {
        public static object InvokeWebService(string url, string methodName, string[] args, string cacheKey, bool useCache)
        {
            if (string.IsNullOrEmpty(url)) return null;
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                NameValueCollection form = new NameValueCollection();
                for (int i = 0; args != null && i < args.Length; i++) form.Add("arg" + i, args[i]);
                byte[] answer = client.UploadValues(url.TrimEnd('/') + "/" + methodName, form);
                return Encoding.UTF8.GetString(answer);
            }
        }
    }
}
