namespace DALRALIA.DB
{
  /// <summary>
  /// 数据库类型, 由DBFactory根据providerName路由得到
  /// </summary>
  public enum DBType
  {
    /// <summary>
    /// Underlying values follow declaration order from zero; reordering renumbers every member.
    /// </summary>
    SqlServer,
    MSOracle,
    Access,
    OracleDataAccess,
    OraManagedDataAccess,
    MySql,
    SQLite,
    WCF,
    UNKNOWN
  }
}
