/*
 * Checks schema queries against a table with a composite primary key and a unique constraint, the
 * server clock, and bulk insert of a DataTable. Each test recreates T_META first, so both start
 * from an empty table.
 */
using System;
using System.Data;
using Xunit;

namespace DALRALIA.DB
{
    public class MetadataTests : DbTest
    {
        private static void CreateMetaTable()
        {
            Dba.ExecuteNoQuery("DROP TABLE IF EXISTS T_META");
            // The key is declared as B then A, so the expected order B, A shows that
            // GetPrimaryColumns keeps key order rather than column order.
            Dba.ExecuteNoQuery("CREATE TABLE T_META (A INT, B INT, CODE VARCHAR(10), NAME VARCHAR(20), PRIMARY KEY (B, A), CONSTRAINT UQ_META UNIQUE (CODE))");
        }

        [Fact]
        public void TablesKeysAndServerDate()
        {
            CreateMetaTable();
            // The three overloads take the connection name, its index, or nothing. All of them
            // must see the same database.
            Assert.Contains("T_META", Dba.GetAllTableNames(Name));
            Assert.Contains("T_META", Dba.GetAllTableNames(0));
            Assert.Contains("T_META", Dba.GetAllTableNames());

            var primary = Dba.GetPrimaryColumns("T_META");
            Assert.Equal(new[] { "PRIMARY" }, primary.Keys);
            Assert.Equal(new[] { "B", "A" }, primary["PRIMARY"]);
            var unique = Dba.GetUniqueColumns("T_META");
            Assert.Equal(new[] { "UQ_META" }, unique.Keys);
            Assert.Equal(new[] { "CODE" }, unique["UQ_META"]);

            // Allows five minutes either way for clock difference between the test machine and the
            // server.
            Assert.InRange(Dba.GetServerDate(), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }

        [Fact]
        public void BulkCopyInsertsEveryRow()
        {
            CreateMetaTable();
            DataTable rows = new DataTable("T_META");
            rows.Columns.Add("A", typeof(int));
            rows.Columns.Add("B", typeof(int));
            rows.Columns.Add("CODE", typeof(string));
            rows.Columns.Add("NAME", typeof(string));
            for (int i = 1; i <= 3; i++) rows.Rows.Add(i, 1, "C" + i, "bulk " + i);
            // AcceptChanges marks the rows Unchanged, and the expected count of 3 shows
            // BuilkCopyData still copies them.
            rows.AcceptChanges();

            Assert.Equal(3, DBFactory.CreateAccess(Name).BuilkCopyData(rows));
            // All three rows have B = 1, so the filtered count confirms every row reached the
            // table.
            Assert.Equal(3, Dba.GetCount("T_META", "B = 1"));
        }
    }
}
