using System.Data;
using Xunit;

namespace DALRALIA.DB
{
    public class SmokeTests
    {
        [Fact]
        public void Query()
        {
            TestDb.Items("T_SMOKE", 3);
            DataTable t = TestDb.Dba.ExecuteGetDataByKeyValuePairs("SELECT * FROM T_SMOKE WHERE ID > @ID", TestDb.P("ID", 1));
            Assert.Equal(2, t.Rows.Count);
        }
    }
}
