namespace DALRALIA.DB
{
  /// <summary>
  /// 分页SQL的生成类, 按数据库类型把查询语句改写为只返回一页记录的语句, 每行带有满足条件的记录总数ALL_COUNT
  /// </summary>
  public static class SQLPage
  {
    /// <summary>
    /// 生成分页查询语句
    /// </summary>
    /// <param name="dbType">数据库类型</param>
    /// <param name="strSQLInfo">查询语句</param>
    /// <param name="strWhere">查询条件, 为空时不附加WHERE</param>
    /// <param name="pageSize">每页记录数</param>
    /// <param name="pageNumber">页码, 从1开始</param>
    /// <param name="allCount">如果allCount等于0,那么返回满足条件的所有记录数量;如果>0的话,就不在查询记录总数了,直接返回allCount.</param>
    public static string MakeSQLStringByPage(DBType dbType, string strSQLInfo, string strWhere, int pageSize, int pageNumber, int allCount)
    {
      string query = string.IsNullOrEmpty(strWhere) ? strSQLInfo : strSQLInfo + " WHERE " + strWhere;
      // A positive allCount is inlined as a literal. Otherwise the count subquery runs inside the
      // page query.
      string count = allCount > 0 ? allCount.ToString() : string.Format("(SELECT COUNT(*) FROM ({0}) C)", query);
      // For example, pageNumber 3 with pageSize 10 gives start 20, so rows 21 to 30 are returned.
      int start = (pageNumber - 1) * pageSize;

      // ORDER BY (SELECT 0) fixes no order, so pages follow whatever order the inner query yields.
      if (dbType == DBType.SqlServer)
        return string.Format("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY (SELECT 0)) AS ROW_NUM, Q.*, {0} AS ALL_COUNT FROM ({1}) Q) P WHERE P.ROW_NUM > {2} AND P.ROW_NUM <= {3}", count, query, start, start + pageSize);
      // ROWNUM cannot be tested with > directly, so the upper bound goes inside and the lower
      // bound outside.
      if (DBPublic.IsOracle(dbType))
        return string.Format("SELECT * FROM (SELECT ROWNUM AS ROW_NUM, Q.*, {0} AS ALL_COUNT FROM ({1}) Q WHERE ROWNUM <= {3}) P WHERE P.ROW_NUM > {2}", count, query, start, start + pageSize);
      return string.Format("SELECT P.*, {0} AS ALL_COUNT FROM ({1} LIMIT {2} OFFSET {3}) P", count, query, pageSize, start);
    }
  }
}
