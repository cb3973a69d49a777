using Xunit;

namespace DALRALIA.DB
{
    public class TransactionTests : DbTest
    {
        private static void Insert(int id)
        {
            Dba.ExecuteNoQueryByKeyValuePairs("INSERT INTO T_TRAN (ID, NAME) VALUES (@ID, 'x')", P("ID", id));
        }

        [Fact]
        public void ScopesCommitRollBackAndNest()
        {
            Items("T_TRAN", 1);
            using (var scope = new DBTransactionScope(Name))
            {
                Insert(2);
                Assert.Equal(2, Dba.GetCount("T_TRAN", ""));
                scope.Rollback();
            }
            Assert.Equal(1, Dba.GetCount("T_TRAN", ""));

            using (var scope = new DBTransactionScope(Name))
            {
                Insert(2);
                scope.Commit();
            }
            Assert.Equal(2, Dba.GetCount("T_TRAN", ""));

            using (var outer = new DBTransactionScope(Name))
            {
                using (var inner = new DBTransactionScope(Name))
                {
                    Insert(3);
                    inner.Commit();
                }
                outer.Rollback();
            }
            Assert.Equal(2, Dba.GetCount("T_TRAN", ""));
        }
    }
}
