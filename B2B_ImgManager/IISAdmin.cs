using System;
using System.Diagnostics;
using System.IO;

namespace B2B_ImgManager
{
    /// <summary>
    /// 虚拟目录管理. The web server here is nginx: ncarpa.exe registers a virtual directory as
    /// ${B2B_RUN:-/tmp/b2b-run}/vdirs/名称.conf, which nginx.conf includes in its server block.
    /// </summary>
    public class IISAdmin
    {
        /// <summary>
        /// 删除虚拟目录: removes the registration and reloads nginx if it runs; false when there was none.
        /// </summary>
        public bool DeleteVirtualDir(string name)
        {
            string run = Environment.GetEnvironmentVariable("B2B_RUN");
            if (string.IsNullOrEmpty(run)) run = "/tmp/b2b-run";
            string file = Path.Combine(Path.Combine(run, "vdirs"), name + ".conf");
            if (!File.Exists(file)) return false;
            File.Delete(file);
            string conf = Path.Combine(run, "nginx.conf");
            if (File.Exists(conf))
            {
                ProcessStartInfo reload = new ProcessStartInfo("nginx", "-c \"" + conf + "\" -s reload")
                { UseShellExecute = false, RedirectStandardError = true };
                using (Process p = Process.Start(reload)) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
            }
            return true;
        }
    }
}
