using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using B2B_ImgManager;
using Carpa.Web.Script;
using Xunit;
using AppUtils = B2B_DbManger.AppUtils;

namespace B2B.Tests.Desktop
{
    /// <summary>The setup tool's SetUp, driven as its window drives it.</summary>
    public class SetUpTests
    {
        /// <summary>SysDir, the current directory when AppUtils is first used: ncarpa.exe and b2b/Web.config.</summary>
        static readonly string Work = Path.Combine(Path.GetTempPath(), "b2b-desktop-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This runs once, before the first test of the class. The current directory is switched to
        /// Work only around the first read of SysDir, which captures Work, and is then put back.
        /// The assert fails if SysDir was already fixed to another folder.
        /// </summary>
        static SetUpTests()
        {
            Directory.CreateDirectory(Path.Combine(Work, "b2b"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ncarpa.exe"), Path.Combine(Work, "ncarpa.exe"));
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Work;
            Assert.Equal(Work, AppUtils.SysDir);
            Environment.CurrentDirectory = cwd;
        }

        /// <summary>What the window's fields set.</summary>
        static void Fields(string password = "b2b")
        {
            // The host, catalog and user never change, so passing "wrong" as the password is
            // enough to reach the failed-connection path.
            AppUtils.DataSource = "127.0.0.1,3307";
            AppUtils.Catalog = TestEnv.Db;
            AppUtils.UserId = "b2b";
            AppUtils.PassWord = password;
        }

        static string Setting(string file, string key)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = file };
            // Any file can be opened here as an exe's configuration. The asserts below expect an
            // empty string for a key the file no longer holds.
            return SetUp.GetAppConfig(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None), key);
        }

        [Fact]
        public void TestConnectionListsDatabases()
        {
            Fields();
            IHashObject ret = new SetUp().TestConnection_GetDatabaseList(AppUtils.DbConnection);
            // Good credentials give recode 0 with a result list that must name the test catalog.
            // Bad ones give recode -1 and the message in remsg.
            Assert.Equal(0, ret["recode"]);
            Assert.Contains(ret.GetValue<IHashObjectList>("result"), db => db.GetValue<string>("name") == TestEnv.Db);

            Fields("wrong");
            ret = new SetUp().TestConnection_GetDatabaseList(AppUtils.DbConnection);
            Assert.Equal(-1, ret["recode"]);
            Assert.Equal("数据库连接错误", ret["remsg"]);
        }

        [Fact]
        public void PicturePathAndDbIdComeFromDatabase()
        {
            Fields();
            IHashObject ret = new SetUp().GetImgDirFromDb();
            IHashObject config;
            // The first b2b_config row, ordered by id, gives the values that GetImgDirFromDb and
            // AppUtils.DbId must match.
            using (DbHelper db = AppUtils.CreateDbHelper()) config = db.SelectFirstRow("select picpath, dbguid from b2b_config order by id limit 1");
            Assert.Equal(0, ret["recode"]);
            Assert.Equal(config["picpath"], ret["picpath"]);
            Assert.Equal(config["dbguid"], ret["dbid"]);
            Assert.Equal(config["dbguid"], AppUtils.DbId);

            Fields("wrong");
            // Unlike TestConnection_GetDatabaseList, this call throws on bad credentials instead
            // of answering recode -1.
            Assert.Equal("数据库连接错误！", Assert.Throws<Exception>(() => new SetUp().GetImgDirFromDb()).Message);
        }

