using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库适配器接口, DBAccess通过它创建连接、命令和DbDataAdapter
    /// </summary>
    public interface IDBAdapter
    {
        /// <summary>
        /// This is settable here, unlike the read-only IDBAccess.ParameterChar.
        /// </summary>
        char ParameterChar { get; set; }

        DbConnection Connection { get; }

        DBTransaction Transaction { get; }

        /// <summary>
        /// Async query sessions live here, and tests use its SessionTimeout event and
        /// RefreshSession.
        /// </summary>
        SessionCollection<DataReaderSessionObject> SessionList { get; }

        DbDataAdapter CreateAdapter();

        DbCommand CreateCommandForSQL(bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters);

        DbCommand CreateCommandForProcedure(string procedureName, KeyValuePair<string, object>[] parameters);

        DbCommand CreateCommand(string commandString, CommandType cmdType, DbParameter[] parameters);

        DbDataAdapter CreateAdapterForQuery(bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters);

        DbDataAdapter CreateAdapterForQuery(string commandString, DbParameter[] parameters);

        DbDataAdapter CreateFullDataAdapter(bool removeNullParameters, string commandString, params KeyValuePair<string, object>[] parameters);

        DbDataAdapter CreateFullDataAdapter(string commandString, DbParameter[] parameters);
    }
}
