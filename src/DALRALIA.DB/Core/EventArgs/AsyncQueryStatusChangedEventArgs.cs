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
        /// <param name="_oldStatus">改变前的状态</param>
        /// <param name="_newStatus">改变后的状态</param>
        public AsyncQueryStatusChangedEventArgs(AsyncQueryStatus _oldStatus,AsyncQueryStatus _newStatus)
        {
            OldStatus = _oldStatus;
            NewStatus = _newStatus;
        }
    }
}
