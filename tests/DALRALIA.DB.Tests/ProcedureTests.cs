/*
 * Checks stored procedure calls through DBA and directly on an open connection. Output parameters
 * come back in a dictionary keyed by parameter name, and result sets come back as a DataTable.
 * Procedures() rebuilds T_PROC and the procedures first.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using Xunit;

namespace DALRALIA.DB
{
    public class ProcedureTests : DbTest
    {
        [Fact]
        public void ProceduresGiveBackOutputsAndTables()
        {
            Procedures();
            // Only @pid is passed, yet @pname is returned, so this overload must discover the OUT
            // parameter itself.
            Assert.Equal("item 2", Dba.ExecuteProcedureByKeyValuePairs("P_NAME", P("@pid", 2))["@pname"]);

            // With DbParameters, the caller declares the output parameter, including its direction
            // and size.
            var output = new MySqlParameter("@pname", MySqlDbType.VarChar, 50) { Direction = ParameterDirection.Output };
            Assert.Equal("item 3", Dba.ExecuteProcedureByDbParameters("P_NAME", new MySqlParameter("@pid", 3), output)["@pname"]);
            Assert.Equal("item 1", Dba.ExecuteProcedure("P_NAME", P("@pid", 1))["@pname"]);

            Dba.ExecuteNoQuery("DROP PROCEDURE IF EXISTS P_SET");
            Dba.ExecuteNoQuery("CREATE PROCEDURE P_SET(IN pid INT) UPDATE T_PROC SET NAME = 'set' WHERE ID = pid");
            // P_SET has no output, so only the changed row shows that the call ran.
            Dba.ExecuteProcedureByDbParameters("P_SET", new MySqlParameter("@pid", 1));
            Assert.Equal("set", Dba.ExecuteScalarByKeyValuePairs<string>("SELECT NAME FROM T_PROC WHERE ID = @ID", P("ID", 1)));

            Assert.Equal(new[] { 2, 3 }, Ids(Dba.ExecuteProcedureGetTable("P_LIST", new MySqlParameter("@pid", 2))));
            // Calling P_LIST without its IN parameter raises a plain Exception whose message
            // contains the library's empty-parameter text.
            Assert.Contains("参数为空", Assert.Throws<Exception>(() => Dba.ExecuteProcedureGetTable("P_LIST")).Message);
        }

        [Fact]
        public void ProcedureOnAConnectionGetsTheCallersValues()
        {
            Procedures();
            using (var conn = Open())
            {
                Assert.Equal("item 2", conn.ExecuteProcedureByKeyValuePairs("P_NAME", P("@pid", 2))["@pname"]);
                Assert.Equal("item 3", conn.ExecuteProcedure("P_NAME", P("@pid", 3))["@pname"]);
                // A missing procedure surfaces as the provider's own MySqlException.
                Assert.Throws<MySqlException>(() => conn.ExecuteProcedure("P_MISSING", P("@pid", 3)));
            }
        }
    }
}
