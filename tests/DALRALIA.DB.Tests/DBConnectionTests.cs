using System.Data;
using Xunit;

namespace DALRALIA.DB
{
    public class DBConnectionTests : DbTest
    {
        [Fact]
        public void ExtensionMethodsWorkOnAnOpenConnection()
        {
            Items("T_CONN", 3);
            using (var conn = Open())
            {
                Assert.Equal(1, conn.ExecuteNonQueryByKeyValuePairs("UPDATE T_CONN SET NAME = @NAME WHERE ID = @ID", P("NAME", "one"), P("ID", 1)));
                DataTable t = conn.GetDataTableByKeyValuePairs("SELECT * FROM T_CONN WHERE ID >= @ID ORDER BY ID", P("ID", 1));
                Assert.Equal("one", t.Rows[0]["NAME"]);

                t.Rows[2]["NAME"] = "three";
                // The connection is opened again before each group of calls, so the test does not
                // rely on the state the previous extension calls leave it in.
                conn.Open();
                // Only row 3 was changed, so exactly one row is written back.
                Assert.Equal(1, conn.UpdateDataTable(t, "T_CONN"));
                Assert.Equal("three", conn.ExecuteScalarByKeyValuePairs<string>("SELECT NAME FROM T_CONN WHERE ID = @ID", P("ID", 3)));
                Assert.Equal(3, conn.GetCount("T_CONN", ""));

                conn.Open();
                Assert.Equal(1, conn.ExecuteNonQuery("UPDATE T_CONN SET NAME = {0} WHERE ID = {1}", "it's two", 2));
                Assert.Equal("it's two", conn.ExecuteScalar<string>("SELECT NAME FROM T_CONN WHERE ID = {0}", 2));
                // When no row matches, the int overload gives 0 rather than an exception.
                Assert.Equal(0, conn.ExecuteScalarByKeyValuePairs<int>("SELECT ID FROM T_CONN WHERE ID = @ID", P("ID", 9)));
            }
        }
    }
}
