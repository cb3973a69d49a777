/*
 * Checks saving DataTable changes back to MySQL through the DataSet, DataTable, single-row and
 * row-array overloads, on DBA and on an open connection. Row states decide what is written. So
 * after each save, the test calls AcceptChanges on the saved rows before changing the next one.
 */
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace DALRALIA.DB
{
    public class UpdateTests : DbTest
    {
        private static string[] Names(string table)
        {
            return Dba.ExecuteGetData("SELECT NAME FROM " + table + " ORDER BY ID").AsEnumerable().Select(r => r.Field<string>(0)).ToArray();
        }

        [Fact]
        public void ChangedAndAddedRowsAreSaved()
        {
            Items("T_UPD", 4);
            DataSet ds = Dba.ExecuteGetDataSet("SELECT * FROM T_UPD ORDER BY ID");
            DataTable t = ds.Tables[0];
            // Renames the loaded table to T_UPD, the same name passed to UpdateDataSet.
            t.TableName = "T_UPD";
            t.Rows[0]["NAME"] = "one";
            t.Rows.Add(5, "five");
            // One modified row and one added row give 2 affected rows.
            Assert.Equal(2, Dba.UpdateDataSet(ds, "T_UPD"));
            // Without AcceptChanges, row 1 and the new row would still be pending and would be
            // written and counted again by the next update.
            t.AcceptChanges();

            t.Rows[1]["NAME"] = "two";
            // The parameterized select supplies the schema the update is built from. Only row 2 is
            // modified, so 1 row is written.
            Assert.Equal(1, Dba.UpdateDataTableByKeyValuePairs(t, "T_UPD", "SELECT * FROM T_UPD WHERE ID > @ID", P("ID", 0)));
            t.Rows[1].AcceptChanges();

            t.Rows[2]["NAME"] = "three";
            Assert.Equal(1, Dba.UpdateRow(t.Rows[2], "T_UPD"));
            t.Rows[2].AcceptChanges();

            t.Rows[3]["NAME"] = "four";
            // Row 4 is the only pending change left, so exactly 1 row is written.
            Assert.Equal(1, Dba.UpdateRows("T_UPD", t.Rows[3]));

            Assert.Equal(new[] { "one", "two", "three", "four", "five" }, Names("T_UPD"));
        }

        [Fact]
        public void RowsWithDbParametersAreSaved()
        {
            Items("T_UPD_ROWS", 2);
            DataTable t = Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_UPD_ROWS ORDER BY ID");
            t.Rows[0]["NAME"] = "x";
            // t.Select() passes every row, but only the modified first row counts.
            Assert.Equal(1, Dba.UpdateRowsByDbParameters(t.Select(), "T_UPD_ROWS", "SELECT * FROM T_UPD_ROWS WHERE ID > @ID", new MySqlParameter("@ID", 0)));
            t.Rows[1]["NAME"] = "y";
            using (var conn = Open())
            {
                // On the connection, the same call writes only the row it is given.
                Assert.Equal(1, conn.UpdateRowsByDbParameters(new[] { t.Rows[1] }, "T_UPD_ROWS", "SELECT * FROM T_UPD_ROWS WHERE ID > @ID", new MySqlParameter("@ID", 0)));
            }
            Assert.Equal(new[] { "x", "y" }, Names("T_UPD_ROWS"));
        }
    }
}
