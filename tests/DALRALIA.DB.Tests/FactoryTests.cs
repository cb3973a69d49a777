/*
 * Checks how DBFactory maps provider names to DBType and builds DBAccess instances. It covers name
 * lookup, the WCF override switch, creators registered per type, creation by connection-string
 * index and from an EntityClient string, and the adapters of the built-in SQL Server and Oracle
 * accesses. Most checks only inspect the created objects. Only the EntityClient case runs a query.
 */
using System;
using System.Data.OracleClient;
using System.Data.SqlClient;
using Xunit;

namespace DALRALIA.DB
{
    public class FactoryTests : DbTest
    {
        [Fact]
        public void ProviderNamesMapToDatabaseTypes()
        {
            Assert.Equal(DBType.SqlServer, DBFactory.GetDbType("System.Data.SqlClient"));
            Assert.Equal(DBType.MSOracle, DBFactory.GetDbType("System.Data.OracleClient"));
            Assert.Equal(DBType.Access, DBFactory.GetDbType("System.Data.OleDb"));
            Assert.Equal(DBType.OracleDataAccess, DBFactory.GetDbType("Oracle.DataAccess.Client"));
            Assert.Equal(DBType.OraManagedDataAccess, DBFactory.GetDbType("Oracle.ManagedDataAccess.Client"));
            Assert.Equal(DBType.MySql, DBFactory.GetDbType("MySql.Data.MySqlClient"));
            Assert.Equal(DBType.SQLite, DBFactory.GetDbType("System.Data.SQLite"));
            Assert.Equal(DBType.WCF, DBFactory.GetDbType("WCF"));
            // A provider name outside the known set maps to UNKNOWN instead of throwing.
            Assert.Equal(DBType.UNKNOWN, DBFactory.GetDbType("System.Data.Odbc"));

            // While WCF is enabled, even a SqlClient name resolves to WCF. The finally restores
            // the switch so later tests see normal mapping.
            DBFactory.UseWCF(true);
            try
            {
                Assert.True(DBFactory.WcfEnabled);
                Assert.Equal(DBType.WCF, DBFactory.GetDbType("System.Data.SqlClient"));
            }
            finally
            {
                DBFactory.UseWCF(false);
            }

            // UNKNOWN has no creator, so CreateAccess throws NotImplementedException for the Odbc
            // name.
            Assert.Throws<NotImplementedException>(() => DBFactory.CreateAccess("dal_odbc", "System.Data.Odbc"));
            // Registers a SQLite creator that throws with the connection name. The next line
            // proves CreateAccess routes through the registered delegate.
            DBFactory.HowToCreateAccess(DBType.SQLite, name => { throw new ArgumentException(name); });
            Assert.Throws<ArgumentException>(() => DBFactory.CreateAccess("dal_sqlite", "System.Data.SQLite"));
        }

        [Fact]
        public void CreateAccessByIndexAndFromEntityClientString()
        {
            // Index 0 selects the first configured connection string, which is expected to be the
            // dal entry and to yield a MySqlAccess.
            Assert.Equal(Name, Assert.IsType<MySqlAccess>(DBFactory.CreateAccess(0)).DbConnectionStringName);

            // Wraps the dal string in an EntityClient string whose provider is MySql. CreateAccess
            // must read the inner provider to return MySqlAccess, and SELECT 1 proves the inner
            // connection string works.
            DBConnectionStrings.Init("dal_ef", "metadata=res://*/Model.csdl;provider=MySql.Data.MySqlClient;provider connection string=\""
                + DBConnectionStrings.ConnStrings[Name].ConnectionString + "\"", "System.Data.EntityClient");
            Assert.IsType<MySqlAccess>(DBFactory.CreateAccess("dal_ef"));
            Assert.Equal(1, DBA.FromDb("dal_ef").ExecuteScalar<int>("SELECT 1"));
        }

        [Fact]
        public void BuiltInProvidersAreBuiltFromTheirProviderNames()
        {
            // dal_sqlserver and dal_oracle serve only as names here. No connection is opened; the
            // test checks only types, parameter prefix and DatabaseType.
            DBAccess sqlServer = DBFactory.CreateAccess("dal_sqlserver", "System.Data.SqlClient");
            Assert.IsType<SqlServer>(sqlServer);
            Assert.IsType<SqlServerAdapter>(sqlServer.Adapter);
            Assert.Equal('@', sqlServer.ParameterChar);
            Assert.Equal(DBType.SqlServer, sqlServer.DatabaseType);

            DBAccess oracle = DBFactory.CreateAccess("dal_oracle", "System.Data.OracleClient");
            Assert.IsType<OracleClientDataAccess>(oracle);
            Assert.IsType<OracleClientDataAccessAdapter>(oracle.Adapter);
            Assert.Equal(':', oracle.ParameterChar);
            Assert.Equal(DBType.MSOracle, oracle.DatabaseType);

            // CreateAdapter and BuildCommands are called on new, unopened connections. The test
            // passes if the provider's adapter type comes back and BuildCommands does not throw.
            var sqlAdapter = Assert.IsType<SqlDataAdapter>(new SqlConnection().CreateAdapter());
            sqlAdapter.BuildCommands();
            var oraAdapter = Assert.IsType<OracleDataAdapter>(new OracleConnection().CreateAdapter());
            oraAdapter.BuildCommands();
        }
    }
}
