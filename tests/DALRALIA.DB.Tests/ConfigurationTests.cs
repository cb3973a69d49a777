using System;
using System.Configuration;
using System.Linq;
using Xunit;

namespace DALRALIA.DB
{
    public class ConfigurationTests : DbTest
    {
        private const string Plain = "Server=127.0.0.1;Port=3306;Initial Catalog=dal;User Id=dal;Password=dal;SslMode=None";

        [Fact]
        public void AccessorsFollowTheConfiguredNames()
        {
            Assert.Equal(Name, DBA.DefaultDbName);
            Assert.Equal(Name, DBA.Default.ConnectionStringName);
            Assert.Equal(DBType.MySql, DBA.DftDbType);
            Assert.Equal("dal_encrypted", DBA.FromDb("dal_encrypted").ConnectionStringName);
            Assert.Equal(Name, DBA.FromDb("no_such_db").ConnectionStringName);
            Assert.False(DBConnectionStrings.ConnStrings.Exists("no_such_db"));
            Assert.Equal("dal", DBConnectionStrings.GetSchemaName(Name));

            // Init registers a connection string at run time, and FromDb can use it at once.
            DBConnectionStrings.Init("dal_second", Plain, "MySql.Data.MySqlClient");
            Assert.Equal(1, DBA.FromDb("dal_second").ExecuteScalar<int>("SELECT 1"));
        }

        [Fact]
        public void MalformedConnectionStringsReportTheirCause()
        {
            // "User Id" without "=" makes the parse fail; the IndexOutOfRangeException is kept as
            // the inner exception of a plain Exception.
            DBConnectionStrings.Init("dal_no_user", "Server=127.0.0.1;User Id", "MySql.Data.MySqlClient");
            Assert.IsType<IndexOutOfRangeException>(Assert.Throws<Exception>(() => DBConnectionStrings.GetSchemaName("dal_no_user")).InnerException);

            // An unclosed quote in the password surfaces as an inner ArgumentException when the
            // connection string is read.
            DBConnectionStrings.Init("dal_unquoted", "Server=127.0.0.1;Password='dal", "MySql.Data.MySqlClient");
            Assert.IsType<ArgumentException>(Assert.Throws<Exception>(() => new MySqlAdapter("dal_unquoted").ConnectionString).InnerException);
        }

        [Fact]
        public void ConnectionStringTableHoldsEveryConfiguredString()
        {
            var table = DBConnectionStrings.GetConnectionStringTable();
            foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
            {
                // Each configured name must appear exactly once; Single fails on none or on
                // duplicates.
                var row = table.Select("Name = '" + settings.Name + "'").Cast<ConnectionsDataSet.ConnectionStringInfoRow>().Single();
                Assert.Equal(settings.ProviderName, row.ProviderName);
                Assert.Equal(settings.Name + " (" + settings.ProviderName + ")", row.Description);
            }
        }

        [Fact]
        public void EncryptedConnectionStringsAreDecrypted()
        {
            string cipher = ConfigurationManager.ConnectionStrings["dal_encrypted"].ConnectionString;
            Assert.Equal(Plain, DBConnectionStrings.DecryptConnectionString(cipher));
            Assert.Equal(Plain, DBConnectionStrings.ConnStrings["dal_encrypted"].ConnectionString);
            Assert.Equal(1, DBA.FromDb("dal_encrypted").ExecuteScalar<int>("SELECT 1"));

            // Text that is not a cipher comes back unchanged, whether it is plain text, base64
            // that does not decrypt, or not base64 at all.
            Assert.Equal(Plain, DBConnectionStrings.DecryptConnectionString(Plain));
            Assert.Equal("bm90LWEtY2lwaGVy", DBConnectionStrings.DecryptConnectionString("bm90LWEtY2lwaGVy"));
            Assert.Equal("not base64!", DBConnectionStrings.DecryptConnectionString("not base64!"));
        }
    }
}
