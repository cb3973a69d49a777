/*
 * Keeps one process-wide cache of DBA objects keyed by connection string name, filled the first
 * time the type is used. The static constructor creates the lock object and the single instance,
 * then calls Ready. Ready walks DBConnectionStrings.ConnStrings and creates one DBA per name
 * through DBFactory.CreateAccess. Get finds a cached DBA by name or by position in ConnStrings,
 * and Refresh reruns Ready so that names added later get cached too. All static access to the
 * sorted list happens under lockCacheObject.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;

namespace DALRALIA.DB
{
    internal sealed class DBAccessorCache
    {
        private static object lockCacheObject;
        /// <summary>
        /// The key is the DBA's ConnectionStringName; the first DBA added under a name stays, and
        /// later ones with the same name are dropped.
        /// </summary>
        private SortedList<string, DBA> _accessorsCache;
        private static readonly DBAccessorCache _instance;

        private DBAccessorCache()
        {
            _accessorsCache = new SortedList<string, DBA>();
        }

        /// <summary>
        /// Order matters here: the lock object and _instance must exist before Ready runs, since
        /// Ready locks on the one and fills the other.
        /// </summary>
        static DBAccessorCache()
        {
            lockCacheObject = new object();
            _instance = new DBAccessorCache();
            Ready();
        }

        public DBA this[string dbname]
        {
            get
            {
                // A missing name throws rather than returning null, so callers never get a null
                // DBA from the indexer.
                if (!_accessorsCache.ContainsKey(dbname))
                {
                    throw new Exception(string.Format("未找到名为[{0}]的数据库访问对象!", dbname));
                }
                return _accessorsCache[dbname];
            }
        }

        private void AddInCache(DBA dbaccessor)
        {
            // A null accessor throws before the duplicate check, and a duplicate name is ignored
            // without error.
            if (dbaccessor == null) throw new NullReferenceException("DBAccessPool.AddInPool dbaccess is null!");
            if (!_accessorsCache.ContainsKey(dbaccessor.ConnectionStringName))
            {
                _accessorsCache.Add(dbaccessor.ConnectionStringName, dbaccessor);
            }
        }

        private bool Exists(DBA dbaccessor)
        {
            if (_accessorsCache.ContainsKey(dbaccessor.ConnectionStringName)) return true;
            return false;
        }

        private bool Exists(string dbConnectionStringName)
        {
            if (_accessorsCache.ContainsKey(dbConnectionStringName)) return true;
            return false;
        }

        public static DBA Get(string dbKeyName)
        {
            // Null or empty names are rejected before the lock is taken.
            if (string.IsNullOrEmpty(dbKeyName)) throw new NullReferenceException("Parameter:dbKeyName is null or empty!");
            lock (lockCacheObject)
            {
                return _instance[dbKeyName];
            }
        }

        /// <summary>
        /// 根据表达式属性的配置项进行DB的实例化，出现如此主要是为同一个数据库有不同的表结构达到绑定时的配置
        /// </summary>
        /// <param name="idxOfConnectionStringName">数据库连接字符串默认的索引</param>
        /// <returns></returns>
        public static DBA Get(ushort idxOfConnectionStringName)
        {
            lock (lockCacheObject)
            {
                // The index is a position in ConnStrings: for example, 0 takes the first entry's
                // Name and returns the DBA cached under that name.
                string key = DBConnectionStrings.ConnStrings[idxOfConnectionStringName].Name;
                return _instance[key];
            }
        }

        private static void InCache(DBA dbaccessor)
        {
            lock (lockCacheObject)
            {
                if (_instance.Exists(dbaccessor)) return;
                _instance.AddInCache(dbaccessor);
            }
        }

        private static void InCache<T>(string dbKeyName) where T : DBAccess
        {
            lock (lockCacheObject)
            {
                if (_instance.Exists(dbKeyName)) return;
                // T must have a public instance constructor that takes a single string, and it is
                // called with the key name.
                ConstructorInfo constructor = typeof(T).GetConstructor(new Type[] { typeof(string) });
                T da = (T)constructor.Invoke(new object[] { dbKeyName });
                var dba = new DBA(da);
                _instance.AddInCache(dba);
            }
        }

        private static void InCache(string dbKeyName)
        {
            lock (lockCacheObject)
            {
                if (_instance.Exists(dbKeyName)) return;
                var da = DBFactory.CreateAccess(dbKeyName);
                var dba = new DBA(da);
                _instance.AddInCache(dba);
            }
        }

        /// <summary>
        /// 系统初试化时进行两组数据库访问对象的注册，一种是配置文件指定的entityframework的ConnectionStringSettings的配置节点，另一种是标准的connectionString
        /// 无论什么类型的数据访问对象都将留意初始化
        /// </summary>
        internal static void Ready()
        {
            lock (lockCacheObject)
            {
                foreach (ConnectionStringSettings conn in DBConnectionStrings.ConnStrings)
                {
                    if (!DBConnectionStrings.Exists(DBConnectionStrings.ConnStrings, conn.Name))
                    {
                        DBConnectionStrings.ConnStrings.Add(new ConnectionStringSettings(conn.Name, conn.ConnectionString, conn.ProviderName));
                    }
                    // Names already cached are skipped, so a repeated call through Refresh only
                    // creates accessors for new entries.
                    if (_instance.Exists(conn.Name)) continue;
                    var da = DBFactory.CreateAccess(conn.Name);
                    var dba = new DBA(da);
                    _instance.AddInCache(dba);
                }
            }
        }
        internal static void Refresh()
        {
            Ready();
        }
    }
}
