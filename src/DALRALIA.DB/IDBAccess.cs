using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DALRALIA.DB
{
  /// <summary>
  /// 数据库访问接口, DBA通过它操作具体的数据库访问对象(DBAccess)
  /// </summary>
  public interface IDBAccess
  {
    char ParameterChar { get; }
    DBType DatabaseType { get; }
    string DbConnectionStringName { get; }

    DateTime GetServerDate();
    string[] GetAllTableNames(string dbName);
    SortedList<string, List<string>> GetPrimaryColumns(string tableName);
    SortedList<string, List<string>> GetUniqueColumns(string tableName);

    DataSet GetDataSet(string commandString, params KeyValuePair<string, object>[] parameters);
    DataSet GetDataSet(string commandString, params DbParameter[] parameters);
    DataSet GetDataSetSchema(string commandString, params KeyValuePair<string, object>[] parameters);
    DataSet GetDataSetSchema(string commandString, params DbParameter[] parameters);
    /// <summary>
    /// The parameters have the same names and meaning as SQLPage.MakeSQLStringByPage, where an
    /// allCount of 0 means the total is counted.
    /// </summary>
    DataSet GetDataTableForPaging(string strSQLInfo, string strWhere, int pageSize, int pageNumber, int allCount);

    int ExecuteNonQuery(string commandString, params KeyValuePair<string, object>[] parameters);
    int ExecuteNonQuery(string commandString, params DbParameter[] parameters);
    object ExecuteScalar(string commandString, params KeyValuePair<string, object>[] parameters);
    object ExecuteScalar(string commandString, params DbParameter[] parameters);
    SortedList<string, object> ExecuteProcedure(string procedureName, params KeyValuePair<string, object>[] parameters);
    SortedList<string, object> ExecuteProcedure(string procedureName, params DbParameter[] parameters);
    DataTable ExecuteProcedureGetTable(string procedureName, params DbParameter[] parameters);
    SortedList<string, Type> GetDbParamtersByCommandString(string commandString, params KeyValuePair<string, object>[] parameters);

    int UpdateDataSet(DataSet dataset, string dbTableName);
    int UpdateDataSet(DataSet dataset, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters);
    int UpdateDataSet(DataSet dataset, string dbTableName, string commandString, params DbParameter[] parameters);

    /// <summary>
    /// The returned Guid identifies the session for GetAsyncQueryResult and AbortAsyncQuery. When
    /// the timeout passes, later reads report QueryEnd with no rows.
    /// </summary>
    Guid BeginAsyncQuery(TimeSpan timeout, string commandString, params KeyValuePair<string, object>[] parameters);
    Guid BeginAsyncQuery(TimeSpan timeout, string commandString, params DbParameter[] parameters);
    /// <summary>
    /// Returns at most maxRecordCount rows per call. For example, 5 rows read 2 at a time give
    /// QueryProcessing, QueryProcessing, QueryEnd.
    /// </summary>
    AsyncQueryResultData GetAsyncQueryResult(Guid sessionID, uint maxRecordCount);
    /// <summary>
    /// Later reads of an aborted session report QueryEnd with an empty table and do not throw.
    /// </summary>
    void AbortAsyncQuery(Guid sessionID);
  }
}
