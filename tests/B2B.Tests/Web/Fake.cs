/*
 * Builds MVC controllers wired to hand-made request and context objects, so actions can be called
 * without a web server. Controller turns anonymous objects into form and query collections and
 * wraps them in FakeRequest and FakeContext. It hands these to the controller and to its
 * UrlHelper, and Json then unwraps the data of an action's JsonResult. The request URL, like the
 * session, is read from the ambient context on each access. That context must therefore exist
 * before an action reads either.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Carpa.Web.Script;

namespace B2B.Tests.Web
{
    /// <summary>
    /// Drives a controller in-process the way the site calls it: form and query values in the request,
    /// the session of HttpContext.Current (set by TestEnv), uploaded files.
    /// </summary>
    public static class Fake
    {
        /// <summary>
        /// Form and query default to empty. With no files, an empty collection is used, so
        /// Request.Files has zero entries rather than being null. Each call builds a fresh context
        /// with its own Items and Response.
        /// </summary>
        public static T Controller<T>(object form = null, object query = null, HttpFileCollectionBase files = null) where T : Controller, new()
        {
            T controller = new T();
            FakeContext context = new FakeContext(new FakeRequest(ToCollection(form), ToCollection(query), files ?? new FakeFiles()));
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            controller.Url = new UrlHelper(new RequestContext(context, new RouteData()));
            return controller;
        }

        /// <summary>The HashObject a controller's JsonResult carries.</summary>
        public static IHashObject Json(object result) { return (IHashObject)((JsonResult)result).Data; }

        static NameValueCollection ToCollection(object values)
        {
            NameValueCollection result = new NameValueCollection();
            if (values != null)
                foreach (KeyValuePair<string, object> kv in new RouteValueDictionary(values)) result[kv.Key] = kv.Value == null ? null : kv.Value.ToString();
            return result;
        }

        class FakeContext : HttpContextBase
        {
            readonly HttpRequestBase request;
            /// <summary>
            /// Response output goes to an in-memory writer that nothing reads, so actions can write
            /// without a connection.
            /// </summary>
            readonly HttpResponseBase response = new HttpResponseWrapper(new HttpResponse(new StringWriter()));
            public FakeContext(HttpRequestBase request) { this.request = request; }
            public override HttpRequestBase Request { get { return request; } }
            public override HttpResponseBase Response { get { return response; } }
            /// <summary>
            /// A new wrapper is made on every access, so anything an action stores lands in the
            /// ambient session.
            /// </summary>
            public override HttpSessionStateBase Session { get { return new HttpSessionStateWrapper(HttpContext.Current.Session); } }
            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
        }

        class FakeRequest : HttpRequestBase
        {
            readonly NameValueCollection form, query, all = new NameValueCollection();
            readonly HttpFileCollectionBase files;
            public FakeRequest(NameValueCollection form, NameValueCollection query, HttpFileCollectionBase files)
            {
                this.form = form; this.query = query; this.files = files;
                // Query values are added first, then form values. NameValueCollection.Add appends,
                // so a name present in both reads as "query,form".
                all.Add(query); all.Add(form);
            }
            public override NameValueCollection Form { get { return form; } }
            public override NameValueCollection QueryString { get { return query; } }
            public override NameValueCollection Params { get { return all; } }
            public override string this[string key] { get { return all[key]; } }
            public override HttpFileCollectionBase Files { get { return files; } }
            /// <summary>
            /// Any form field makes the request a POST, which decides how verb-restricted actions
            /// match.
            /// </summary>
            public override string HttpMethod { get { return form.Count > 0 ? "POST" : "GET"; } }
            public override NameValueCollection Headers { get; } = new NameValueCollection();
            public override System.Uri Url { get { return HttpContext.Current.Request.Url; } }
            public override string ApplicationPath { get { return "/"; } }
            public override string AppRelativeCurrentExecutionFilePath { get { return "~/"; } }
            public override string PathInfo { get { return ""; } }
            public override string PhysicalApplicationPath { get { return System.AppDomain.CurrentDomain.BaseDirectory; } }
            public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
        }

        /// <summary>Uploaded files: name, content type and bytes.</summary>
        public class FakeFiles : HttpFileCollectionBase
        {
            /// <summary>
            /// A list of pairs keeps upload order and lets one field name repeat.
            /// </summary>
            readonly List<KeyValuePair<string, HttpPostedFileBase>> list = new List<KeyValuePair<string, HttpPostedFileBase>>();
            public FakeFiles Add(string field, string fileName, string contentType, byte[] data)
            {
                list.Add(new KeyValuePair<string, HttpPostedFileBase>(field, new FakeFile(fileName, contentType, data)));
                return this;
            }
            public override int Count { get { return list.Count; } }
            public override HttpPostedFileBase this[int index] { get { return list[index].Value; } }
            /// <summary>
            /// The first file with that field name is returned. With none, Find yields a default
            /// pair, so the result is null.
            /// </summary>
            public override HttpPostedFileBase this[string name] { get { return list.Find(f => f.Key == name).Value; } }
            public override string[] AllKeys { get { return list.ConvertAll(f => f.Key).ToArray(); } }
            /// <summary>
            /// Enumeration yields field names, not files, in index order.
            /// </summary>
            public override System.Collections.IEnumerator GetEnumerator() { return AllKeys.GetEnumerator(); }
        }

        class FakeFile : HttpPostedFileBase
        {
            readonly string name, type; readonly MemoryStream stream;
            public FakeFile(string name, string type, byte[] data) { this.name = name; this.type = type; stream = new MemoryStream(data); }
            public override string FileName { get { return name; } }
            public override string ContentType { get { return type; } }
            public override int ContentLength { get { return (int)stream.Length; } }
            public override Stream InputStream { get { return stream; } }
            /// <summary>
            /// ToArray copies the whole buffer whatever the stream position, so SaveAs still writes
            /// everything after an action has read InputStream.
            /// </summary>
            public override void SaveAs(string filename) { File.WriteAllBytes(filename, stream.ToArray()); }
        }
    }
}
