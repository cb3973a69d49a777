/*
 * Loads the configured connection strings once into a process-wide collection, passing each
 * through DecryptConnectionString. It then answers lookups on that collection: the default name,
 * whether a name exists, a display table, and a schema name parsed from a string. DBConnectionPool
 * keeps one shared instance whose 2-second timer sweeps every connection handed out by
 * GetConnection. Connections are built by DBAdapter objects registered per connection-string name,
 * and each is recorded with its creation time in a static dictionary. The timer drops entries that
 * are closed and older than GARBAGE_INTERVAL seconds, while Dispose closes and drops all of them.
 * GetConnection returns null for any name whose adapter has not been registered first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库连接串类
    /// </summary>
    public static class DBConnectionStrings
    {
        /// <summary>
        /// 所有数据库连接串集合
        /// </summary>
        private static ConnectionStringSettingsCollection connStrs = null;

        /// <summary>
        /// 解密connectionString
        /// </summary>
        /// <param name="encryptConnString"></param>
        /// <returns></returns>
        public static string DecryptConnectionString(string encryptConnString)
        {
            // Text containing data, user, server, password or wcf (any case) is treated as plain
            // and returned unchanged, and anything else goes to SecurityHelper.DoDecrypt. Example:
            // "Data Source=db1;User Id=app" contains "data" and comes back as is. Any exception,
            // including the one a null argument raises at ToLower, makes the method return its
            // input instead of throwing, so a failed decryption looks the same to callers as plain
            // text.
            try
            {
                if (encryptConnString.ToLower().Contains("data") ||
                    encryptConnString.ToLower().Contains("user") ||
                    encryptConnString.ToLower().Contains("server") ||
                    encryptConnString.ToLower().Contains("password") ||
                    encryptConnString.ToLower().Contains("wcf"))
                {
                    return encryptConnString;
                }
                else
                {
                    return SecurityHelper.DoDecrypt(encryptConnString);
                }
            }
            catch (Exception)
            {

                return encryptConnString;
            }
        }

        /// <summary>
        /// Guards the one-time load; Ready takes no lock itself, so the properties below call it
        /// only inside lock(lockObject).
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Set only after every configured entry has been copied and never reset, so the
        /// configuration is read once per process; if reading throws, the flag stays false and the
        /// next call starts over with a fresh collection.
        /// </summary>
        private static bool iamReady = false;

        /// <summary>
        /// 从App.Config中读取连接串准备
        /// </summary>
        internal static void Ready()
        {
            if (!iamReady)
            {
                connStrs = new ConnectionStringSettingsCollection();

                // Each entry is copied into a new ConnectionStringSettings with the same name and
                // provider but the decrypted string, keeping configuration order.
                foreach (ConnectionStringSettings conn in ConfigurationManager.ConnectionStrings)
                {
                    string connStr = DecryptConnectionString(conn.ConnectionString);
                    connStrs.Add(new ConnectionStringSettings(conn.Name, connStr, conn.ProviderName));
                }

                iamReady = true;
            }
        }

        /// <summary>
        /// 默认数据库连接串名称
        /// </summary>
        public static string DefaultConnStrName
        {
            get
            {
                lock (lockObject)
                {
                    Ready();
                    // The first entry in configuration order counts as the default; with no
                    // entries at all the indexer throws rather than returning null.
                    return connStrs[0].Name;
                }
            }
        }

        /// <summary>
        /// 所有数据库连接串集合
        /// </summary>
        public static ConnectionStringSettingsCollection ConnStrings
        {
            get
            {
                lock (lockObject)
                {
                    Ready();
                    // Returns the live collection, not a copy; the lock covers only the load, so
                    // callers' later reads and Adds run unlocked.
                    return connStrs;
                }
            }
        }

        /// <summary>
        /// 检查数据库连接串连接名是否存在
        /// </summary>
        /// <param name="connStrName"></param>
        /// <returns></returns>
        public static bool Exists(this ConnectionStringSettingsCollection conns, string connStrName)
        {
            // The string indexer gives null for an unknown name, which is what turns the lookup
            // into a presence test; as an extension it can be called as ConnStrings.Exists(name).
            ConnectionStringSettings conn = conns[connStrName];
            if (conn == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 初始化数据库连接串。
        /// </summary>
        /// <param name="connStrName">数据联接字符串节点名</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="providerName">数据库提供者</param>
        public static void Init(string connStrName, string connectionString, string providerName)
        {
            // An entry already present under this name is kept, so Init never replaces a
            // configured string; a new string is stored exactly as passed, without decryption.
            // DBAccessorCache.Refresh runs in both cases.
            if (!Exists(ConnStrings, connStrName))
            {
                ConnStrings.Add(new ConnectionStringSettings(connStrName, connectionString, providerName));
            }

            DBAccessorCache.Refresh();
        }

        /// <summary>
        /// 获得数据库连接串信息表。
        /// </summary>
        /// <returns></returns>
        public static ConnectionsDataSet.ConnectionStringInfoDataTable GetConnectionStringTable()
        {
            ConnectionsDataSet.ConnectionStringInfoDataTable tableConnString = new ConnectionsDataSet.ConnectionStringInfoDataTable();

            foreach (ConnectionStringSettings conn in ConnStrings)
            {
                // Entries loaded by Ready were already decrypted and plain strings with the
                // keywords pass through unchanged, so this second pass normally changes nothing.
                string connStr = DecryptConnectionString(conn.ConnectionString);

                ConnectionsDataSet.ConnectionStringInfoRow rowConnString = tableConnString.NewConnectionStringInfoRow();
                rowConnString.Name = conn.Name;
                rowConnString.ConnectionString = connStr;
                rowConnString.ProviderName = conn.ProviderName;
                // Display text is name plus provider in parentheses, e.g. "Main
                // (System.Data.SqlClient)".
                rowConnString.Description = rowConnString.Name + " (" + rowConnString.ProviderName + ")";

                tableConnString.AddConnectionStringInfoRow(rowConnString);
            }

            return tableConnString;
        }


        /// <summary>
        /// 获得数据库建构名
        /// </summary>
        /// <param name="connStrName"></param>
        /// <returns></returns>
        public static string GetSchemaName(string connStrName)
        {
            try
            {
                string connectionString = string.Empty;

                // An unknown name falls back to the first entry, so a missing name still yields a
                // schema; only an empty collection or a parse failure reaches the catch, which
                // rewraps it with the configuration message.
                if (Exists(ConnStrings, connStrName))
                {
                    connectionString = DecryptConnectionString(ConnStrings[connStrName].ConnectionString);
                }
                else
                {
                    connectionString = DecryptConnectionString(ConnStrings[0].ConnectionString);
                }

                string schema = GetCatalogOrSchemaName(connectionString);

                // With neither key found in the string, the name that was passed in is returned as
                // the schema.
                if (string.IsNullOrEmpty(schema))
                    return connStrName;
                else
                    return schema;
            }
            catch (Exception ex)
            {
                throw new Exception("未配置数据库连接信息!", ex);
            }
        }

        /// <summary>
        /// Matching is case-insensitive and INITIAL CATALOG is checked before USER ID; the string
        /// is split on ';' and the text after the first '=' of the first matching field is
        /// returned. Example: "Data Source=srv;Initial Catalog=Sales;User ID=app" gives "Sales",
        /// "Data Source=orcl;User Id=app" gives "app", and a string with neither key gives an empty
        /// string. A field containing a key but no '=' throws at index 1.
        /// </summary>
        private static string GetCatalogOrSchemaName(string connectionString)
        {
            if (connectionString.ToUpper().Contains("INITIAL CATALOG"))
            {
                string[] catalogNameField = connectionString.Split(';');
                foreach (string field in catalogNameField)
                {
                    if (field.ToUpper().Contains("INITIAL CATALOG"))
                    {
                        string[] catalogNameInfo = field.Split('=');
                        return catalogNameInfo[1].Trim();
                    }
                }
            }
            else if (connectionString.ToUpper().Contains("USER ID"))
            {
                string[] catalogNameField = connectionString.Split(';');
                foreach (string field in catalogNameField)
                {
                    if (field.ToUpper().Contains("USER ID"))
                    {
                        string[] catalogNameInfo = field.Split('=');
                        return catalogNameInfo[1].Trim();
                    }
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 数据库连接池类
    /// </summary>
    public sealed class DBConnectionPool : IDisposable
    {
        #region 连接池管理
        /// <summary>
        /// Serializes adapter registration, connection creation and Dispose.
        /// </summary>
        private static object instanceObj = new object();
        /// <summary>
        /// Built by the static field initializer, so the first use of the type creates this object
        /// and starts its timer.
        /// </summary>
        private static DBConnectionPool instance = new DBConnectionPool();
        /// <summary>
        /// Keys are DbConnectionInfo objects, which define no equality of their own, so each entry
        /// is distinct by reference; the value is the connection-string name. Static, so shared by
        /// every DBConnectionPool instance.
        /// </summary>
        private static Dictionary<DbConnectionInfo, string> connections = new Dictionary<DbConnectionInfo, string>();
        private static Dictionary<string, DBAdapter> adapters = new Dictionary<string, DBAdapter>();

        /// <summary>
        /// 连接池单例
        /// </summary>
        public static DBConnectionPool Instance
        {
            get
            {
                // The field initializer has already set instance, so in the shown code this getter
                // returns that first object.
                lock (instanceObj)
                {
                    if (instance == null)
                        instance = new DBConnectionPool();
                }

                return instance;
            }
        }

        /// <summary>
        /// 当垃圾回收线程启动时，关闭处于关闭中状态超过N秒的连接对象
        /// </summary>
        internal static long GARBAGE_INTERVAL = 10;

        /// <summary>
        /// 创建全局唯一的连接池对象
        /// </summary>
        static DBConnectionPool()
        {
            // Static field initializers run before this body, so instance, connections and
            // adapters are already non-null here and the null branches do not run; the call that
            // has an effect is DBAccessorCache.Ready, once per process.
            lock (instance)
            {
                if (instance == null)
                    instance = new DBConnectionPool();
            }

            lock (connections)
            {
                if (connections == null)
                    connections = new Dictionary<DbConnectionInfo, string>();
            }

            lock (adapters)
            {
                if (adapters == null)
                    adapters = new Dictionary<string, DBAdapter>();
            }

            DBAccessorCache.Ready();
        }

        /// <summary>
        /// 创建全局唯一的连接池对象
        /// </summary>
        internal DBConnectionPool()
        {
            // Each instance starts a System.Timers.Timer that calls CollectGarbage every 2000 ms
            // on a thread-pool thread; since connections is static, every instance's timer sweeps
            // the same dictionary.
            aTimer = new System.Timers.Timer();
            aTimer.Interval = 2000.0; //2000毫秒
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(CollectGarbage);
            aTimer.Enabled = true;
        }

        #region internal使用
        private void OpenConnection(DbConnection conn)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
        }

        /// <summary>
        /// Close errors are swallowed so one broken connection cannot stop a sweep or Dispose.
        /// </summary>
        private void CloseConnection(DbConnection conn)
        {
            try
            {
                conn.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region public方法
        public void RegisterDbAdapter(DBAdapter adapter)
        {
            lock (instanceObj)
            {
                // The first adapter registered for a name wins; a later adapter with the same
                // DbConnectionStringName is ignored without error.
                DBAdapter ad = GetAdapter(adapter.DbConnectionStringName);
                if (ad == null)
                {
                    adapters.Add(adapter.DbConnectionStringName, adapter);
                }
            }
        }

        private DBAdapter GetAdapter(string dbConnName)
        {
            DBAdapter ret = null;

            lock (this)
            {
                // Linear scan with case-sensitive ordinal string equality; null when no adapter
                // has that name.
                foreach (KeyValuePair<string, DBAdapter> pair in adapters)
                {
                    if (pair.Key == dbConnName)
                    {
                        ret = pair.Value;
                        break;
                    }
                }
            }

            return ret;
        }

        private DbConnection CreateConnection(string dbConnName)
        {
            lock (instanceObj)
            {
                DBAdapter adapter = GetAdapter(dbConnName);

                if (adapter != null)
                {
                    DbConnection conn = adapter.CreateConnection();
                    if (conn != null)
                    {
                        DateTime now = DateTime.Now;
                        DbConnectionInfo connInfo = new DbConnectionInfo(dbConnName, conn, now);
                        // The entry is recorded before Open, so if Open throws the entry stays
                        // tracked with a closed connection and a later sweep removes it once it is
                        // old enough.
                        connections.Add(connInfo, dbConnName);

                        OpenConnection(conn);
                    }

                    // Every call builds a new connection and nothing is reused; the caller owns it
                    // and must close it, because the sweep removes only closed connections.
                    return conn;
                }

                return null;
            }
        }
        /// <summary>
        /// 获得数据库连接
        /// </summary>
        /// <returns></returns>
        internal DbConnection GetConnection(string dbConnName)
        {
            // Holding the connections lock keeps the timer's sweep from running while the new
            // entry is added.
            lock (connections)
            {
                return CreateConnection(dbConnName);
            }
        }
        #endregion

        #region 垃圾收集
        private void CollectGarbage(Object sender,
System.Timers.ElapsedEventArgs e)
        {
            lock (connections)
            {
                try
                {
                    if (DBPublic.EnableDebugOutPut)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("垃圾回收器运行开始, 运行前连接池中共{0}个连接对象", connections.Count));
                    }

                    DbConnection conn;
                    DbConnectionInfo connInfo;
                    DateTime now = DateTime.Now;

                    DateTime createTime = now;

                    try
                    {
                        // Keys are copied to a list first so entries can be removed from the
                        // dictionary during the walk.
                        List<DbConnectionInfo> dbConnInfos = new List<DbConnectionInfo>(connections.Keys);

                        int i = dbConnInfos.Count;
                        while (i > 0)
                        {
                            i--;
                            connInfo = dbConnInfos[i];

                            createTime = connInfo.CreateTime;
                            conn = connInfo.Connection;

                            // Age is counted from creation, not from closing. Example: created at
                            // t=0 and closed by its user at t=3, it survives a tick at t=10 (10 is
                            // not greater than 10) and is removed at t=12. Open connections stay
                            // tracked however old they are.
                            TimeSpan ts = now - createTime;

                            try
                            {
                                //关闭处于关闭中状态超过GARBAGE_INTERVAL秒的连接对象
                                if (ts.TotalSeconds > DBConnectionPool.GARBAGE_INTERVAL && conn.State == ConnectionState.Closed)
                                {
                                    if (connections.Remove(connInfo))
                                    {
                                        // Close is called only when this sweep actually removed
                                        // the entry.
                                        CloseConnection(conn);
                                    }
                                    conn = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Per-entry errors are caught so the sweep continues; messages go
                                // to Debug output only when DBPublic.EnableDebugOutPut is true.
                                if (DBPublic.EnableDebugOutPut)
                                {
                                    System.Diagnostics.Debug.WriteLine(ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {                        
                        if (DBPublic.EnableDebugOutPut)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                        }
                    }

                    if (DBPublic.EnableDebugOutPut)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("垃圾回收器运行结束, 运行后连接池中共{0}个连接对象", connections.Count));
                    }
                }
                finally { }
            }
        }
        #endregion

        System.Timers.Timer aTimer = null;

        /// <summary>
        /// 实现IDisposable接口，处理非托管资源。
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (instanceObj)
                {
                    // Stops further sweeps before tearing down the shared dictionary.
                    aTimer.Stop();

                    try
                    {
                        DbConnection conn;
                        DbConnectionInfo connInfo;

                        List<DbConnectionInfo> dbConnInfos = new List<DbConnectionInfo>(connections.Keys);

                        int i = dbConnInfos.Count;
                        while (i > 0)
                        {
                            i--;

                            try
                            {
                                connInfo = dbConnInfos[i];
                                conn = connInfo.Connection;

                                // Every tracked connection is removed and closed whatever its
                                // state, including ones callers still hold open.
                                if (connections.Remove(connInfo))
                                {
                                    CloseConnection(conn);
                                }

                                conn = null;                                
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Forces a full collection after teardown; any error anywhere in Dispose is
                    // swallowed.
                    GC.Collect();
                }
            }
            catch { }
        }
        #endregion
    }

    /// <summary>
    /// 数据库连接对象信息类
    /// </summary>
    class DbConnectionInfo
    {
        #region internal关联

        /// <summary>
        /// ID属性，在连接对象创建时创建。
        /// </summary>
        public string ID
        {
            get;
            private set;
        }

        /// <summary>
        /// 连接字符串名属性。
        /// </summary>
        public string ConnectionStringName
        {
            get;
            set;
        }

        /// <summary>
        /// 连接对象属性。
        /// </summary>
        public DbConnection Connection
        {
            get;
            private set;
        }

        /// <summary>
        /// 连接对象创建时间属性。
        /// </summary>
        public DateTime CreateTime
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="connStrName">连接字符串名</param>
        /// <param name="conn">连接对象</param>
        /// <param name="createTime">连接对象创建时间</param>
        public DbConnectionInfo(string connStrName, DbConnection conn, DateTime createTime)
        {
            // A fresh GUID per record; the pool's dictionary does not look entries up by it.
            this.ID = Guid.NewGuid().ToString();
            this.ConnectionStringName = connStrName;
            this.Connection = conn;
            // The sweep measures each entry's age from this value.
            this.CreateTime = createTime;

        }
    }
}
