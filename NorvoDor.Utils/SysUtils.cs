/*
 * Holds shared helpers: a process-wide cache of loaded assemblies, decimal-to-text formatting,
 * Cuid creation and a daily bill-number generator. GetBillCode keeps one counter row per type code
 * in TB_OrderType. It resets the counter to 1 when the stored day is not today. The bill number
 * joins the type code, the date and a six-digit counter.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using Carpa.Web.Script;

namespace NorvoDor.Utils
{
    public class SysUtils
    {
        /// <summary>
        /// Hashtable.Synchronized locks each write, but lookups below also read without a lock. The
        /// second lookup inside Monitor means this method loads each name at most once, even when
        /// threads race.
        /// </summary>
        private static readonly Hashtable assemblyCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// 获取程序集
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public static Assembly GetAssembly(string assemblyName)
        {
            Assembly objAssembly = (Assembly)assemblyCache[assemblyName];
            if (objAssembly == null)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(assemblyCache, ref lockTaken);
                    objAssembly = (Assembly)assemblyCache[assemblyName];
                    if (objAssembly == null)
                    {
                        // If Load throws, nothing is cached and the exception leaves the method,
                        // so the next call tries again.
                        objAssembly = Assembly.Load(assemblyName);
                        assemblyCache[assemblyName] = objAssembly;
                    }
                }
                finally 
                {
                    if (lockTaken) Monitor.Exit(assemblyCache);
                }
            }
            return objAssembly;
        }

        public static string AssemblyName
        {
            get { return _AssemblyName; }
            set { _AssemblyName = value; }
        }
        private static string _AssemblyName = string.Empty;

        public static string Get_DecimalString_FromDecimal(decimal value) 
        {
            // Always gives two decimals, with midpoint values rounded away from zero; 3.456 gives
            // "3.46" and 0.5 gives "0.50". The decimal separator follows the current culture.
            return value.ToString("#0.00");
        }

        public static string Get_IntString_FromDecimal(decimal value)
        {
            // The cast truncates toward zero, so 7.9 gives "7" and -7.9 gives "-7"; values outside
            // long's range throw OverflowException.
            return ((long)value).ToString();
        }

        /// <summary>
        /// GetCuid
        /// </summary>
        /// <returns></returns>
        public static string GetCuid()
        {
            // ForSqlServer is set on the Cuid type itself, so the setting applies beyond this
            // call.
            Carpa.Web.Script.Cuid.ForSqlServer = true;

            return Carpa.Web.Script.Cuid.NewCuid().ToString();
        }

        public static string GetBillCode(DbHelper db,string code)
        {
            // Today at midnight, via a round trip through the current culture's short date. It
            // serves both as the @date parameter and as the yyyyMMdd part of the code.
            DateTime curtDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
            string sql = "IF  exists(select 1  from  TB_OrderType where  typecode = @typecode) \r\n   BEGIN\r\n\t  IF  exists(select 1  from  TB_OrderType where  typecode = @typecode and codeday = @date) \t  \r\n\t\tBEGIN\r\n\t\t\tupdate  TB_OrderType set codemaxid = codemaxid + 1 where typecode = @typecode and codeday = @date       ----不存在则更新数据\r\n\t\t\tselect codemaxid from TB_OrderType where typecode = @typecode and codeday = @date\r\n\t\tEND\r\n\t  else\r\n\t\tBEGIN\r\n\t\t\tupdate  TB_OrderType set codemaxid = 1, codeday = @date where typecode = @typecode       ----不存在则更新数据\r\n\t\t\tselect 1 as codemaxid\r\n\t\tEND\r\n    END\r\nelse \r\n   begin             \r\n      insert into TB_OrderType(typecode,codeday,codemaxid) values(@typecode, @date,1)   ----不存在则插入数据\r\n      select 1 as codemaxid\r\n   end";
            // The check, update and read run in one transaction, so the number a request sets is
            // the one it reads; another request for the same type waits for its commit.
            bool begun = db.HasBegunTransaction;
            // When the caller already has a transaction, this work joins it and leaves commit or
            // rollback to the caller.
            if (!begun) db.BeginTransaction();
            IHashObject obj;
            try
            {
                db.AddParameter("@typecode", code);
                db.AddParameter("@date", curtDate);
                obj = db.SelectFirstRow(sql);
                if (!begun) db.CommitTransaction();
            }
            catch
            {
                // Rolls back only a transaction this method began.
                if (!begun && db.HasBegunTransaction) db.RollbackTransaction();
                throw;
            }
            string idx = obj.GetValue<string>("codemaxid");
            string codeidx = "000000" + idx;
            // Keeps the last six characters, so 42 gives "000042"; a counter of 1234567 would give
            // "234567".
            codeidx = codeidx.Substring(codeidx.Length - 6);
            // For code SO and counter 42, the result is SO, then today's yyyyMMdd, then 000042.
            return code + curtDate.ToString("yyyyMMdd") + codeidx;
        }
    }
}
