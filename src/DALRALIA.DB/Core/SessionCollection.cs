/*
 * Keeps live Session<T> objects in a list and ends each one on timeout or on request. StartSession
 * builds, starts and adds a session and subscribes to its OnTimeout; on timeout the collection
 * raises SessionTimeout and then calls CloseSession, which disposes the session, raises
 * SessionClose and removes it. Lookups by Guid scan the list for the first match. The public
 * session methods lock one static object, shared by all collections with the same T; the lock is
 * reentrant, so the indexer taking it again inside those methods does not block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALRALIA.DB
{
    /// <summary>
    /// session集合
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SessionCollection<T> : List<Session<T>>
    {
        static object _lock_object = new object();

        #region 事件

        /// <summary>
        /// session超时
        /// </summary>
        public event EventHandler SessionTimeout;
        /// <summary>
        /// session关闭
        /// </summary>
        public event EventHandler SessionClose;

        #endregion

        #region 公共函数
        /// <summary>
        /// 启动一个新的Session,
        /// 并分配一个不重复的ID
        /// </summary>
        /// <param name="sessionObject">nullable类型没有值则分配一个新GUID</param>
        /// <param name="timeout">过期时间</param>
        /// <returns>分配的ID</returns>
        public Guid StartSession(T sessionObject, TimeSpan timeout)
        {
            // Passing null makes the overload below assign a new Guid.
            return StartSession(null, sessionObject,timeout);
        }
        /// <summary>
        /// 启动一个新的Session,
        /// 并分配一个不重复的ID
        /// </summary>
        /// <param name="id">分配的ID,null则在函数内部分配一个新的GUID值</param>
        /// <param name="sessionObject">nullable类型没有值则分配一个新GUID</param>
        /// <param name="timeout">过期时间</param>
        /// <returns>分配的ID</returns>
        public Guid StartSession(Guid? id, T sessionObject,TimeSpan timeout)
        {
            try
            {
                lock (_lock_object)
                {
                    Session<T> session = new Session<T>();
                    // A supplied id is used without checking the list, so a duplicate is still
                    // added and lookups by that id return whichever session was added first.
                    if (id != null && id.HasValue)
                        session.ID = id.Value;
                    else
                        session.ID = Guid.NewGuid();
                    session.Timeout = timeout;
                    session.StartTime = DateTime.Now;

                    session.LastAccessTime = DateTime.Now;
                    session.Content = sessionObject;

                    session.Start();
                    session.OnTimeout += new EventHandler(session_OnTimeout);
                    this.Add(session);

                    return session.ID;
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }
        /// <summary>
        /// session超时函数
        /// </summary>
        void session_OnTimeout(object sender, EventArgs e)
        {
            try
            {
                // Runs on the session's timer thread; listeners receive the session as sender
                // before it is closed, and any exception from them or from closing is swallowed
                // here.
                if (SessionTimeout != null)
                    SessionTimeout(sender, e);
                var session = sender as Session<T>;
                CloseSession(session.ID);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 刷新session的过期时间
        /// </summary>
        /// <param name="sessionID">sessionID</param>
        public void RefreshSession(Guid sessionID)
        {
            lock (_lock_object)
            {
                var session = this[sessionID];
                // An unknown or already disposed ID is ignored.
                if (session != null && !session.Disposed)
                {
                    session.Refresh();
                }
            }
        }
        /// <summary>
        /// 关闭一个session
        /// </summary>
        /// <param name="sessionID">被关闭的sessionID</param>
        public void CloseSession(Guid sessionID)
        {
            lock (_lock_object)
            {
                Session<T> session = this[sessionID];
                if (session != null && !session.Disposed)
                {
                    // The timer is stopped before SessionClose fires, and its handlers run while
                    // the lock is held, so other threads calling these methods wait until they
                    // return.
                    session.Dispose();
                    if (SessionClose != null)
                    {
                        SessionClose(session, new EventArgs());
                    }
                    this.Remove(session);
                }
            }
        }
        /// <summary>
        /// 获取指定session存储的对象
        /// </summary>
        /// <param name="id">指定session的ID</param>
        public T GetSessionObject(Guid id)
        {
            lock (_lock_object)
            {
                var session = this[id];
                // A missing session yields default(T), which for reference types looks the same as
                // stored null content.
                return session == null ? default(T) : session.Content;
            }
        }
        /// <summary>
        /// 检查某个Session是否出在集合中
        /// </summary>
        /// <param name="id">指定sessionID</param>
        public bool Contains(Guid id)
        {
            lock (_lock_object)
            {
                return this[id] != null;
            }
        }
        /// <summary>
        /// 根据sessionID获取Session内容
        /// </summary>
        /// <param name="id">指定的SessionID</param>
        public Session<T> this[Guid id]
        {
            get
            {
                lock (_lock_object)
                {
                    // Linear search returning the first match, or null when none matches.
                    return this.FirstOrDefault(p => p.ID == id);
                }
            }
        }
        /// <summary>
        /// 检查SessionClose是否为空
        /// </summary>
        public bool IsSessionCloseNull()
        {
            // Only the declaring class can test an event for subscribers, so this exposes that
            // check to callers.
            return SessionClose == null;
        }
        #endregion
    }
}
