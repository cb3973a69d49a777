using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

namespace DALRALIA.DB
{
    public class AsyncQueryTests : DbTest
    {
        private const string Sql = "SELECT * FROM T_ASYNC WHERE ID > @ID ORDER BY ID";

        [Fact]
        public void SessionsReadInBatchesAbortAndTimeOut()
        {
            Items("T_ASYNC", 5);
            Guid id = Dba.BeginAsyncQueryByKeyValuePairs(TimeSpan.FromMinutes(1), Sql, P("ID", 0));
            var statuses = new List<AsyncQueryStatus>();
            int rows = 0;
            AsyncQueryResultData batch;
            do
            {
                batch = Dba.GetAsyncQueryResult(id, 2);
                statuses.Add(batch.Status);
                rows += batch.Result.Tables[0].Rows.Count;
            } while (batch.Status == AsyncQueryStatus.QueryProcessing && statuses.Count < 10);
            Assert.Equal("QueryProcessing,QueryProcessing,QueryEnd", string.Join(",", statuses));
            Assert.Equal(5, rows);

            Guid aborted = Dba.BeginAsyncQueryByDbParameters(TimeSpan.FromMinutes(1), Sql, new MySqlParameter("@ID", 0));
            // Abort comes before any read, so the first read already sees the ended session.
            Dba.AbortAsyncQuery(aborted);
            batch = Dba.GetAsyncQueryResult(aborted, 2);
            Assert.Equal(AsyncQueryStatus.QueryEnd, batch.Status);
            Assert.Empty(batch.Result.Tables[0].Rows);

            Guid expired = Dba.BeginAsyncQuery(TimeSpan.FromMilliseconds(300), "SELECT * FROM T_ASYNC");
            // The sleep runs well past the 300 ms timeout so the session expiry has time to fire.
            Thread.Sleep(2500);
            batch = Dba.GetAsyncQueryResult(expired, 2);
            Assert.Equal(AsyncQueryStatus.QueryEnd, batch.Status);
            Assert.Empty(batch.Result.Tables[0].Rows);

            using (var conn = Open())
            {
                // Disposing the session object must close the connection it holds.
                new DataReaderSessionObject { Connection = conn }.Dispose();
                Assert.Equal(ConnectionState.Closed, conn.State);
            }
        }

        [Fact]
        public void SessionsReadJoinsAndTimeOutWhileRefreshed()
        {
            Items("T_ASYNC", 2);
            // Both columns are named ID, yet the result must still keep two columns.
            Guid join = Dba.BeginAsyncQuery("SELECT A.ID, B.ID FROM T_ASYNC A JOIN T_ASYNC B ON B.ID = A.ID ORDER BY A.ID");
            DataTable joined = Dba.GetAsyncQueryResult(join, 5).Result.Tables[0];
            Assert.Equal(new[] { 1, 2 }, Ids(joined));
            Assert.Equal(2, joined.Columns.Count);

            var access = new MySqlAccess(Name);
            Guid id = access.BeginAsyncQuery(TimeSpan.FromMilliseconds(300), "SELECT * FROM T_ASYNC", new KeyValuePair<string, object>[0]);
            var refreshed = new ManualResetEventSlim();
            int timeouts = 0;
            access.Adapter.SessionList.SessionTimeout += (sender, e) =>
            {
                // The event may fire more than once, and only the first call starts the refresh.
                if (Interlocked.Increment(ref timeouts) > 1) return;
                new Thread(() => { access.Adapter.SessionList.RefreshSession(id); refreshed.Set(); }) { IsBackground = true }.Start();
                // The handler blocks while another thread refreshes the session. The session must
                // still be removed afterwards.
                refreshed.Wait(2000);
            };
            Thread.Sleep(2500);
            Assert.True(refreshed.IsSet);
            Assert.False(access.Adapter.SessionList.Contains(id));
        }

        private static List<int> Collect(AsyncQuery query, ManualResetEventSlim first, ManualResetEventSlim ended)
        {
            var ids = new List<int>();
            query.DataReceived += (sender, e) =>
            {
                // In timer mode DataReceived may fire off the test thread, so the list is only
                // touched under this lock.
                lock (ids)
                {
                    foreach (DataRow row in e.ReceivedData.Rows) ids.Add(Convert.ToInt32(row["ID"]));
                }
                first.Set();
                if (e.QueryResult == AsyncQueryStatus.QueryEnd) ended.Set();
            };
            return ids;
        }

