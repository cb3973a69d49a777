using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace DALRALIA.DB
{
    /// <summary>
    /// 以类名为表名的强类型表(GetCount&lt;T&gt;, ExecuteGetData&lt;T&gt;)
    /// </summary>
    public class T_TYPED : DataTable
    {
    }

    public class CommandTests : DbTest
    {
        [Fact]
        public void NonQueryAndScalarTakeEveryParameterForm()
        {
            // Items rebuilds the table empty, so each insert below affects exactly one row and IDs
            // 1 to 3 never collide with the primary key.
            Items("T_CMD", 0);
            Assert.Equal(1, Dba.ExecuteNoQueryByKeyValuePairs("INSERT INTO T_CMD (ID, NAME) VALUES (@ID, @NAME)", P("ID", 1), P("NAME", "a")));
            Assert.Equal(1, Dba.ExecuteNoQueryByDbParameters("INSERT INTO T_CMD (ID, NAME) VALUES (@ID, @NAME)", new MySqlParameter("@ID", 2), new MySqlParameter("@NAME", "b")));
            Assert.Equal(1, Dba.ExecuteNoQuery("INSERT INTO T_CMD (ID, NAME) VALUES ({0}, {1})", 3, "c'd"));

            // The apostrophe inside the SQL comment must not disturb parameter handling; the query
            // must still return "a".
            Assert.Equal("a", Dba.ExecuteScalarByKeyValuePairs<string>("SELECT NAME FROM T_CMD WHERE ID = @ID /* the item's name */", P("ID", 1)));
            Assert.Equal("b", Dba.ExecuteScalarByDbParameters<string>("SELECT NAME FROM T_CMD WHERE ID = @ID", new MySqlParameter("@ID", 2)));
            Assert.Equal("c'd", Dba.ExecuteScalar<string>("SELECT NAME FROM T_CMD WHERE ID = {0}", 3));
            // MAX over no rows yields NULL, and the int overload must return 0 for it rather than
            // throw.
            Assert.Equal(0, Dba.ExecuteScalarByKeyValuePairs<int>("SELECT MAX(ID) FROM T_CMD WHERE ID > @ID", P("ID", 9)));
        }

        [Fact]
        public void QueriesExpandInListsAndOptionalFilters()
        {
            Items("T_TYPED", 5);
            // With rows 1 to 5, ID > 1 AND ID < 4 leaves 2 and 3.
            Assert.Equal(new[] { 2, 3 }, Ids(Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_TYPED WHERE ID > @ID AND ID < @MAX ORDER BY ID", P("ID", 1), P("MAX", 4))));
            Assert.Equal(new[] { 1, 4 }, Ids(Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_TYPED WHERE ID IN (@IDS) ORDER BY ID", P("IDS", new[] { 1, 4 }))));
            Assert.Equal(new[] { 1, 4 }, Ids(Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_TYPED WHERE ID IN(@IDS) ORDER BY ID", P("IDS", new[] { 1, 4 }))));
            Assert.Equal(new[] { 2, 5 }, Ids(Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_TYPED WHERE NAME IN (@NAMES) ORDER BY ID", P("NAMES", new[] { "item 2", "item 5" }))));

            const string optional = "SELECT * FROM T_TYPED WHERE (/*? NAME < NAME = @NAME | 1=1 >*/) ORDER BY ID";
            Assert.Equal(new[] { 3 }, Ids(Dba.ExecuteGetDataByKeyValuePairs(optional, P("NAME", "item 3"))));
            Assert.Equal(5, Dba.ExecuteGetDataByKeyValuePairs(optional, P("NAME", null)).Rows.Count);

            Assert.Equal(new[] { 5 }, Ids(Dba.ExecuteGetDataByDbParameters<T_TYPED>("SELECT * FROM T_TYPED WHERE ID = @ID", new MySqlParameter("@ID", 5))));
            Assert.Equal(new[] { 2 }, Ids(Dba.ExecuteGetData<T_TYPED>("SELECT * FROM T_TYPED WHERE ID = {0}", 2)));
        }

        [Fact]
        public void SeveralTablesAreNamedAfterTheirDefinitions()
        {
            Items("T_MULTI", 3);
            const string one = "SELECT * FROM T_MULTI WHERE ID = @ID", rest = "SELECT * FROM T_MULTI WHERE ID > @ID";
            DataSet[] sets;
            // The connection overloads need a caller-owned open connection; all four calls must
            // name their tables from the first item of each tuple.
            using (var conn = Open())
            {
                // Each tuple is (table name, SQL, parameters), and the parameters may be an array
                // or a single value.
                sets = new[]
                {
                    Dba.ExecuteGetDataSet<DataSet>(Tuple.Create("FIRST", one, new[] { P("ID", 1) }), Tuple.Create("SECOND", rest, P("ID", 1))),
                    Dba.ExecuteGetDataSet<DataSet>(Tuple.Create("FIRST", one, new DbParameter[] { new MySqlParameter("@ID", 1) }), Tuple.Create("SECOND", rest, (DbParameter)new MySqlParameter("@ID", 1))),
                    conn.GetDataSet<DataSet>(Tuple.Create("FIRST", one, new[] { P("ID", 1) }), Tuple.Create("SECOND", rest, P("ID", 1))),
                    conn.GetDataSet<DataSet>(Tuple.Create("FIRST", one, new DbParameter[] { new MySqlParameter("@ID", 1) }), Tuple.Create("SECOND", rest, (DbParameter)new MySqlParameter("@ID", 1)))
                };
            }
            foreach (DataSet ds in sets)
            {
                Assert.Equal(new[] { 1 }, Ids(ds.Tables["FIRST"]));
                Assert.Equal(new[] { 2, 3 }, Ids(ds.Tables["SECOND"]));
            }
        }

        [Fact]
        public void SingleRowReadsRaiseTheirErrors()
        {
            Items("T_ROW", 3);
            const string byId = "SELECT * FROM T_ROW WHERE ID = @ID";
            Assert.Equal("item 2", Dba.ExecuteGetRowByKeyValuePairs(false, false, byId, P("ID", 2))["NAME"]);
            Assert.Contains("未找到", Assert.Throws<Exception>(() => Dba.ExecuteGetRowByKeyValuePairs(false, false, byId, P("ID", 9))).Message);
            Assert.Null(Dba.ExecuteGetDataRowByDbParameters(true, false, byId, new MySqlParameter("@ID", 9)));
            Assert.Contains("多行", Assert.Throws<Exception>(() => Dba.ExecuteGetDataRow(false, false, "SELECT * FROM T_ROW WHERE ID > {0}", 1)).Message);
            Assert.Equal(1, Dba.ExecuteGetDataRow(false, true, "SELECT * FROM T_ROW ORDER BY ID")["ID"]);
        }

        [Fact]
        public void CountsRowsOfANamedOrTypedTable()
        {
            Items("T_TYPED", 4);
            // An empty condition counts every row.
            Assert.Equal(4, Dba.GetCount("T_TYPED", ""));
            // The table name comes from the class name T_TYPED; of rows 1 to 4, ID > 2 leaves 2.
            Assert.Equal(2, Dba.GetCount<T_TYPED>("ID > 2"));
        }

        [Fact]
        public void SchemaOfAQueryHasItsColumnsAndNoRows()
        {
            Items("T_SCHEMA", 2);
            foreach (DataSet ds in new[]
            {
                Dba.ExecuteGetDataSetSchemaByKeyValuePairs("SELECT ID, NAME FROM T_SCHEMA where ID = @ID", P("ID", 1)),
                Dba.ExecuteGetDataSetSchemaByDbParameters("SELECT ID, NAME FROM T_SCHEMA WHERE ID = @ID", new MySqlParameter("@ID", 1))
            })
            {
                // Only the schema is read, so there are no rows even though ID 1 exists, but
                // columns and their types are present.
                Assert.Empty(ds.Tables[0].Rows);
                Assert.Equal(new[] { "ID", "NAME" }, ds.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(typeof(int), ds.Tables[0].Columns["ID"].DataType);
            }
            // The column name follows the alias.
            Assert.Equal("SOMEWHERE", Dba.ExecuteGetDataSetSchema("SELECT ID AS SOMEWHERE FROM T_SCHEMA").Tables[0].Columns[0].ColumnName);
        }

        [Fact]
        public void ParametersAreFoundWithTheirTypes()
        {
            const string sql = "SELECT * FROM T_CMD WHERE ID = @ID AND NAME = @NAME AND @AT IS NOT NULL";
            // The type of each parameter is taken from the value given for it.
            var typed = Dba.GetParametersByKeyVauePairs(sql, P("ID", 1), P("NAME", "a"), P("AT", new DateTime(2020, 1, 1)));
            Assert.Equal(typeof(int), typed["ID"]);
            Assert.Equal(typeof(string), typed["NAME"]);
            Assert.Equal(typeof(DateTime), typed["AT"]);

            // With no values, every parameter found is typed string, and the keys come back as AT,
            // ID, NAME rather than in order of appearance.
            var named = Dba.GetParametersByKeyVauePairs(sql);
            Assert.Equal(new[] { "AT", "ID", "NAME" }, named.Keys);
            Assert.All(named.Values, t => Assert.Equal(typeof(string), t));
        }
    }
}
