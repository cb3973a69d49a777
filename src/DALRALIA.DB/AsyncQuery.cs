/*
 * Runs a database query through a session opened by DBA and hands its rows to subscribers a batch
 * at a time. StartQuery either opens the session at once, leaving the caller to pull batches with
 * QueryNext, or starts a 100 ms timer whose ticks call QueryNext, which opens the session on the
 * first tick. Each QueryNext fetches up to MaxRecordCountPerQuery rows, raises DataReceived and
 * StatusChanged, and closes the session once the reported status is QueryEnd or Aborted.
 * _sessionID, _Timer and queryEnd together decide what Status reports and whether polling may
 * restart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Timers;
using System.Threading;
using System.Diagnostics;

namespace DALRALIA.DB
{
    public class AsyncQuery : IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds, as System.Timers.Timer.Interval reads it; each tick pulls
        /// at most one batch.
        /// </summary>
        private const int TimerInterval = 100 ;
        private TimeSpan _timeout;
        private string _commandString;
        private KeyValuePair<string, object>[] _parameters;
        /// <summary>
        /// Null until BeginAsyncQuery opens a session and again after CloseSession; Status, Resume
        /// and Suspend all check it.
        /// </summary>
        private Guid? _sessionID = null;
        private System.Timers.Timer _Timer = null;
        /// <summary>
        /// Set by CloseSession and cleared by StartQuery and BeginAsyncQuery; while true, QueryNext
        /// returns without fetching and StartTimer does nothing.
        /// </summary>
        private bool queryEnd = false;

        public event ThreadExceptionEventHandler QueryThreadException;
        public event EventHandler<AsyncQueryDataReceivedEventArgs> DataReceived;
        public event EventHandler<AsyncQueryStatusChangedEventArgs> StatusChanged;
        

        /// <summary>
        /// 每次查询时最大提取出的记录数
        /// </summary>
        public uint MaxRecordCountPerQuery { get; set; }


        /// <summary>
        /// 使用的数据库连接名
        /// </summary>
        public string DbConnectionStringName { get; set; }

        AsyncQueryStatus _status;
        /// <summary>
        /// 查询状态
        /// </summary>
        public AsyncQueryStatus Status
        {
            // Status is derived rather than just stored. Without a session it reads None unless
            // the query has ended, and with a session but no timer (pull mode) it always reads
            // QueryProcessing. For example, after a pull-mode StartQuery it reports
            // QueryProcessing until CloseSession clears the session and sets queryEnd, after which
            // it reports the stored QueryEnd.
            get
            {
                if (_sessionID == null) return queryEnd ? _status : AsyncQueryStatus.None;
                if (_Timer == null) return AsyncQueryStatus.QueryProcessing;

                return _status;
            }
            private set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Held true for the whole of each QueryNext call, so a tick arriving while a fetch is
        /// still running is dropped instead of overlapping it.
        /// </summary>
        private bool _busy =  false;
        private AsyncQuery()
        {
            Status = AsyncQueryStatus.None;
        }
        public AsyncQuery(uint maxRecordCountPerQuery, string dbConnStringName)
        {
            this.MaxRecordCountPerQuery = maxRecordCountPerQuery;
            this.DbConnectionStringName = dbConnStringName;
            Status = AsyncQueryStatus.None;
        }

        /// <summary>
        /// 是否是异步查询，
        /// 如果是，查询将被分解成多次提交
        /// 否则，将使用同步查询方式，在一起的操作的查询结果。
        /// </summary>
        public bool ThreadQuery { get { return _Timer != null; } }
        /// <summary>
        /// The session is not opened here but by the first tick's QueryNext.
        /// </summary>
        private void CreateQueryTimer()
        {
            _Timer = new System.Timers.Timer();
            _Timer.Interval = TimerInterval;
            _Timer.Elapsed += new ElapsedEventHandler(_Timer_Elapsed);

            StartTimer();
        }

        /// <summary>
        /// Runs on a thread-pool thread, as System.Timers.Timer raises Elapsed; anything escaping
        /// QueryNext is discarded, and _busy is cleared so later ticks can run.
        /// </summary>
        private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_busy) return;  //防止嵌套上次调用还没有完成又开始调用
            try
            {
                QueryNext();
            }
            catch (Exception )
            { }
            finally {_busy = false;}

        }

        private void StartTimer()
        {
            // Refusing to restart once ended means QueryNext's finally block leaves the timer
            // stopped after CloseSession.
            if (_Timer != null && !queryEnd)
                _Timer.Start();
        }

        private void StopTimer()
        {
            if (_Timer != null) { _Timer.Stop(); }
        }

        /// <summary>
        /// Stops polling, asks the database to abort the session, then marks the query ended. The
        /// catch repeats the state changes, so a failing AbortAsyncQuery still leaves no session
        /// and queryEnd true.
        /// </summary>
        private void CloseSession()
        {
            try
            {
                if (_Timer != null) { StopTimer(); }
                if (_sessionID != null)
                {
                    DBA.FromDb(DbConnectionStringName).AbortAsyncQuery(_sessionID.Value);
                }
                _sessionID = null;
                queryEnd = true;
                Status = AsyncQueryStatus.QueryEnd;
            }
            catch (Exception )
            {
                _sessionID = null;
                queryEnd = true;
                Status = AsyncQueryStatus.QueryEnd;
            }
        }
        private void FireChangeStatus(AsyncQueryStatus oldStatus)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, new AsyncQueryStatusChangedEventArgs(oldStatus, Status));
            }
        }
        private void FireQueryThreadException(Exception ex)
        {
            if (QueryThreadException != null)
            {
                QueryThreadException(this, new ThreadExceptionEventArgs(ex));
            }
        }
        /// <summary>
        /// Handler exceptions are logged and rethrown, so QueryNext treats a failing subscriber
        /// like a failed fetch and ends the query.
        /// </summary>
        private void FireDataReceived(AsyncQueryStatus status, DataTable data)
        {
            try
            {
                if (DataReceived != null)
                {
                    DataReceived(this, new AsyncQueryDataReceivedEventArgs(status, data));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                throw ex;
            }
        }
        /// <summary>
        /// Uses the timeout, command and parameters saved by StartQuery.
        /// </summary>
        private void BeginAsyncQuery()
        {
            _sessionID = DBA.FromDb(DbConnectionStringName).BeginAsyncQueryByKeyValuePairs(_timeout, _commandString, _parameters);
            queryEnd = false;
        }
        /// <param name="asyncQuery">是否使用异步查询方式？
        /// 当查询结果较大时，可用异步查询提取，
        /// 相对于MaxRecordCountPerQuery数量的结果在一个线程周期内获取。
        /// 使用异步查询，在提取时数据库资源占用增加。</param>
        public void StartQuery(TimeSpan timeout, bool asyncQuery, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // Ignores a call while a session or timer exists; since CloseSession keeps the timer
            // object, an instance that ran in timer mode ignores every later StartQuery.
            if (_sessionID != null || _Timer != null) return;
            queryEnd = false;
            _timeout = timeout;
            _commandString = commandString;
            _parameters = parameters;
            AsyncQueryStatus oldStatus = Status;
            Status = AsyncQueryStatus.QueryProcessing;
            if (asyncQuery)
            {
                CreateQueryTimer();
            }
            else
            {
                // Pull mode: the session opens now, so a failure to begin reaches the caller of
                // StartQuery.
                _Timer = null;
                BeginAsyncQuery();
            }
            FireChangeStatus(oldStatus);
        }
        /// <summary>
        /// The status change is announced first; the finally block closes the session even if a
        /// StatusChanged handler throws.
        /// </summary>
        public void Abort()
        {
            try
            {
                AsyncQueryStatus oldStatus = Status;
                Status = AsyncQueryStatus.QueryEnd;
                FireChangeStatus(oldStatus);
            }
            finally
            {
                CloseSession();
            }
        }
        public void Resume()
        {
            AsyncQueryStatus oldStatus = Status;
            // Only valid in timer mode after the first tick has opened a session.
            if (_sessionID == null) throw new Exception("Async query session has not been started.");
            if (_Timer == null) throw new Exception("Async query has not been started.");
            Status = AsyncQueryStatus.QueryProcessing;
            _Timer.Start();
            FireChangeStatus(oldStatus);
        }
        public void Suspend()
        {
            AsyncQueryStatus oldStatus = Status;
            if (_sessionID == null) throw new Exception("Async query session has not been started.");
            if (_Timer == null) throw new Exception("Async query has not been started.");
            Status = AsyncQueryStatus.Suspended;
            // Fetching pauses, but the database session stays open until Resume, Abort or Dispose.
            _Timer.Stop();
            FireChangeStatus(oldStatus);
        }

        /// <summary>
        /// The timer is stopped first and restarted in the inner finally only when the batch
        /// reports QueryProcessing and nothing was rethrown, so ticks never pile up behind a slow
        /// fetch and polling stops by itself at the end. Any failure, whether opening the session,
        /// a server message or a subscriber exception, reaches the outer catch, which raises
        /// QueryThreadException, closes the session and returns QueryEnd instead of throwing.
        /// </summary>
        public AsyncQueryStatus QueryNext()
        {
            AsyncQueryStatus status = AsyncQueryStatus.None;
            try
            {
                _busy  = true;  //重入检查
                bool re_thrown = false;
                try
                {
                    StopTimer();
                    AsyncQueryStatus oldStatus = Status;
                    if (queryEnd) return Status; //已结束或已中止, 不再重新开始查询
                    if (_sessionID == null)
                    {
                        try
                        {
                            this.BeginAsyncQuery();
                        }
                        catch (Exception ex)
                        {
                            re_thrown = true;
                            throw ex;
                        }
                    }
                    // Every batch handed to subscribers carries this session id column, even when
                    // the fetched table is empty.
                    DataTable dtResult = new DataTable();
                    DataColumn colSessionId = dtResult.Columns.Add(DBPublic.COL_QUERY_SESSION_ID, typeof(string));
                    colSessionId.DefaultValue = _sessionID.Value.ToString();

                    status = AsyncQueryStatus.QueryProcessing;
                    //获取数据并填充结果集
                    try
                    {
                        if (Status != AsyncQueryStatus.Aborted)
                        {
                            AsyncQueryResultData queryData = DBA.FromDb(DbConnectionStringName).GetAsyncQueryResult(_sessionID.Value, MaxRecordCountPerQuery);
                            status = queryData.Status;
                            // A null Result or any non-empty Message counts as failure, with
                            // Message becoming the exception text.
                            if (queryData.Result != null && (string.IsNullOrEmpty(queryData.Message)))
                            {
                                dtResult.Merge(queryData.Result.Tables[0]);
                            }
                            else { throw new Exception(queryData.Message); }
                        }
                    }
                    catch (Exception ex)
                    {
                        re_thrown = true;
                        throw ex;
                    }

                    if (dtResult != null && Status != AsyncQueryStatus.Aborted)
                    {
                        try
                        {
                            FireDataReceived(status, dtResult);
                        }
                        catch (Exception ex)
                        {
                            re_thrown = true;
                            throw ex;
                        }
                    }

                    // Only the server-reported status ends the session; a QueryProcessing batch
                    // leaves it open for the next call.
                    if (status == AsyncQueryStatus.QueryEnd || status == AsyncQueryStatus.Aborted)
                    {
                        CloseSession();
                    }

                    FireChangeStatus(oldStatus);
                    return status;
                }
                finally { if ((!re_thrown) && (status == AsyncQueryStatus.QueryProcessing)) StartTimer(); }
                
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                FireQueryThreadException(ex);
                CloseSession();
                return AsyncQueryStatus.QueryEnd;
            }
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Ending the session first stops the timer and sets queryEnd before the timer is
            // released.
            CloseSession();
            if (_Timer != null) _Timer.Dispose();
        }

        #endregion
    }

    
}
