/*
 * DataUtilsType exposes two string settings, a database connection string and an account ID, and
 * routes each one to a store chosen by a static StorageType switch: a process-wide static field,
 * ASP.NET application state, or the current session. Both switches start at datanot, where getters
 * return an empty string and setters drop the value, so a caller must set the switch before the
 * value means anything. ConnectionStrings holds the backing stores. When application state has no
 * connection string yet, it is filled from a data file that GetDBConnectString reads, flips byte
 * by byte and strips of an OLE DB provider clause. The application and session stores use
 * HttpContext.Current, so they work only while a request is being handled.
 */
using System;
using System.Web;
using System.IO;
using Carpa.Web.Script;

namespace Sylavio.OTO.DataStorage
{
    public static class DataUtilsType
    {
        /// <summary>
        /// Chooses where DBConString reads and writes; it is static, so one assignment changes the
        /// behaviour for every thread and request in the process.
        /// </summary>
        public static DataUtilsType.StorageType StorageDBConString = DataUtilsType.StorageType.datanot;
        /// <summary>
        /// Set independently of StorageDBConString, so the account ID and the connection string can
        /// live in different stores.
        /// </summary>
        public static DataUtilsType.StorageType StorageAcntID = DataUtilsType.StorageType.datanot;

        /// <summary>
        /// datanot is the starting value and matches none of the branches in the properties below.
        /// </summary>
        public enum StorageType
        {
            datastatic,
            dataApplication,
            dataSession,
            datanot
        }
        /// <summary>
        /// Picks the store from the switch; for example, with dataApplication it returns
        /// ApplicationDBConString, which reads the data file on first use and returns null, not "",
        /// when that file is missing or empty.
        /// </summary>
        public static string DBConString
        {
            get
            {
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.datastatic)
                    return ConnectionStrings.StaticDBConString;
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.dataApplication)
                    return ConnectionStrings.ApplicationDBConString;
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.dataSession)
                    return ConnectionStrings.SessionDBConString;
                return "";
            }
            // Under datanot no branch matches, so the assignment is silently lost.
            set
            {
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.datastatic)
                    ConnectionStrings.StaticDBConString = value;
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.dataApplication)
                    ConnectionStrings.ApplicationDBConString = value;
                if (DataUtilsType.StorageDBConString == DataUtilsType.StorageType.dataSession)
                    ConnectionStrings.SessionDBConString = value;
            }
        }
        /// <summary>
        /// Same routing as DBConString, but ApplicationAcntID has no file fallback and returns ""
        /// until something sets it.
        /// </summary>
        public static string AcntID
        {
            get
            {
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.datastatic)
                    return ConnectionStrings.StaticAcntID;
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.dataApplication)
                    return ConnectionStrings.ApplicationAcntID;
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.dataSession)
                    return ConnectionStrings.SessionAcntID;
                return "";
            }
            set
            {
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.datastatic)
                    ConnectionStrings.StaticAcntID = value;
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.dataApplication)
                    ConnectionStrings.ApplicationAcntID = value;
                if (DataUtilsType.StorageAcntID == DataUtilsType.StorageType.dataSession)
                    ConnectionStrings.SessionAcntID = value;
            }
        }


    }
    #region Datastatic
    /// <summary>
    /// Has no access modifier, so it is internal; every member is static and backs the routed
    /// properties above.
    /// </summary>
    sealed class ConnectionStrings
    {
        #region Static settings

        #region DBConString

        /// <summary>
        /// A single value shared by all sessions in the process; it starts empty.
        /// </summary>
        private static string dbconstring = string.Empty;
        public static string StaticDBConString
        {
            get
            {
                return dbconstring;
            }
            set
            {
                dbconstring = value;
            }
        }

        public static string ApplicationDBConString
        {
            get
            {
                // attempt to retrieve the connection string from ApplicationState
                if (HttpContext.Current.Application["app_DBConString"] == null)
                {
                    // if it has never been retrieved from the data file, do so
                    string _dbconstring = GetDBConnectString();
                    // A missing or empty file returns null and caches nothing, so the next get
                    // tries the file again.
                    if (string.IsNullOrEmpty(_dbconstring))
                        return null;
                    // Once cached, later gets in any session skip the file until the setter
                    // replaces the entry.
                    HttpContext.Current.Application["app_DBConString"] = _dbconstring;
                }

                // return the string
                return HttpContext.Current.Application["app_DBConString"].ToString();
            }
            set
            {
                // Assigning null removes the cached value, so the next get reloads it from the
                // data file.
                HttpContext.Current.Application["app_DBConString"] = value;
            }
        }

        /// <summary>
        /// Per-user store; a session that never set the value reads "".
        /// </summary>
        public static string SessionDBConString
        {
            get
            {
                if (HttpContext.Current.Session["ses_DBConString"] == null)
                    return "";

                return HttpContext.Current.Session["ses_DBConString"].ToString();
            }
            set
            {
                HttpContext.Current.Session["ses_DBConString"] = value;
            }
        }

        #endregion

        #region AcntID

        private static string acntid = string.Empty;
        public static string StaticAcntID
        {
            get
            {
                return acntid;
            }
            set
            {
                acntid = value;
            }
        }

        /// <summary>
        /// Application-wide account ID with no fallback source; it reads "" until set.
        /// </summary>
        public static string ApplicationAcntID
        {
            get
            {
                if (HttpContext.Current.Application["app_AcntID"] == null)
                    return "";

                return HttpContext.Current.Application["app_AcntID"].ToString();
            }
            set
            {
                HttpContext.Current.Application["app_AcntID"] = value;
            }
        }

        public static string SessionAcntID
        {
            get
            {
                if (HttpContext.Current.Session["ses_AcntID"] == null)
                    return "";

                return HttpContext.Current.Session["ses_AcntID"].ToString();
            }
            set
            {
                HttpContext.Current.Session["ses_AcntID"] = value;
            }
        }

        #endregion

        #endregion

        #region Connection and RowData

        /// <summary>
        /// Reads Script\data.dat under the application base directory and returns "" if it does not
        /// exist.
        /// </summary>
        public static string GetDBConnectString()
        {
            string _filepath = "Script\\data.dat";
            string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _filepath);

            if (!File.Exists(_path))
            {
                return "";
            }

            byte[] _buf;
            // FileShare.Read lets a second reader open the file at the same moment.
            using (var _f = (new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                _buf = new byte[_f.Length];
                _f.Read(_buf, 0, _buf.Length);
            }

            // Keeps only the bytes before the first raw 0x0d (carriage return); for example, bytes
            // 0xC1 0xC2 0x0D 0x0A give _size 2. If no 0x0d is found, the whole file is used.
            int _size = _buf.Length;
            for (int _i = 0; _i < _buf.Length; _i++)
            {
                byte _c = _buf[_i];
                if (_c == 0x0d)
                {
                    _size = _i;
                    break;
                }
            }

            // XOR with 0x80 flips the top bit of each kept byte, for example 0xC1 becomes 0x41.
            // The terminator test above runs on the raw bytes, before this flip.
            for (int _i = 0; _i < _size; _i++)
            {
                byte _c = _buf[_i];

                _buf[_i] = (byte)(_c ^ 0x80);
            }

            // On .NET Framework, Encoding.Default is the machine's ANSI code page, so bytes above
            // 0x7F can decode differently on different servers.
            string _datastr = System.Text.Encoding.Default.GetString(_buf, 0, _size);

            // Removes every occurrence of this exact, case-sensitive text; a different spelling or
            // spacing of the provider clause stays in the result.
            return _datastr.Replace("Provider=SQLOLEDB.1;", "");


        }

        /// <summary>
        /// Same decoding as the parameterless overload, but for any path; Path.Combine uses
        /// pathname unchanged when it is already absolute.
        /// </summary>
        public static string GetDBConnectString(string pathname)
        {
            string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pathname);

            if (!File.Exists(_path))
            {
                return "";
            }

            byte[] _buf;
            // FileShare.None makes the open fail with an IOException while another handle has the
            // file open, and it keeps others out during the read.
            using (var _f = (new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                _buf = new byte[_f.Length];
                _f.Read(_buf, 0, _buf.Length);
            }

            int _size = _buf.Length;
            for (int _i = 0; _i < _buf.Length; _i++)
            {
                byte _c = _buf[_i];
                if (_c == 0x0d)
                {
                    _size = _i;
                    break;
                }
            }

            for (int _i = 0; _i < _size; _i++)
            {
                byte _c = _buf[_i];

                _buf[_i] = (byte)(_c ^ 0x80);
            }

            string _datastr = System.Text.Encoding.Default.GetString(_buf, 0, _size);

            return _datastr.Replace("Provider=SQLOLEDB.1;", "");
        }

        #endregion

    }
    #endregion
}
