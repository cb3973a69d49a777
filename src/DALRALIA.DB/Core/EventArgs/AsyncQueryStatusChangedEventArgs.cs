/*
 * Event data for an asynchronous query's status change, holding the status before and after;
 * values are set only by the two-argument constructor, so the parameterless one leaves both at the
 * enum's default value.
 */
using System;

namespace DALRALIA.DB
{
    public class AsyncQueryStatusChangedEventArgs : EventArgs
    {
        public AsyncQueryStatus OldStatus { get;private set; }
        public AsyncQueryStatus NewStatus { get;private set; }

        /// <summary>
        /// 构建默认没有参数的新实例
        /// </summary>
        public AsyncQueryStatusChangedEventArgs()
        {

        }
        /// <summary>
        /// 构建指定参数的异步查询状态变化参数实例
        /// </summary>
        /// <param name="oldStatus">改变前的状态</param>
        /// <param name="newStatus">改变后的状态</param>
        public AsyncQueryStatusChangedEventArgs(AsyncQueryStatus oldStatus,AsyncQueryStatus newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }
    }
}
