/*
 * Gives nested using-blocks on one thread a single shared transaction per connection name. The
 * first scope for a name-and-thread key is the outermost one: it takes a connection from
 * DBConnectionPool, opens a DBTransaction and registers it, while later scopes with the same key
 * find it and only join. Only the outermost scope commits, rolls back or unregisters; an inner
 * Rollback just marks the shared transaction so the outer Commit fails.
 */
using System;
using System.Threading;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库事务作用域
    /// </summary>
    public sealed class DBTransactionScope : IDisposable
    {
        /// <summary>
        /// 当前运行事务作用域ID
        /// </summary>
        private string id;
        /// <summary>
        /// 当前运行事务作用域ID
        /// </summary>
        public string ID
        {
            get { return id; }
            private set { id = value; }
        }

        /// <summary>
        /// 是否当前引用作用域为最上级
        /// </summary>
        private bool isTopMostScope = false;
        //是否用户已提交
        private bool submitted = false;
        //事务实体
        private DBTransaction transaction = null;

        public DBTransactionScope(string dbKeyName = "")
        {
            // A null or empty name falls back to DBA.DefaultDbName, so a scope built without
            // arguments shares its key with one built with DBA.DefaultDbName.
            var dbConnKeyName = string.IsNullOrEmpty(dbKeyName) ? DBA.DefaultDbName : dbKeyName;
             
            ID = GetScopeID(dbConnKeyName);

            transaction = DBTransaction.GetTransaction(ID);

            if (transaction != null) //当前存在事务
            {
                isTopMostScope = false;
            }
            else
            {
                isTopMostScope = true;
                var conn = DBConnectionPool.Instance.GetConnection(dbConnKeyName);
                transaction = new DBTransaction(conn);
                DBTransaction.SetTransaction(ID, transaction);
            }
        }

        public static string GetScopeID(string dbKeyName)
        {
            // For example, name "Main" on a thread whose hash code is 12 gives "Main-12", so each
            // thread gets its own transaction per name.
            return string.Format("{0}-{1}", dbKeyName, Thread.CurrentThread.GetHashCode());
        }
         

        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commit()
        {
            if (!isTopMostScope) return;
            if (transaction != null)
            {
                submitted = true;
                // An inner scope rolled back, so the whole transaction is rolled back and the
                // caller gets an exception instead of a commit.
                if (transaction.RollbackOnly)
                {
                    transaction.Rollback();
                    throw new InvalidOperationException("内层事务作用域已回滚, 事务无法提交!");
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            if (!isTopMostScope)
            {
                if (transaction != null) transaction.RollbackOnly = true;
                return;
            }
            if (transaction != null)
            {
                submitted = true;
                transaction.Rollback();
            }
        }


        public void Dispose()
        {
            if (!isTopMostScope)
                return;
            try
            {
                // An outermost scope disposed without Commit or Rollback rolls back, and its key
                // is unregistered in every case so the thread can open a new scope.
                if (!submitted)
                {
                    Rollback();
                }
            }
            finally
            {
                DBTransaction.DisposeTransaction(ID);
            }
        }

    }
}
