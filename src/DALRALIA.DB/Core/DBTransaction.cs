/*
 * Keeps one open database transaction per scope ID in a static dictionary shared by all threads,
 * and wraps an ADO.NET connection together with its transaction. DBTransactionScope registers an
 * instance with SetTransaction when it opens the outermost scope, finds it with GetTransaction for
 * nested scopes, and removes it with DisposeTransaction. GetCurrentTransaction gives other code
 * the instance for a connection-string name on the calling thread. A ReaderWriterLockSlim lets
 * lookups run together while adds and removes are exclusive. Commit and Rollback each end by
 * closing the connection and disposing the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库事务类
    /// </summary>
    public class DBTransaction : IDisposable
    {
        private const string Err_DBConnectionNotInitialized = "DB Connection is not initialized.";
        /// <summary>
        /// Keyed by IDs of the form "name-threadHash" built by DBTransactionScope.GetScopeID; being
        /// static, it is shared by every thread and name, so all access goes through readWriteLock.
        /// </summary>
        private static Dictionary<string, DBTransaction> current = new Dictionary<string, DBTransaction>();
        /// <summary>
        /// Readers take the read lock; writers enter the upgradeable lock before the write lock, so
        /// only one writer at a time checks and changes the map.
        /// </summary>
        private static ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim();


        //数据库事务
        private DbTransaction _transaction;

        public DbTransaction Transaction
        {
            get
            {
                return _transaction;
            }
            private set
            {
                _transaction = value;
            }
        }
        //数据库连接
        private DbConnection _connection;

        public DbConnection Connection
        {
            get
            {
                return _connection;
            }
            protected set
            {
                _connection = value;
            }
        }


        /// <summary>
        /// 内层事务作用域已回滚, 只能回滚不能提交
        /// </summary>
        internal bool RollbackOnly { get; set; }

        internal static DBTransaction GetCurrentTransaction(string dbConnStringName)
        {
            try
            {
                readWriteLock.EnterReadLock();
                // Builds the same key as DBTransactionScope from the name and the calling thread,
                // so only a transaction opened on this thread is found; the name is used as given,
                // and null comes back when no scope is open.
                var scopeID = DBTransactionScope.GetScopeID(dbConnStringName);
                DBTransaction transaction = null;
                if (current.Keys.Contains(scopeID))
                    transaction =  current[scopeID];
                return transaction;
            }
            finally
            {
                readWriteLock.ExitReadLock(); 
            }
            
        }


        internal static DBTransaction GetTransaction(string scopeID)
        {
            try
            {
                readWriteLock.EnterReadLock();
                DBTransaction transaction = null;
                if (current.Keys.Contains(scopeID))
                    transaction = current[scopeID];
                return transaction;
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }


        internal static void SetTransaction(string scopeID, DBTransaction transaction)
        {
            // A missing key is added; an existing key is overwritten with the new instance, and
            // the old instance is not closed here.
            readWriteLock.EnterUpgradeableReadLock();
            try
            {
                readWriteLock.EnterWriteLock();
                try
                {
                    DBTransaction tran;
                    if (current.TryGetValue(scopeID, out tran))
                    {
                        current[scopeID] = transaction;
                    }
                    else
                        current.Add(scopeID, transaction);
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }
            }
            finally
            {
                readWriteLock.ExitUpgradeableReadLock();
            }
        }


        internal static void DisposeTransaction(string scopeID)
        {
            readWriteLock.EnterUpgradeableReadLock();
            try
            {
                DBTransaction tran;
                // The write lock is taken only when the key is present, so an unknown ID changes
                // nothing; only the map entry goes, and the connection is closed by Commit,
                // Rollback or Dispose.
                if (current.TryGetValue(scopeID, out tran))
                {
                    readWriteLock.EnterWriteLock();
                    try
                    {
                        current.Remove(scopeID);
                    }
                    finally
                    {
                        readWriteLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                readWriteLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// 构建数据库事务对象
        /// </summary>
        public DBTransaction(DbConnection conn)
        {
            Connection = conn;
            // A connection handed over already open, as the Oracle adapter may return one, is used
            // as is; only a Closed one is opened before the transaction begins.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            Transaction = Connection.BeginTransaction();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commit()
        {
            if (Connection == null)
            {
                throw new NullReferenceException("DbConnection is null!");
            }
            try
            {
                Transaction.Commit();
            }
            finally
            {
                // Runs even when Commit throws, so the connection is closed either way.
                Dispose();
            }
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            if (Connection == null)
            {
                throw new NullReferenceException("DbConnection is null!");
            }
            try
            {
                Transaction.Rollback();
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// 关闭数据库连接并释放事务
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                // The connection is closed before the transaction object is disposed; each step is
                // skipped when its member is null.
                if (Connection.State != ConnectionState.Closed)
                    Connection.Close();
            }
            if (Transaction != null)
                Transaction.Dispose();

        }

    }
}