        [Fact]
        public void TimerModeDeliversEveryRowThenEnds()
        {
            Items("T_ASYNC", 5);
            var first = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            var changes = new List<AsyncQueryStatus>();
            using (var query = new AsyncQuery(2, Name))
            {
                List<int> ids = Collect(query, first, ended);
                query.StatusChanged += (sender, e) => changes.Add(e.NewStatus);
                query.StartQuery(TimeSpan.FromMinutes(1), true, Sql, new[] { P("ID", 0) });
                // The bounded wait turns a query that never ends into a failure instead of a hang.
                Assert.True(ended.Wait(10000));
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ids);
            }
            Assert.Contains(AsyncQueryStatus.QueryProcessing, changes);
        }

        [Fact]
        public void ManualModeReadsOneBatchPerCall()
        {
            Items("T_ASYNC", 5);
            using (var query = new AsyncQuery(2, Name))
            {
                List<int> ids = Collect(query, new ManualResetEventSlim(), new ManualResetEventSlim());
                query.StartQuery(TimeSpan.FromMinutes(1), false, Sql, new[] { P("ID", 0) });
                Assert.Equal(AsyncQueryStatus.QueryProcessing, query.QueryNext());
                Assert.Equal(AsyncQueryStatus.QueryProcessing, query.QueryNext());
                Assert.Equal(AsyncQueryStatus.QueryEnd, query.QueryNext());
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ids);
                Assert.Equal(AsyncQueryStatus.QueryEnd, query.Status);
                // QueryNext after the end keeps reporting QueryEnd and delivers no more rows.
                Assert.Equal(AsyncQueryStatus.QueryEnd, query.QueryNext());
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ids);
            }
        }

        [Fact]
        public void AbortAndDisposeCloseTheSessionAndResumeNeedsOne()
        {
            Items("T_ASYNC", 5);
            Guid session = Guid.Empty;
            using (var query = new AsyncQuery(2, Name))
            {
                // The session id is carried as the DefaultValue of a marker column in each batch.
                query.DataReceived += (sender, e) => session = new Guid((string)e.ReceivedData.Columns[DBPublic.COL_QUERY_SESSION_ID].DefaultValue);
                // Resume before StartQuery has no session and throws.
                Assert.Throws<Exception>(() => query.Resume());
                query.StartQuery(TimeSpan.FromMinutes(1), false, Sql, new[] { P("ID", 0) });
                query.QueryNext();
            }
            // Disposing the query must end its session on the server side.
            Assert.Equal(AsyncQueryStatus.QueryEnd, Dba.GetAsyncQueryResult(session, 2).Status);

            using (var query = new AsyncQuery(2, Name))
            {
                query.StartQuery(TimeSpan.FromMinutes(1), false, Sql, new[] { P("ID", 0) });
                // The handler throws, so Abort propagates the exception, but Status must already
                // be QueryEnd.
                query.StatusChanged += (sender, e) => { throw new InvalidOperationException(); };
                Assert.Throws<InvalidOperationException>(() => query.Abort());
                Assert.Equal(AsyncQueryStatus.QueryEnd, query.Status);
            }
        }

        [Fact]
        public void SuspendedQueryWaitsUntilResumed()
        {
            Items("T_ASYNC", 8);
            var first = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            using (var query = new AsyncQuery(1, Name))
            {
                List<int> ids = Collect(query, first, ended);
                query.StartQuery(TimeSpan.FromMinutes(1), true, Sql, new[] { P("ID", 0) });
                Assert.True(first.Wait(10000));
                // With batch size 1 and 8 rows, rows are still pending when Suspend is called.
                Thread.Sleep(50);
                query.Suspend();
                Assert.Equal(AsyncQueryStatus.Suspended, query.Status);
                int seen;
                lock (ids) seen = ids.Count;
                // An unchanged count after 600 ms shows no batch arrives while the query is
                // suspended.
                Thread.Sleep(600);
                lock (ids) Assert.Equal(seen, ids.Count);
                Assert.False(ended.IsSet);

                query.Resume();
                Assert.True(ended.Wait(10000));
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ids);
            }
        }
    }
}
