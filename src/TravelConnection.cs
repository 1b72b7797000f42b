/*
 * Builds MySQL connection strings and unopened connections from one shared provider factory. The
 * static constructor sets the factory and a default string for the master database on
 * DbServerName_ at port 3306, and the other members reuse that factory. Every connection handed
 * out is new and unopened, and its caller owns opening and disposing it.
 */
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace TravelDAL
{
    public static class TravelConnection
    {
        /// <summary>
        /// 默认数据名字
        /// </summary>
        public const string DefaultMasterDatabaseName = "travel";

        /// <summary>
        /// Passed as the user ID when the default string is built, not as a database name.
        /// </summary>
        public static string DefaultDbName = "root";
        public static string DefaultDbPwd = "<db-password>";
        /// <summary>
        /// Host used by every helper here that does not take a server argument.
        /// </summary>
        internal static readonly string DbServerName_ = "localhost";

        /// <summary>
        /// 数据库名字
        /// </summary>
        public static string MasterDatabaseName;

        //===================

        /// <summary>
        /// 配置文件:数据库连接字符串
        /// </summary>
        public static string DbConnectionString = null;

        /// <summary>
        /// 数据库连接对象工厂
        /// </summary>
        public static DbProviderFactory DbFactory = null;

        /// <summary>
        /// 创建数据库连接对象
        /// </summary>
        /// <returns></returns>
        public static DbConnection DbConnection
        {
            // Each read builds a new, unopened connection from the current DbConnectionString, so
            // two reads give two separate objects.
            get
            {
                DbConnection dbConn = DbFactory.CreateConnection();
                dbConn.ConnectionString = DbConnectionString;
                return dbConn;
            }
        }

        static TravelConnection()
        {
            // Runs before any member is first used. The factory has to be set before the next
            // lines, because getConnectionString uses it to make the builder.
            DbFactory = MySqlClientFactory.Instance;//获取数据工厂
            MasterDatabaseName = DefaultMasterDatabaseName;
            // Built once here; changing MasterDatabaseName or the default credentials later does
            // not rebuild this string.
            DbConnectionString = getConnectionString(DbServerName_, 3306, DefaultDbName, DefaultDbPwd, MasterDatabaseName);
        }

        /// <summary>
        /// 创建一个指定数据库的连接
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static DbConnection CreateSlaveDbConnection(string databaseName, string user = "root", string pwd = "<db-password>")
        {
            // Uses the same server and port as the default string; only the database and the
            // credentials differ.
            return CreateDbConnection(DbServerName_, 3306, user, pwd, databaseName);
        }

        /// <summary>
        /// CreateDbConnection
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public static DbConnection CreateDbConnection(string server, int port, string user, string pwd, string database)
        {
            string connectionString = getConnectionString(server, port, user, pwd, database);
            DbConnection dbConn = DbFactory.CreateConnection();
            dbConn.ConnectionString = connectionString;
            return dbConn;
        }

        /// <summary>
        /// create
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static DbConnection CreateDbConnection(string connectionString)
        {
            DbConnection dbConn = DbFactory.CreateConnection();
            dbConn.ConnectionString = connectionString;
            return dbConn;
        }

        /// <summary>
        /// CreateDbConnectionString
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string CreateDbConnectionString(string databaseName, string user = "root", string pwd = "<db-password>")
        {
            return getConnectionString(DbServerName_, 3306, user, pwd, databaseName);
        }
        /// <summary>
        ///  Create DbConnectionString
        /// </summary>
        /// <param name="dbServerName"></param>
        /// <param name="dbServerPort"></param>
        /// <param name="databaseName"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string CreateDbConnectionString(string dbServerName, int dbServerPort, string databaseName, string user, string pwd)
        {
            // The database name comes before the credentials in this overload but after them in
            // getConnectionString, so the arguments are reordered here.
            return getConnectionString(dbServerName, dbServerPort, user, pwd, databaseName);
        }
        /// <summary>
        /// 获取mysql连接字符
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public static string getConnectionString(string server, int port, string user, string pwd, string database)
        {
            DbConnectionStringBuilder csb = DbFactory.CreateConnectionStringBuilder();
            // Keys go through the provider's connection-string builder, which throws on a keyword
            // it does not know.
            csb["SERVER"] = server;
            csb["Port"] = port;
            csb["CharacterSet"] = "utf8";
            csb["UserID"] = user;
            csb["Password"] = pwd;
            csb["Database"] = database;
            csb["UseCompression"] = true;
            csb["AllowZeroDateTime"] = true;
            csb["Pooling"] = true;
            // With pooling on, connections using an identical string share one pool of 1 to 100
            // connections.
            csb["MinimumPoolSize"] = 1;
            csb["MaximumPoolsize"] = 100;
            // All in seconds: 30 to connect, pooled connections retired after 14400, and commands
            // defaulting to 3600, which ExecuteScalar and OpenDataTable override with 10000.
            csb["ConnectionTimeout"] = 30;
            csb["ConnectionLifeTime"] = 14400;
            csb["DefaultCommandTimeout"] = 3600;
            return csb.ConnectionString;
        }
    }
}
