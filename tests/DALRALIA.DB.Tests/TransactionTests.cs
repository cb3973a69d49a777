/*
 * Checks DBTransactionScope on the dal connection. DBA calls inside a scope join its transaction,
 * Commit and Rollback end it, leaving without Commit rolls back, and nested scopes share the outer
 * transaction. Each test resets T_TRAN to one row, so the count after each block shows what was
 * kept.
 */
using System;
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
                // The count inside the scope sees the uncommitted insert, which shows that queries
                // run on the scope's transaction.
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
                    // Inner Commit does not commit on its own. The outer rollback discards ID 3,
                    // so the count stays at 2.
                    inner.Commit();
                }
                outer.Rollback();
            }
            Assert.Equal(2, Dba.GetCount("T_TRAN", ""));
        }

        [Fact]
        public void UnfinishedOrInnerRolledBackWorkIsNotCommitted()
        {
            Items("T_TRAN", 1);
            Assert.Throws<InvalidOperationException>((Action)(() =>
            {
                using (new DBTransactionScope(Name))
                {
                    Insert(2);
                    // Throwing before Commit makes Dispose roll back, leaving one row.
                    throw new InvalidOperationException("failed before Commit");
                }
            }));
            Assert.Equal(1, Dba.GetCount("T_TRAN", ""));

            using (var outer = new DBTransactionScope(Name))
            {
                using (var inner = new DBTransactionScope(Name))
                {
                    Insert(3);
                    inner.Rollback();
                }
                // Once an inner scope has rolled back, committing the outer one throws, and
                // Dispose then rolls back the whole transaction.
                Assert.Throws<InvalidOperationException>(() => outer.Commit());
            }
            Assert.Equal(1, Dba.GetCount("T_TRAN", ""));

            //连接被断开, Dispose中的回滚失败后, 下一个作用域仍是新的事务
            Assert.ThrowsAny<Exception>(() =>
            {
                using (new DBTransactionScope(Name))
                {
                    // Killing its own connection makes the rollback in Dispose fail, and the test
                    // expects that exception. The next scope must still begin a fresh transaction.
                    Dba.ExecuteNoQuery("KILL CONNECTION_ID()");
                }
            });
            using (var scope = new DBTransactionScope(Name))
            {
                Insert(4);
                scope.Commit();
            }
            // Only ID 4 was added since the reset, so a count of 2 means the failed scope left
            // nothing pending.
            Assert.Equal(2, Dba.GetCount("T_TRAN", ""));
        }
    }
}
