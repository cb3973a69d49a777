/*
 * Shared base for the database tests. A static constructor registers the MySQL access before any
 * test reaches DBA. Helpers then rebuild fixture tables and procedures through the same DBA entry
 * that the tests query. Procedures builds on Items, and a test must call its fixture helper before
 * it reads the table. Parallel runs are disabled for the assembly because tests drop and recreate
 * tables and procedures on one shared database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALRALIA.DB
{
    /// <summary>
    /// 测试基类: 在第一次使用DBA之前注册一次调用方的MySQL提供程序, 并提供建表等共用方法
    /// </summary>
    public abstract class DbTest
    {
        /// <summary>
        /// Connection string entry that Dba, Open and every test use.
        /// </summary>
        protected const string Name = "dal";

        static DbTest()
        {
            // Runs before the first use of a DbTest static member, so registration always comes
            // before any DBA call made through Dba.
            MySqlAccess.Register();
        }

        protected static DBA Dba
        {
            get { return DBA.FromDb(Name); }
        }

        protected static KeyValuePair<string, object> P(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        protected static MySqlConnection Open()
        {
            // Opens a raw MySqlConnection on the same connection string, for tests that call
            // methods on a connection directly. The caller owns and disposes it.
            var conn = new MySqlConnection(DBConnectionStrings.ConnStrings[Name].ConnectionString);
            conn.Open();
            return conn;
        }

        protected static int[] Ids(DataTable table)
        {
            // Reads the ID of each row in order. Convert.ToInt32 accepts whichever numeric type
            // the provider returns.
            return table.AsEnumerable().Select(r => Convert.ToInt32(r["ID"])).ToArray();
        }

        /// <summary>
        /// 重建表 table(ID INT PRIMARY KEY, NAME VARCHAR(50)), 行 ID = 1..count, NAME = "item ID"
        /// </summary>
        protected static void Items(string table, int count)
        {
            // Dropping first makes each call start from exactly count rows, whatever an earlier
            // run left. For example, count 3 gives IDs 1, 2, 3 named item 1 to item 3.
            Dba.ExecuteNoQuery("DROP TABLE IF EXISTS " + table);
            Dba.ExecuteNoQuery("CREATE TABLE " + table + " (ID INT PRIMARY KEY, NAME VARCHAR(50))");
            for (int i = 1; i <= count; i++)
            {
                Dba.ExecuteNoQueryByKeyValuePairs("INSERT INTO " + table + " (ID, NAME) VALUES (@ID, @NAME)", P("ID", i), P("NAME", "item " + i));
            }
        }

        /// <summary>
        /// 表T_PROC(3行)和存储过程P_NAME(IN pid, OUT pname), P_LIST(IN pid)
        /// </summary>
        protected static void Procedures()
        {
            Items("T_PROC", 3);
            Dba.ExecuteNoQuery("DROP PROCEDURE IF EXISTS P_NAME");
            // P_NAME hands the name back through an OUT parameter, while P_LIST returns a result
            // set, so both output styles get covered.
            Dba.ExecuteNoQuery("CREATE PROCEDURE P_NAME(IN pid INT, OUT pname VARCHAR(50)) SELECT NAME INTO pname FROM T_PROC WHERE ID = pid");
            Dba.ExecuteNoQuery("DROP PROCEDURE IF EXISTS P_LIST");
            Dba.ExecuteNoQuery("CREATE PROCEDURE P_LIST(IN pid INT) SELECT * FROM T_PROC WHERE ID >= pid ORDER BY ID");
        }
    }
}
