// Stand-in for Carpa.Web.Script.DbHelper, doing the real work on MariaDB through MySqlConnector.
// Parameters queue up until the next Execute/Select call, which takes and clears them. They bind to the
// procedure's parameters by name (no '@', trimmed, any case); a parameter the caller did not add is NULL.
// OUT values come back under the names they were added with; result-set columns are read lower-cased.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Carpa.Web.Script
{
    public class DbHelper : IDisposable
    {
        class Param
        {
            public string Name;
            public object Value;
            public ParameterDirection Direction;
        }

        static readonly Dictionary<string, List<KeyValuePair<string, string>>> procParams =
            new Dictionary<string, List<KeyValuePair<string, string>>>();

        readonly MySqlConnection connection;
        MySqlTransaction transaction;
        readonly List<Param> parameters = new List<Param>();

        public DbHelper(string connectionString) : this(connectionString, true) { }

        public DbHelper(string connectionString, bool open)
        {
            connection = new MySqlConnection(ToMySql(connectionString));
            connection.Open();
        }

        /// <summary>Takes the SQL Server style string the product writes (Data Source=host[,port];Initial Catalog=...).</summary>
        static string ToMySql(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            MySqlConnectionStringBuilder result = new MySqlConnectionStringBuilder
            {
                AllowUserVariables = true,
                TreatTinyAsBoolean = false,
                ConvertZeroDateTime = true,
                CharacterSet = "utf8mb4"
            };
            foreach (string key in given.Keys)
            {
                string value = Convert.ToString(given[key]).Trim();
                switch (key.Trim().ToLowerInvariant().Replace(" ", ""))
                {
                    case "datasource": case "server": case "host": case "address":
                        string[] hostPort = value.Split(',', ':');
                        result.Server = hostPort[0].Trim();
                        if (hostPort.Length > 1) result.Port = uint.Parse(hostPort[1].Trim());
                        break;
                    case "port": result.Port = uint.Parse(value); break;
                    case "initialcatalog": case "database": result.Database = value; break;
                    case "userid": case "uid": case "user": case "username": result.UserID = value; break;
                    case "password": case "pwd": result.Password = value; break;
                }
            }
            return result.ConnectionString;
        }

        static string Clean(string name) { return name.Trim().TrimStart('@').Trim(); }

        public void AddParameter(string name, object value) { Queue(name, value, ParameterDirection.Input); }
        public void AddOutputParameter(string name, object value) { Queue(name, value, ParameterDirection.Output); }
        public void AddInputOutputParameter(string name, object value) { Queue(name, value, ParameterDirection.InputOutput); }

        void Queue(string name, object value, ParameterDirection direction)
        {
            parameters.Add(new Param { Name = Clean(name), Value = value ?? DBNull.Value, Direction = direction });
        }

        #region transactions
        public bool HasBegunTransaction { get { return transaction != null; } }

        public void BeginTransaction()
        {
            if (transaction == null) transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (transaction == null) return;
            transaction.Commit();
            transaction = null;
        }

        public void RollbackTransaction()
        {
            if (transaction == null) return;
            transaction.Rollback();
            transaction = null;
        }
        #endregion

        #region procedures
        List<KeyValuePair<string, string>> ProcedureParameters(string procName)
        {
            string key = connection.Database + "." + procName.ToLowerInvariant();
            lock (procParams)
            {
                List<KeyValuePair<string, string>> list;
                if (procParams.TryGetValue(key, out list)) return list;
                list = new List<KeyValuePair<string, string>>();
                using (MySqlCommand cmd = new MySqlCommand(
                    "select PARAMETER_NAME, PARAMETER_MODE from information_schema.PARAMETERS " +
                    "where SPECIFIC_SCHEMA = database() and SPECIFIC_NAME = @proc and ROUTINE_TYPE = 'PROCEDURE' " +
                    "and ORDINAL_POSITION > 0 order by ORDINAL_POSITION", connection, transaction))
                {
                    cmd.Parameters.AddWithValue("@proc", procName);
                    using (DbDataReader reader = cmd.ExecuteReader())
                        while (reader.Read()) list.Add(new KeyValuePair<string, string>(reader.GetString(0), reader.GetString(1)));
                }
                procParams[key] = list;
                return list;
            }
        }

        /// <summary>The rows of the first result set, each kept as it came (no key is inferred, so no row merges).</summary>
        static DataTable Read(DbDataReader reader)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                while (table.Columns.Contains(name)) name += "_";
                table.Columns.Add(name, reader.GetFieldType(i));
            }
            object[] values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>Runs the procedure: the first result set as a table, and the OUT values.</summary>
        DataTable Run(string procName, IHashObject outputs)
        {
            procName = procName.Trim();
            List<Param> given = new List<Param>(parameters);
            parameters.Clear();
            List<KeyValuePair<string, string>> declared = ProcedureParameters(procName);
            using (MySqlCommand cmd = new MySqlCommand(procName, connection, transaction) { CommandType = CommandType.StoredProcedure })
            {
                Dictionary<Param, MySqlParameter> outs = new Dictionary<Param, MySqlParameter>();
                foreach (KeyValuePair<string, string> p in declared)
                {
                    Param mine = given.Find(g => string.Equals(g.Name, p.Key, StringComparison.OrdinalIgnoreCase));
                    MySqlParameter sqlParam = new MySqlParameter("@" + p.Key, mine == null ? DBNull.Value : mine.Value);
                    if (p.Value == "OUT") sqlParam.Direction = ParameterDirection.Output;
                    else if (p.Value == "INOUT") sqlParam.Direction = ParameterDirection.InputOutput;
                    cmd.Parameters.Add(sqlParam);
                    if (mine != null && sqlParam.Direction != ParameterDirection.Input) outs[mine] = sqlParam;
                }
                DataTable table;
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.FieldCount == 0 && reader.NextResult()) { }
                    table = Read(reader);
                }
                if (outputs != null)
                    foreach (KeyValuePair<Param, MySqlParameter> o in outs) outputs[o.Key.Name] = o.Value.Value;
                return table;
            }
        }

        public DataTable ExecuteProcedure(string procName) { return Run(procName, null); }

        public DataTable ExecuteProcedureAndOutputParameter(string procName, ref IHashObject outputs)
        {
            if (outputs == null) outputs = new HashObject();
            return Run(procName, outputs);
        }

        public IHashObject ExecuteOutputParameterProcedure(string procName)
        {
            IHashObject outputs = new HashObject();
            Run(procName, outputs);
            return outputs;
        }

        public int ExecuteOutputParameterProcedureAndReturnValue(string procName, ref IHashObject outputs)
        {
            if (outputs == null) outputs = new HashObject();
            Run(procName, outputs);
            return 0;
        }

        public int ExecuteNonQueryProcedure(string procName)
        {
            Run(procName, null);
            return 0;
        }
        #endregion

        #region SQL text
        DataTable Query(string sql)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, connection, transaction))
            {
                foreach (Param p in parameters) cmd.Parameters.AddWithValue("@" + p.Name, p.Value);
                parameters.Clear();
                using (DbDataReader reader = cmd.ExecuteReader()) return Read(reader);
            }
        }

        static IHashObject ToHash(DataRow row)
        {
            HashObject hash = new HashObject();
            foreach (DataColumn column in row.Table.Columns) hash[column.ColumnName.ToLowerInvariant()] = row[column];
            return hash;
        }

        public IHashObjectList Select(string sql)
        {
            HashObjectList list = new HashObjectList();
            foreach (DataRow row in Query(sql).Rows) list.Add(ToHash(row));
            return list;
        }

        public IHashObject SelectFirstRow(string sql)
        {
            DataTable table = Query(sql);
            return table.Rows.Count == 0 ? null : ToHash(table.Rows[0]);
        }

        public IHashObject SelectSingleRow(string sql) { return SelectFirstRow(sql); }
        #endregion

        public void Dispose()
        {
            RollbackTransaction();
            connection.Dispose();
        }
    }

    public static class DbHelperExtensions
    {
        /// <summary>The form some callers write with out instead of ref.</summary>
        public static DataTable ExecuteProcedureAndOutputParameter(this DbHelper db, string procName, out IHashObject outputs)
        {
            outputs = new HashObject();
            return db.ExecuteProcedureAndOutputParameter(procName, ref outputs);
        }
    }
}
