/*
 * Runs SQL text on a MySQL connection and answers schema questions about databases, tables and
 * columns from INFORMATION_SCHEMA. The schema helpers escape names, either as quoted literals or
 * as backtick identifiers, build the statement and hand it to ExecuteScalar, ExecuteNonQuery or
 * OpenDataTable. Each of those opens a closed connection, creates a command from the shared
 * provider factory and leaves the connection open. A process-wide set remembers tables already
 * found; existTable fills it and deleteTable trims it. selectDatabase and deleteTable change the
 * connection's current schema, which the schema-less existTable and existColumn overloads then
 * read.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using TravelDAL;
using TravelEntities.Extersions;

namespace TravelDAL
{/// <summary>
 /// 数据库数据库扩展
 /// </summary>
    public static class MysqlDbConnectionExtersions
    {
        /// <summary>
        /// Captured once, when this class is first used. Reading TravelConnection.DbFactory runs
        /// that class's static constructor first, so this holds the MySQL client factory. Later
        /// reassignments of TravelConnection.DbFactory are not seen here.
        /// </summary>
        private readonly static DbProviderFactory _factory = TravelConnection.DbFactory;

        /// <summary>
        /// 转义字符串常量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string escapeLiteral(string value)
        {
            // Produces text meant to sit between single quotes in a statement. A null value stays
            // null, and string.Format renders it as an empty string, so a null name is compared
            // against ''.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// 转义标识符(库名/表名)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string escapeIdentifier(string name)
        {
            // Doubles each backtick so the name can sit inside backtick quotes, e.g. a`b becomes
            // a``b and is written as `a``b`.
            return name == null ? null : name.Replace("`", "``");
        }

        /// <summary>
        /// Gets database names
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static List<string> getDatabaseNames(this IDbConnection db, string prefixDbName = "")
        {
            List<string> dbNames = new List<string>();
            // The prefix is escaped as a literal, and % and _ in it match only themselves. An empty
            // or null prefix lists every schema.
            string cmdText = string.Format("SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME LIKE '{0}%'", escapeLiteral(prefixDbName)?.Replace("%", "\\%").Replace("_", "\\_"));
            foreach (DataRow dr in db.OpenDataTable(cmdText).Rows)
            {
                // The first column of each row is the schema name; names are added in the order
                // the rows come back.
                dbNames.Add(dr[0].ToDbString());
            }
            return dbNames;
        }

        /// <summary>
        /// exist database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="databseName"></param>
        /// <returns></returns>
        public static bool existDatabase(this IDbConnection db, string databseName)
        {
            // A missing schema gives an empty result, for which ExecuteScalar returns null, so the
            // test is true only when a row came back.
            string cmdText = string.Format("SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME='{0}'", escapeLiteral(databseName));
            return db.ExecuteScalar(cmdText) != null;
        }

        /// <summary>
        /// Lowercased "schema.table" keys of tables already seen to exist, shared by every
        /// connection in the process. Only positive answers are stored, and only deleteTable
        /// removes a single key.
        /// </summary>
        private static HashSet<string> _existedTables = new HashSet<string>();
        /// <summary>
        /// exist table
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool existTable(this IDbConnection db, string tableName)
        {
            // Uses the connection's current schema, so the answer depends on the last USE run on
            // this connection, for example through selectDatabase.
            string TABLE_SCHEMA = db.ExecuteScalar("SELECT database();").ToDbString();
            return existTable(db, TABLE_SCHEMA, tableName);
        }

        /// <summary>
        /// exist table
        /// </summary>
        /// <param name="db"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static bool existTable(this IDbConnection db, string tableSchemaName, string tableName)
        {
            // The key is case-folded, e.g. schema Travel and table TblFoo give travel.tblfoo, so
            // lookups that differ only in case hit the same entry.
            string k = (tableSchemaName + "." + tableName).ToLower();
            // A hit returns true without querying the server; a table dropped other than through
            // deleteTable keeps its entry until the set is cleared.
            if (_existedTables.Contains(k))
            {
                return true;
            }
            string cmdText = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='{0}' And TABLE_NAME='{1}' LIMIT 1", escapeLiteral(tableSchemaName), escapeLiteral(tableName));
            bool isExist = db.ExecuteScalar(cmdText) != null;
            if (isExist)
            {
                // The set is capped by clearing it wholesale: it can grow to 31 keys, and the next
                // new table empties it before being added, leaving 1 key.
                if (_existedTables.Count > 30)
                {
                    _existedTables.Clear();
                }
                _existedTables.Add(k);
            }
            return isExist;
        }

        /// <summary>
        /// exist table column
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool existColumn(this IDbConnection db, string tableSchemaName, string tableName, string columnName)
        {
            // As in existDatabase, any returned row means the column exists; the extra selected
            // columns are ignored, and results are not cached.
            string cmdText = string.Format("SELECT TABLE_NAME,COLUMN_NAME,DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA='{0}' And TABLE_NAME='{1}' And COLUMN_NAME='{2}'", escapeLiteral(tableSchemaName), escapeLiteral(tableName), escapeLiteral(columnName));
            return db.ExecuteScalar(cmdText) != null;
        }

        /// <summary>
        /// exist table column
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool existColumn(this IDbConnection db, string tableName, string columnName)
        {
            // Reads the current schema, so a preceding selectDatabase or deleteTable on this
            // connection decides which schema is searched.
            string TABLE_SCHEMA = db.ExecuteScalar("SELECT database();").ToDbString();
            return existColumn(db, TABLE_SCHEMA, tableName, columnName);
        }

        /// <summary>
        /// select database master
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static void selectDatabaseMaster(this IDbConnection db)
        {
            selectDatabase(db, TravelConnection.DefaultMasterDatabaseName);
        }
        /// <summary>
        /// select database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="databseName"></param>
        /// <returns></returns>
        public static void selectDatabase(this IDbConnection db, string databseName)
        {
            // Goes through the params overload, so the escaped name is a format argument and
            // braces in it are not read as placeholders. The new current schema stays on the
            // connection for every later call.
            db.ExecuteNonQuery("USE `{0}`;", escapeIdentifier(databseName));
        }

        /// <summary>
        /// selected db database name
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string selectedDatabase(this IDbConnection db)
        {
            return db.ExecuteScalar("SELECT database()").ToDbString();
        }
        /// <summary>
        /// create database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="databseName"></param>
        /// <returns></returns>
        public static bool createDatabase(this IDbConnection db, string databseName)
        {
            // IF NOT EXISTS makes an existing database no error, so the result is true whether the
            // database was created now or was already there.
            string cmdText = string.Format("CREATE DATABASE IF NOT EXISTS `{0}`", escapeIdentifier(databseName));
            db.ExecuteNonQuery(cmdText);
            return existDatabase(db, databseName);
        }

        /// <summary>
        /// delete table
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableSchemaName">库名</param>
        /// <param name="tableName">表名</param>
        public static void deleteTable(this IDbConnection db, string tableSchemaName, string tableName)
        {
            // Switches this connection's current schema, and the switch outlasts the call, so
            // later existTable or existColumn calls without a schema look in tableSchemaName.
            db.selectDatabase(tableSchemaName);
            string noExistCmdText = string.Format("DROP TABLE IF EXISTS `{0}`;", escapeIdentifier(tableName));
            // DROP returns no rows, so the scalar result is discarded; IF EXISTS makes a missing
            // table no error.
            db.ExecuteScalar(noExistCmdText);
            // Removes the key built the same way as in existTable, so a later existTable asks the
            // server again.
            _existedTables.Remove((tableSchemaName + "." + tableName).ToLower());
        }

        /// <summary>
        /// Get all table name of the special database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableSchemaName"></param>
        /// <param name="tableType">表类型 - BASE TABLE base | VIEW</param>
        /// <returns></returns>
        public static List<string> getTableNames(this IDbConnection db, string tableSchemaName, string tableType = @"BASE TABLE")
        {
            // tableType is matched exactly against TABLE_TYPE; pass "VIEW" to list views instead
            // of base tables.
            string cmdText = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='{0}' And TABLE_SCHEMA='{1}'", escapeLiteral(tableType), escapeLiteral(tableSchemaName));
            List<string> list = new List<string>();
            using (var dt = db.OpenDataTable(cmdText))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(dr[0].ToDbString());
                }
                return list;
            }
        }

        /// <summary>
        /// ExecuteNonQuery
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(this IDbConnection db, string cmdText)
        {
            int rows = 0;
            // A closed connection is opened here and left open afterwards, as in the other runners
            // below; closing and disposing it stays with the caller.
            if (db.State == ConnectionState.Closed)
            {
                db.Open();
            }
            using DbCommand cmd = _factory.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.Connection = db as DbConnection;
            try
            {
                rows = cmd.ExecuteNonQuery();
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped, with the SQL text in the message and the original
                // kept as InnerException; other exceptions pass through unchanged.
                throw new Exception(string.Format("SqlCommonAssistor::ExecuteNonQuery({0}) ", cmdText), ex);
            }
            return rows;
        }
        /// <summary>
        /// ExecuteNonQuery
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sSqlFormatString"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(this IDbConnection db, string sSqlFormatString, params object[] param)
        {
            // string.Format inserts arguments verbatim with no escaping, so callers escape them
            // first, as selectDatabase does, and literal braces in the SQL must be doubled. A call
            // with only a SQL string binds to the single-string overload, where braces are left
            // alone.
            return ExecuteNonQuery(db, string.Format(sSqlFormatString, param));
        }

        /// <summary>
        /// ExecuteNonQuery
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cmdtext"></param>
        /// <param name="dbParams"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(this IDbConnection db, string cmdText, DbParameter[] dbParams)
        {
            int nRes = 0;
            if (db.State == ConnectionState.Closed)
            {
                db.Open();
            }
            using DbCommand cmd = _factory.CreateCommand();
            cmd.Connection = db as DbConnection;
            cmd.CommandText = cmdText;
            // Placeholder names in cmdText must match the names carried by the supplied parameter
            // objects.
            cmd.Parameters.AddRange(dbParams);
            try
            {
                nRes = cmd.ExecuteNonQuery();
            }
            catch (DbException ex)
            {
                throw new Exception(string.Format("SqlCommonAssistor::ExecuteNonQuery({0})", cmdText), ex);
            }
            return nRes;
        }

        /// <summary>
        /// ExecuteScalar
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(this IDbConnection db, string cmdText)
        {
            if (db.State == ConnectionState.Closed)
            {
                db.Open();
            }
            using DbCommand cmd = _factory.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.Connection = db as DbConnection;
            // CommandTimeout is in seconds, and this per-command value replaces the
            // DefaultCommandTimeout in TravelConnection's connection string. Unlike the other
            // runners, errors here are not wrapped.
            cmd.CommandTimeout = 10000;
            // Returns the first column of the first row: null when there are no rows, and
            // DBNull.Value when that value is SQL NULL.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// ExecuteScalar
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sSqlFormatString"></param>
        /// <returns></returns>
        public static object ExecuteScalar(this IDbConnection db, string sSqlFormatString, params object[] param)
        {
            string cmdText = string.Format(sSqlFormatString, param);
            return ExecuteScalar(db, cmdText);
        }

        /// <summary>
        /// 执行sql:select 查询并返回DataTable
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sSqlFormatString"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static DataTable OpenDataTable(this IDbConnection db, string sSqlFormatString, params object[] param)
        {
            string cmdText = string.Format(sSqlFormatString, param);
            return OpenDataTable(db, cmdText);
        }
        /// <summary>
        /// OpenDataTable
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sSqlString"></param>
        /// <returns></returns>
        public static DataTable OpenDataTable(this IDbConnection db, string sSqlString)
        {
            if (db.State == ConnectionState.Closed)
            {
                db.Open();
            }
            using DbCommand cmd = _factory.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sSqlString;
            cmd.Connection = db as DbConnection;
            cmd.CommandTimeout = 10000;
            DataTable dt = new DataTable();
            try
            {
                using (var adapter = _factory.CreateDataAdapter())
                {
                    adapter.SelectCommand = cmd;
                    // Fill leaves an already open connection open. The filled table goes to the
                    // caller, who owns it.
                    adapter.Fill(dt);
                }
            }
            catch (DbException ex)
            {
                dt = null;
                throw new Exception(string.Format("SqlCommonAssistor执行OpenDataTable时，{0} ", sSqlString), ex);
            }
            return dt;
        }
    }
}
