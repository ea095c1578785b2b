/*
 * Appends timestamped lines to a per-day log file in a directory that defaults to the
 * application's startup directory.
 */
using System;
using System.IO;

namespace PayLib
{
    public class Log
    {
        public static string path = B2B_DbManger.AppUtils.SysDir;

        public static void WriteLog(string type, string className, string content)
        {
            if (!Directory.Exists(path))
            {
                //directory not exist, create one
                Directory.CreateDirectory(path);
            }

            string timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Lines from one calendar day share a file named setdb_ plus that day's date, so a new
            // file starts after midnight.
            string fileName = path + "/setdb_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            var writer = File.AppendText(fileName);

            try
            {
                var line = timeStr + " " + type + " " + className + ": " + content;

                writer.WriteLine(line);
            }
            finally
            {
                // Closing in finally releases the file even when writing fails.
                writer.Close();
            }
        }
    }
}
