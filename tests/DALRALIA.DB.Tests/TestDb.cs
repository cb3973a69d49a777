using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALRALIA.DB
{
    /// <summary>
    /// 测试共用: 注册调用方的MySQL提供程序(一次, 在第一次使用DBA之前), 以及建测试表
    /// </summary>
    public static class TestDb
    {
        public const string Name = "dal";

        static TestDb()
        {
            MySqlAccess.Register();
        }

        public static DBA Dba
        {
            get { return DBA.FromDb(Name); }
        }

        public static KeyValuePair<string, object> P(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        /// <summary>
        /// 重建表 table(ID INT PRIMARY KEY, NAME VARCHAR(50)), 行 ID = 1..count, NAME = "item ID"
        /// </summary>
        public static void Items(string table, int count)
        {
            Dba.ExecuteNoQuery("DROP TABLE IF EXISTS " + table);
            Dba.ExecuteNoQuery("CREATE TABLE " + table + " (ID INT PRIMARY KEY, NAME VARCHAR(50))");
            for (int i = 1; i <= count; i++)
            {
                Dba.ExecuteNoQueryByKeyValuePairs("INSERT INTO " + table + " (ID, NAME) VALUES (@ID, @NAME)", P("ID", i), P("NAME", "item " + i));
            }
        }
    }
}
