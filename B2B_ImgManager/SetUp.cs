/*
 * Publishes an image website to IIS, points the main site's configuration at it, and offers
 * database helpers for the setup screen. DoWork is the entry point and can also run through a
 * BackgroundWorker handler. It fills AppUtils.ServerName and AppUtils.Port, creates the virtual
 * directory, then rewrites the Web.config files. InstallVirtualDirectory derives AppUtils.DbId
 * from the existing WriteImagePath setting, and ModifyWebConfig builds paths and URLs from that
 * value, so the two must run in that order. TestConnection_GetDatabaseList and GetImgDirFromDb
 * report query failures as recode -1.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.DirectoryServices;
using System.ComponentModel;
using System.Data;
using Carpa.Web.Script;
using System.Windows.Forms;
using PayLib;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace B2B_ImgManager
{
    public class SetUp
    {
        //测试数据库连接
        public IHashObject TestConnection_GetDatabaseList(string connstr)
        {
            IHashObject ret = new HashObject(new string[] { "recode", "remsg", "result" }, 0, "ok");
            IHashObjectList dbs = null;
            try
            {
                using (DbHelper helper = AppUtils.CreateDbHelper(connstr))
                {
                    // Lists user databases by leaving out the four system databases, and the
                    // helper is disposed before the result is stored.
                    dbs = helper.Select("select name from sysdatabases where name not in ('master','msdb','tempdb','model')");
                }
                ret["result"] = dbs;
            }
            catch (Exception)
            {
                // Any failure, including a bad connection string, sets recode to -1 with a
                // message, and result is not filled.
                ret["recode"] = -1;
                ret["remsg"] = "数据库连接错误";
            }
            return ret;
        }
        
        public void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The publish outcome is stored in e.Result so the worker's completion handler can
            // read whether it succeeded.
            e.Result = this.DoWork();
        }
        
        /// <summary>
        /// 发布
        /// </summary>
        public bool DoWork()
        {
            bool success = false;
            try
            {
                // ServerName and Port are shared through AppUtils and read later by
                // ModifyWebConfig to build the image URL, so they must be set first.
                AppUtils.ServerName = GetIpAddress();
                AppUtils.Port = GetIIsWebServerPort();
                // A false result from either step becomes an exception, so the catch below shows
                // its message and later steps are skipped.
                bool res = InstallVirtualDirectory();
                if (!res)
                {
                    throw new NullReferenceException("创建虚拟目录失败");
                }
                res = ModifyWebConfig();
                if (!res)
                {
                    throw new NullReferenceException("修改配置文件失败");
                }
                success = true;
            }
            catch (Exception ex)
            {
                // After any error the box is shown and the method returns false, so a failed
                // publish is reported as a failure.
                MessageBox.Show(ex.Message, "错误信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return success;
        }
        //创建IIS虚拟目录
        private bool InstallVirtualDirectory()
        {
            // IISAdmin only removes the old directory here; the new one is created by the external
            // ncarpa.exe in the system directory.
            string ncarpaExe = AppUtils.SysDir + "\\ncarpa.exe";
            try
            {
                #region 从配置文件读取路径及数据库guid
                string webConfigPath = AppUtils.SysDir + "\\b2b\\Web.config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = webConfigPath;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                string path = GetAppConfig(config, "WriteImagePath"); //从配置文件读取对应图片存放
                int indexof = -1;
                if (!string.IsNullOrEmpty(path)) indexof = path.LastIndexOf("\\");
                // DbId is the last segment of WriteImagePath: D:\img\abc gives abc. An empty
                // setting or a path with no backslash gives an empty DbId.
                AppUtils.DbId = string.IsNullOrEmpty(path) ? "" : (indexof < 0) ? "" : path.Substring(indexof + 1, path.Length - indexof - 1);
                #endregion

                string virtualDirName = AppUtils.WebName + "image";
                IISAdmin admin = new IISAdmin();
                // An existing virtual directory with the same name is removed first, so it is
                // re-created pointing at AppUtils.ImgDir.
                admin.DeleteVirtualDir(virtualDirName);

                Process p = new Process();
                p.StartInfo.FileName = ncarpaExe;
                // The image folder is quoted so a path containing spaces stays a single argument.
                p.StartInfo.Arguments = string.Format("{0}  \"{1}\" {2}", virtualDirName, AppUtils.ImgDir, "-version v4.0.30319");//外部参数
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // Output is read to the end before WaitForExit, because waiting first can block
                // once the redirected output buffer fills.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (!string.IsNullOrEmpty(output))
                {
                    Console.WriteLine(output);
                }

                //删除图片站点根目录下Web.config
                if (File.Exists(AppUtils.ImgDir + "/Web.config"))
                {
                    File.Delete(AppUtils.ImgDir + "/Web.config");
                }
                // Success depends only on an exit code of 1 from ncarpa.exe. Any other code makes
                // DoWork stop before the config files are changed.
                return p.ExitCode == 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// 读Web.config配置
        /// </summary>
        public static string GetAppConfig(Configuration config, string strKey)
        {
            // The key match is exact and case-sensitive, and a missing key returns an empty string
            // rather than null.
            string[] keys = config.AppSettings.Settings.AllKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == strKey)
                {
                    return config.AppSettings.Settings[strKey].Value;
                }
            }
            return "";
        }
        
        /// <summary>
        /// 修改Web.Config
        /// </summary>
        private bool ModifyWebConfig()
        {
            bool issuccess = false;
            try
            {
                // The image site's Web.config path uses forward slashes, and the main site's uses
                // backslashes.
                string imgWebConfigPath = AppUtils.ImgDir.Replace("\\", "/") + "/Web.config";
                string webConfigPath = AppUtils.SysDir + "\\b2b\\Web.config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = webConfigPath;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // The connection string is read from the main site's config so it can be copied
                // into the image site's config below.
                string connectString = GetAppConfig(config, "B2BConnectDB");

                ConfigurationOperator operate = new ConfigurationOperator(webConfigPath);
                // WriteImagePath is rebuilt as ImgDir plus DbId, so an empty DbId leaves the path
                // ending in a backslash.
                operate.SetAppSetting("WriteImagePath", AppUtils.ImgDir + "\\" + AppUtils.DbId);//写图片存放地址
                if (string.IsNullOrEmpty(AppUtils.Port) || AppUtils.Port.Equals("80"))
                {
                    operate.SetAppSetting("VisitImagePath", string.Format("http://{0}/{1}/{2}", AppUtils.ServerName, AppUtils.WebName + "image", AppUtils.DbId + "/"));//访问图片地址
                }
                else
                {
                    operate.SetAppSetting("VisitImagePath", string.Format("http://{0}/{1}/{2}", AppUtils.ServerName + ":" + AppUtils.Port, AppUtils.WebName + "image", AppUtils.DbId + "/"));//访问图片地址
                }

                // A second operator targets the image site's Web.config, so that site connects to
                // the same database as the main site.
                operate = new ConfigurationOperator(imgWebConfigPath);
                operate.SetAppSetting("B2BConnectDB", connectString);
                issuccess = true;
            }
            catch (Exception ex)
            {
                // The wrapped text comes from ex.ToString(), so it includes the exception type and
                // stack trace, and it becomes the message DoWork shows.
                throw new Exception(ex.ToString());
            }
            return issuccess;
        }

        //获取本机IP地址
        private string GetIpAddress()
        {
            // The first IPv4 address of this host is used. IPv6 addresses are skipped, and
            // localhost is the fallback when there is no IPv4 address.
            System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress address in addresses)
            {
                //InterNetwork为IPv4地址
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }
            return "localhost";
        }
        //获取IIs服务默认配置端口
        public string GetIIsWebServerPort()
        {
            string port = "";
            try
            {
                if (IISIsExists())
                {
                    // Sites are read through the IIS ADSI provider on the local machine, and only
                    // the first IIsWebServer child is used.
                    DirectoryEntry iisw3svc = new DirectoryEntry("IIS://127.0.0.1/W3SVC");
                    foreach (DirectoryEntry site in iisw3svc.Children)
                    {
                        if (site.SchemaClassName.Equals("IIsWebServer"))
                        {
                            string serverBindings = site.Properties["Serverbindings"].Value.ToString();
                            // Bindings have the form ip:port:host, so the second piece is the
                            // port. For example, :80: splits into empty, 80 and empty, which gives
                            // 80.
                            port = serverBindings.Split(':')[1];
                            break;
                        }
                    }
                }
            }
            catch { }
            // Any failure leaves port empty, which ModifyWebConfig treats the same as port 80.
            return port;
        }
        //判断是否IIS信息是否存在	
        private bool IISIsExists()
        {
            try
            {
                string serverName = "W3SVC";
                ServiceController service = new ServiceController(serverName);
                // Returns true only when a controller for W3SVC is created and reports that name.
                // Any exception counts as IIS being absent.
                if (service.ServiceName.Equals(serverName))
                    return true;
            }
            catch { }
            return false;
        }
		
		/// <summary>
        /// 获取数据库图片存放路径、数据库guid
        /// </summary>
        public IHashObject GetImgDirFromDb()
        {
            IHashObject objParams = new HashObject();
            IHashObject ret = new HashObject(new string[] { "recode", "remsg" }, 0, "ok");
            DataTable pictable = null;
            using (DbHelper helper = AppUtils.CreateDbHelper())
            {
                try
                {
                    // The picture path is the first column of the first row returned by
                    // pB2B_SYS_PicPath.
                    pictable = helper.ExecuteProcedure("pB2B_SYS_PicPath");
                    // The dbguid output parameter is registered before the second procedure runs,
                    // so its value comes back in objParams.
                    helper.AddOutputParameter("dbguid", string.Empty);
                    helper.ExecuteOutputParameterProcedureAndReturnValue("pb2b_sys_getdbid", ref objParams);
                }
                catch (Exception)
                {
                    // On a failed call the method returns early with recode -1 and no picpath or
                    // dbid, and AppUtils.DbId keeps its previous value.
                    ret["recode"] = -1;
                    return ret;
                }
                if (pictable != null && pictable.Rows.Count > 0)
                {
                    DataRow row = pictable.Rows[0];
                    ret["picpath"] = row[0];
                }
                if (objParams != null)
                {
                    ret["dbid"] = objParams.GetValue<string>("dbguid", "");
                }
                // AppUtils.DbId is overwritten with the database guid, or an empty string if none
                // came back, replacing any value derived earlier.
                AppUtils.DbId = ret.GetValue<string>("dbid", "");
            }
            return ret;
        }

    }
}
