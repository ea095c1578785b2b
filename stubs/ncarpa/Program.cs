// Stand-in for ncarpa.exe, the outside tool the setup tool (B2B_ImgManager's SetUp) starts to create the IIS virtual
// directory: "ncarpa.exe <name> <folder> -version v4.0.30319". The web server here is nginx, whose
// nginx.conf includes ${B2B_RUN:-/tmp/b2b-run}/vdirs/*.conf in its server block: it writes
// vdirs/<name>.conf with "location /<name>/ { alias <folder>/; }", reloads nginx if it runs, and exits
// with 1, the code SetUp counts as success (2 on missing arguments).
using System;
using System.Diagnostics;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ncarpa.exe <name> <folder> [-version v4.0.30319]");
            return 2;
        }
        string run = Environment.GetEnvironmentVariable("B2B_RUN");
        if (string.IsNullOrEmpty(run)) run = "/tmp/b2b-run";
        string folder = Path.GetFullPath(args[1].Replace('\\', '/')).TrimEnd('/');
        Directory.CreateDirectory(Path.Combine(run, "vdirs"));
        File.WriteAllText(Path.Combine(run, "vdirs", args[0] + ".conf"),
            "location /" + args[0] + "/ { alias \"" + folder + "/\"; }\n");
        string conf = Path.Combine(run, "nginx.conf");
        if (File.Exists(conf))
        {
            ProcessStartInfo reload = new ProcessStartInfo("nginx", "-c \"" + conf + "\" -s reload")
            { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(reload)) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
        }
        Console.WriteLine("/" + args[0] + "/ -> " + folder);
        return 1;
    }
}
