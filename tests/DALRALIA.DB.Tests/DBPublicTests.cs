using System.Data;
using System.Linq;
using Xunit;

namespace DALRALIA.DB
{
    public class DBPublicTests : DbTest
    {
        [Fact]
        public void RecognisesCommandsAndDatabases()
        {
            Assert.True("P_NAME".isProcedure());
            Assert.False("update T set A = 1".isProcedure());
            Assert.True("select * from T".isSelect());
            Assert.False("DELETE FROM T".isSelect());
            Assert.False("SELECT\r\n  ID FROM T".isProcedure());
            Assert.True("SELECT\tID FROM T".isSelect());
            Assert.True(DBPublic.IsOracle(DBType.OraManagedDataAccess));
            Assert.False(DBPublic.IsOracle(DBType.SqlServer));
            Assert.False(Dba.IsOracle());
        }

        [Fact]
        public void ConvertsParameterPrefixes()
        {
            // Only the parameter prefix changes; the colons inside the quoted 'HH24:MI:SS' must
            // stay.
            Assert.Equal("SELECT TO_CHAR(D, 'HH24:MI:SS') FROM T WHERE ID = :ID", "SELECT TO_CHAR(D, 'HH24:MI:SS') FROM T WHERE ID = @ID".ToOraSql());
            Assert.Equal("SELECT * FROM T WHERE ID = @ID AND NAME = @NAME", "SELECT * FROM T WHERE ID = :ID AND NAME = :NAME".ToSqlServerSql());
        }

        [Fact]
        public void GeneratesParametersFromRows()
        {
            DataTable t = new DataTable();
            t.Columns.Add("ID", typeof(int));
            t.Columns.Add("NAME", typeof(string));
            DataRow oldRow = t.Rows.Add(1, "old");
            DataRow newRow = t.Rows.Add(1, "new");

            // ID and NAME come from the row's columns; "B1" and "user" must end up as BILL_ID and
            // UPDATED_BY.
            var pairs = "UPDATE T SET NAME = @NAME, UPDATED_BY = @UPDATED_BY WHERE ID = @ID AND BILL_ID = @BILL_ID".GenParameters(Name, newRow, "B1", "user");
            Assert.Equal(new[] { "BILL_ID:B1", "ID:1", "NAME:new", "UPDATED_BY:user" }, pairs.Select(p => p.Key + ":" + p.Value).OrderBy(s => s));

            // The OLD_ and NEW_ prefixes take the column value from the old row and from the new
            // row respectively.
            pairs = "UPDATE T SET NAME = @NEW_NAME WHERE NAME = @OLD_NAME".GenParameters(Name, oldRow, newRow);
            Assert.Equal(new[] { "NEW_NAME:new", "OLD_NAME:old" }, pairs.Select(p => p.Key + ":" + p.Value).OrderBy(s => s));
        }

        [Fact]
        public void SplitsScriptsIntoBlocks()
        {
            // Statements are split at ';' followed by a blank line. The BEGIN..END block keeps its
            // "END;", while plain statements lose the ';' and start with a space.
            var blocks = "INSERT INTO T VALUES (1);\r\n\r\nBEGIN\r\n  X;\r\nEND;\n\nDELETE FROM T;".ParseSqlBlocks();
            Assert.Equal(3, blocks.Count);
            Assert.Equal(" INSERT INTO T VALUES (1)", blocks[0]);
            Assert.EndsWith("END;", blocks[1]);
            Assert.Equal(" DELETE FROM T", blocks[2]);
        }
    }
}
