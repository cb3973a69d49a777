namespace DALRALIA.DB
{
    /// <summary>
    /// 异步查询状态
    /// </summary>
    public enum AsyncQueryStatus
    {
        /// <summary>
        /// Reported when no session exists and none has ended yet.
        /// </summary>
        None,
        QueryProcessing,
        QueryEnd,
        Suspended,
        Aborted
    }
}