        [Fact]
        public void PublishServesPictureFolderAndRewritesWebConfigs()
        {
            // 读取图片路径, then 发布 on the site's Web.config as shipped.
            Fields();
            IHashObject read = new SetUp().GetImgDirFromDb();
            string dbid = read.GetValue<string>("dbid"), pics = read.GetValue<string>("picpath");
            // The folder typed in the window holds a space: ncarpa.exe gets it as one argument.
            string spaced = Path.Combine(Work, "pic dir");
            // Only the one picture that is fetched later is copied into the spaced folder, under
            // the same dbid/big layout.
            Directory.CreateDirectory(Path.Combine(spaced, dbid, "big"));
            File.Copy(Path.Combine(pics, dbid, "big", "P001_1.jpg"), Path.Combine(spaced, dbid, "big", "P001_1.jpg"));
            pics = spaced;
            string run = Path.Combine(Work, "run"), site = Path.Combine(Work, "b2b", "Web.config");
            File.Copy(Path.Combine(B2B.Tests.Web.SiteFixture.Root, "NorvoDor.B2B.Web", "Web.config"), site);
            string connect = Setting(site, "B2BConnectDB");
            // A stale Web.config with key "old" shows that publishing replaces the picture
            // folder's file rather than merging into it.
            File.WriteAllText(Path.Combine(pics, "Web.config"), "<configuration><appSettings><add key=\"old\" value=\"1\" /></appSettings></configuration>");

            // A minimal nginx of our own (scripts/site.sh is not there yet) with the site's include of $B2B_RUN/vdirs/*.conf.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 and stopping again yields a port that is free at that moment for
            // nginx to listen on.
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Directory.CreateDirectory(Path.Combine(run, "vdirs"));
            // The pid, the logs and every temp path live under run, so nginx needs no system
            // folders. The server block includes only what ncarpa.exe writes to vdirs.
            File.WriteAllText(Path.Combine(run, "nginx.conf"), "pid " + run + "/nginx.pid; error_log " + run + "/error.log; events {} http { access_log off; " +
                "client_body_temp_path " + run + "; proxy_temp_path " + run + "; fastcgi_temp_path " + run + "; uwsgi_temp_path " + run +
                "; scgi_temp_path " + run + "; server { listen 127.0.0.1:" + port + "; include " + run + "/vdirs/*.conf; } }");
            string oldRun = Environment.GetEnvironmentVariable("B2B_RUN");
            // ncarpa.exe inherits B2B_RUN from this process and writes into the same run folder.
            Environment.SetEnvironmentVariable("B2B_RUN", run);
            Process server = Nginx(run, "-g \"daemon off;\"");
            // The pid file shows that nginx is up. The wait lasts at most 50 × 100 ms, which is 5
            // s.
            for (int i = 0; i < 50 && !File.Exists(run + "/nginx.pid"); i++) Thread.Sleep(100);
            try
            {
                AppUtils.ImgDir = pics;
                DoWorkEventArgs e = new DoWorkEventArgs(null);
                // The worker step is called directly on this thread with no sender. A Result of
                // true is what the window treats as success.
                new SetUp().backgroundWorker_DoWork(null, e);
                Assert.Equal(true, e.Result);

                // The write path joins with a backslash even on Unix. For example, ".../pic dir"
                // and dbid give ".../pic dir\<dbid>".
                Assert.Equal(pics + "\\" + dbid, Setting(site, "WriteImagePath"));
                Assert.EndsWith("/RWXB2Bimage/" + dbid + "/", Setting(site, "VisitImagePath"));
                Assert.Equal(connect, Setting(Path.Combine(pics, "Web.config"), "B2BConnectDB"));
                Assert.Equal("", Setting(Path.Combine(pics, "Web.config"), "old"));
                // The bytes served through nginx prove that ncarpa.exe wrote the location and
                // reloaded the server.
                Assert.Equal(File.ReadAllBytes(Path.Combine(pics, dbid, "big", "P001_1.jpg")), Get("http://127.0.0.1:" + port + "/RWXB2Bimage/" + dbid + "/big/P001_1.jpg"));
            }
            finally
            {
                // The stop signal goes through a second nginx process. The foreground server is
                // then awaited before B2B_RUN is restored and Work is removed.
                Nginx(run, "-s stop").WaitForExit();
                server.WaitForExit();
                Environment.SetEnvironmentVariable("B2B_RUN", oldRun);
                Directory.Delete(Work, true);
            }
        }

        static Process Nginx(string run, string args)
        {
            // -e sends nginx's own startup errors into run as well, not to a system log.
            return Process.Start(new ProcessStartInfo("nginx", "-e " + run + "/error.log -c " + run + "/nginx.conf " + args) { UseShellExecute = false });
        }

        /// <summary>The reload takes a moment: tries for a few seconds.</summary>
        static byte[] Get(string url)
        {
            // Up to 25 failures are retried, 200 ms apart, which is about 5 s. The 26th
            // WebException fails the filter and reaches the test.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (WebClient client = new WebClient { Proxy = null }) return client.DownloadData(url);
                }
                catch (WebException) when (i < 25) { Thread.Sleep(200); }
            }
        }
    }
}
