/*
 * Starts one running copy of the web site for HTTP tests and stops it afterwards. The constructor
 * copies the built site into a temporary folder per process and rewrites Web.config for the test
 * database and login module. It then runs the start script. Client, Get and PostForm send blocking
 * requests to that copy, and Dispose stops its server processes. SiteCollection makes xUnit create
 * a single instance, shared by every class in the "site" collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace B2B.Tests.Web
{
    /// <summary>
    /// A test copy of the site, started as the README starts it (scripts/site.sh) on 127.0.0.1:8091
    /// (or B2B_SITE_PORT), with TestLoginModule in its Web.config and the test database in B2BConnectDB.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// The FastCGI port is always 1000 above the site port, so 8091 gives 9091.
        /// </summary>
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("B2B_SITE_PORT") ?? "8091"), FastCgiPort = Port + 1000;
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The process ID in the folder name keeps runs in separate processes apart.
        /// </summary>
        readonly string run = Path.Combine(Path.GetTempPath(), "b2b-test-site-" + Process.GetCurrentProcess().Id);
        public string SiteDir { get { return Path.Combine(run, "site"); } }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "B2B.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public SiteFixture()
        {
            string shipped = Path.Combine(Root, "NorvoDor.B2B.Web");
            foreach (string part in new[] { "bin", "Views", "npoi", "ViewStatic" })
                if (Directory.Exists(Path.Combine(shipped, part))) Copy(Path.Combine(shipped, part), Path.Combine(SiteDir, part));
            File.Copy(Path.Combine(shipped, "Global.asax"), Path.Combine(SiteDir, "Global.asax"));
            // The test assembly is copied into bin so the module type named in Web.config can
            // load.
            File.Copy(typeof(SiteFixture).Assembly.Location, Path.Combine(SiteDir, "bin", "B2B.Tests.dll"), true);
            // Both Replace calls match exact text. If the shipped config words either part
            // differently, that part is left unchanged.
            string config = File.ReadAllText(Path.Combine(shipped, "Web.config"))
                .Replace("Initial Catalog=b2b;", "Initial Catalog=" + TestEnv.Db + ";")
                .Replace("<sessionState mode=\"InProc\" />", "<sessionState mode=\"InProc\" />\n    <httpModules><add name=\"TestLogin\" type=\"B2B.Tests.Web.TestLoginModule, B2B.Tests\" /></httpModules>");
            File.WriteAllText(Path.Combine(SiteDir, "Web.config"), config);
            Run("bash", Path.Combine(Root, "scripts", "site.sh") + " " + SiteDir + " " + Port + " " + FastCgiPort + " " + run);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static void Run(string file, string args)
        {
            // Only standard output is redirected, and it is read to the end before WaitForExit so
            // the child cannot block on a full pipe.
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>A client of its own (cookies kept); with a usercode, the requests come from that dealer.</summary>
        public HttpClient Client(string usercode = "test01")
        {
            // Redirects are not followed, so callers see a 302 themselves. Each client has its own
            // cookie container, so sessions do not mix.
            HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            { BaseAddress = new Uri("http://127.0.0.1:" + Port + "/"), Timeout = TimeSpan.FromSeconds(120) };
            // The header names the dealer whose requests these are, and a null usercode sends
            // none.
            if (usercode != null) client.DefaultRequestHeaders.Add("X-Test-User", usercode);
            return client;
        }

        /// <summary>Renders a page: status and body.</summary>
        public KeyValuePair<HttpStatusCode, string> Get(string path, string usercode = "test01")
        {
            using (HttpClient client = Client(usercode))
            {
                HttpResponseMessage response = client.GetAsync(path).Result;
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Opens formPage, then posts the form fields with its antiforgery token to path.</summary>
        public static string PostForm(HttpClient client, string formPage, string path, Dictionary<string, string> fields)
        {
            string page = client.GetStringAsync(formPage).Result;
            // The token is taken from the hidden input on this client's own page, so it matches
            // the antiforgery cookie that client now holds.
            fields["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return client.PostAsync(path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // Stops the server started with the run folder's config, then kills the process whose
            // command line names the FastCGI socket on the derived port.
            Run("bash", "-c \"nginx -c " + run + "/nginx.conf -s stop; pkill -f 'socket=tcp:127.0.0.1:" + FastCgiPort + "'\"");
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
