/*
 * Checks paged queries. ExecuteGetDataSetForPaging runs on MySQL and returns the page's rows plus
 * an ALL_COUNT column. MakeSQLStringByPage is checked only as SQL text for SQL Server and Oracle.
 * The arguments are query, filter, page size, page number and a known total.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DALRALIA.DB
{
    public class PagingTests : DbTest
    {
        private static int[] AllCounts(DataTable page)
        {
            // Every row carries the same total, so Distinct reduces a page to one value.
            return page.AsEnumerable().Select(r => Convert.ToInt32(r["ALL_COUNT"])).Distinct().ToArray();
        }

        [Fact]
        public void PageHoldsItsRowsAndTheCountOfAll()
        {
            Items("T_PAGE", 5);
            // Filter ID > 1 leaves IDs 2 to 5, which is 4 rows. With page size 2, page 2 holds IDs
            // 4 and 5. A total of 0 makes the count be computed, giving 4.
            DataTable page = Dba.ExecuteGetDataSetForPaging("SELECT * FROM T_PAGE", "ID > 1", 2, 2, 0).Tables[0];
            Assert.Equal(new[] { 4, 5 }, Ids(page));
            Assert.Equal(new[] { 4 }, AllCounts(page));

            // A nonzero total of 9 is reported as given, not counted.
            Assert.Equal(new[] { 9 }, AllCounts(Dba.ExecuteGetDataSetForPaging("SELECT * FROM T_PAGE", "ID > 1", 2, 2, 9).Tables[0]));
            // Page 3 starts past the 4 filtered rows, so it comes back empty instead of failing.
            Assert.Empty(Dba.ExecuteGetDataSetForPaging("SELECT * FROM T_PAGE", "ID > 1", 2, 3, 0).Tables[0].Rows);

            // The query's own ORDER BY survives paging: page 1 is 5, 4. With an empty filter,
            // ALL_COUNT counts all 5 rows.
            page = Dba.ExecuteGetDataSetForPaging("SELECT * FROM T_PAGE ORDER BY ID DESC", "", 2, 1, 0).Tables[0];
            Assert.Equal(new[] { 5, 4 }, Ids(page));
            Assert.Equal(new[] { 5 }, AllCounts(page));
        }

        [Fact]
        public void SqlServerAndOracleNumberTheRows()
        {
            string sqlServer = SQLPage.MakeSQLStringByPage(DBType.SqlServer, "SELECT * FROM T", "ID > 1", 10, 3, 0);
            Assert.Contains("ROW_NUMBER() OVER", sqlServer);
            Assert.Contains("(SELECT COUNT(*) FROM (SELECT * FROM T WHERE ID > 1) C) AS ALL_COUNT", sqlServer);
            // Page 3 of size 10 covers row numbers 21 to 30, hence > 20 and <= 30.
            Assert.Contains("P.ROW_NUM > 20 AND P.ROW_NUM <= 30", sqlServer);

            string oracle = SQLPage.MakeSQLStringByPage(DBType.OraManagedDataAccess, "SELECT * FROM T", "", 10, 3, 7);
            // Oracle caps the inner query at ROWNUM <= 30 and filters > 20 outside it. The passed
            // total 7 is inlined as a constant instead of a COUNT subquery.
            Assert.Contains("SELECT ROWNUM AS ROW_NUM, Q.*, 7 AS ALL_COUNT FROM (SELECT * FROM T) Q WHERE ROWNUM <= 30", oracle);
            Assert.Contains("P.ROW_NUM > 20", oracle);
        }
    }
}
