/*
 * Event data carrying a query's AsyncQueryStatus together with the DataTable received; both are
 * set only through the two-argument constructor, and the parameterless one leaves ReceivedData
 * null and QueryResult at the enum's default value.
 */
using System;
using System.Data;

namespace DALRALIA.DB
{
    public class AsyncQueryDataReceivedEventArgs : EventArgs
    {
        public DataTable ReceivedData { get; private set; }
        public AsyncQueryStatus QueryResult { get; private set; }

        /// <summary>
        /// 构建默认没有参数的新实例
        /// </summary>
        public AsyncQueryDataReceivedEventArgs()
        {

        }
        /// <summary>
        /// 构建指定参数的异步查询数据接收状态事件参数实例
        /// </summary>
        /// <param name="queryStatus">异步查询状态</param>
        /// <param name="receivedData">接收到的数据</param>
        public AsyncQueryDataReceivedEventArgs(AsyncQueryStatus queryStatus,DataTable  receivedData)
        {
            ReceivedData = receivedData;
            QueryResult = queryStatus;
        }
    }
}
